/*
 * Wraps the Board and turns its results into StateChanged and ScoreChanged events for the rest of
 * the client. Moves, rotations and spawns go through the board's Try methods, and board events
 * drive scoring and automatic respawning. It can also overwrite the board from received bytes and
 * serialize it for sending.
 */
using System;
using TetrisClient.Blocks;
using TetrisClient.Controller;
using TetrisClient.Network;

namespace TetrisClient.Game
{
    class GameState : ISendableGameState, IChangeableGameState, ISendable
    {
        private readonly Board _board;

		public event EventHandler StateChanged;
        public event EventHandler<ScoreChangedEventArgs> ScoreChanged;

        public GameState(int width, int height, PlayerHolder playerHolder)
		{
			_board = new Board(width, height, playerHolder);
			_board.LineCleared += BoardLineCleared;
            _board.BlockTouchedBottom += BoardBlockTouchedBottom;
		}

		private void BoardLineCleared(object sender, LineClearedEventArgs e)
		{
            if (e.BlockOwner != null)
			{
				var scoreChangedHandler = ScoreChanged;
                // Ten points per cleared line, credited to e.BlockOwner's ID; for example, 3 lines
                // give 30.
                if (scoreChangedHandler != null) scoreChangedHandler(this, new ScoreChangedEventArgs(e.BlockOwner.ID, 10*e.LinesCleared));
			}

			var stateChangedHandler = StateChanged;
			if (stateChangedHandler != null) stateChangedHandler(this, new EventArgs());
		}

        private void BoardBlockTouchedBottom(object sender, BlockTouchedBottomEventArgs e)
        {
            // Unowned blocks and player ID 0 get no new piece; any other owner receives a fresh
            // random one.
            if (e.BlockOwner != null && e.BlockOwner.ID != 0)
            {
                AddBlock(null, e.BlockOwner);
            }
        }

		public bool MoveBlock(IBlock iblock, Directions direction)
		{
		    bool blockMoved = _board.TryMoveBlock(iblock, direction);
			// A blocked move returns false and raises no event.
			if (!blockMoved) return false;
			var stateChangedHandler = StateChanged;
			if (stateChangedHandler != null) stateChangedHandler(this, new EventArgs());
			return true;
		}

		public void RotateBlock(IBlock iblock)
		{
			// StateChanged is raised even when the board refuses the rotation, unlike in
			// MoveBlock.
			_board.TryRotateBlock(iblock);
			var stateChangedHandler = StateChanged;
			if (stateChangedHandler != null) stateChangedHandler(this, new EventArgs());
		}

		public void AddBlock(IBlock iblock, Player player)
		{
            // A disconnected player is skipped and keeps the ActiveBlock it already had.
            if (!player.PlayerConnected)
            {
                return;
            }
            IBlock block = iblock ?? ComplexBlockTypes.GetRandomBlock();

            // Four Right moves for each ID above 1 put each player's piece in its own spawn lane:
            // ID 1 stays put, ID 3 moves eight times.
            for (int i = 1; i < player.ID; i++)
            {
                block.Move(Blocks.Directions.Right);
                block.Move(Blocks.Directions.Right);
                block.Move(Blocks.Directions.Right);
                block.Move(Blocks.Directions.Right);
            }

            Board.CollisionTestResult result = _board.TryAddBlock(block);

            if(result.Result)
			{
				block.SetOwner(player);
				var stateChangedHandler = StateChanged;
				if (stateChangedHandler != null) stateChangedHandler(this, new EventArgs());
			}
            else
            {
                // A piece that can't be placed leaves the player with a null ActiveBlock.
                block = null;
            }


            player.ActiveBlock = block;
        }

	    public Board GetBoardState()
	    {
			return _board;
	    }

	    public void UpdateState(byte[] board)
	    {
	        _board.ApplyBoard(board);
			StateChanged(this, new EventArgs());
	    }

        public byte[] GetBytes()
        {
            return _board.Bytes();
        }
    }
}
