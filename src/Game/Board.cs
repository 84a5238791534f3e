/*
 * Keeps a column-major grid of cells for a multiplayer Tetris board and applies piece moves,
 * rotations, landings, line clears and network snapshots to it. A falling piece is moved by
 * lifting its cells off the grid, changing the piece, then testing the new spot with
 * IsValidPosition; if the test fails, the piece is restored to where it was. A downward move that
 * is stopped by the floor or by a solid cell marks the piece solid and clears full rows. The piece
 * is then handed to player 0 and BlockTouchedBottom reports its previous owner. Bytes and
 * ApplyBoard turn the grid into one owner byte per cell and back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TetrisClient.Blocks;
using TetrisClient.Controller;

namespace TetrisClient.Game
{
    /// <summary>
    /// Carries the player who controlled the piece that landed, read before the piece is reassigned
    /// to player 0.
    /// </summary>
    public class BlockTouchedBottomEventArgs : EventArgs
    {
        public Player BlockOwner { get; private set; }
        public BlockTouchedBottomEventArgs(Player player)
        {
            BlockOwner = player;
        }
    }

    /// <summary>
    /// The grid is indexed BoardState[x][y], with y growing downward, so row Height - 1 is the
    /// floor and row 0 is the top.
    /// </summary>
    public class Board
    {

        /// <summary>
        /// Result is true when every cell of the tested piece fits. WasSolidBlock is true only when
        /// the rejection came from the floor or a solid cell, which is what tells a landing apart
        /// from bumping a wall or another falling piece.
        /// </summary>
        public struct CollisionTestResult
        {
            #region Public Fields

            public bool WasSolidBlock;

            public bool Result;

            #endregion Public Fields
        }


        #region Public Events

        /// <summary>
        /// Event being raised when a block touches the bottom of the board
        /// </summary>
        public event EventHandler<BlockTouchedBottomEventArgs> BlockTouchedBottom;

        /// <summary>
        /// Event being raised when a line has been cleared
        /// </summary>
        public event EventHandler<LineClearedEventArgs> LineCleared;

        #endregion Public Events

        #region Public Properties

        /// <summary>
        /// Gets the board state.
        /// </summary>
        /// <value>
        /// The board state.
        /// </value>
        public IBlock[][] BoardState { get; private set; }

        #endregion Public Properties

        #region Private Properties

        /// <summary>
        /// Width and Height fix the grid size at construction and bound every loop and range check
        /// below.
        /// </summary>
        private int Width { get; set; }
        private int Height { get; set; }

        #endregion Private Properties

        #region Private Fields

        /// <summary>
        /// Supplies player 0 for landed pieces and the players that ApplyBoard looks up by ID.
        /// </summary>
        private readonly PlayerHolder _playerHolder;

        #endregion Private Fields

        #region Public Constructors

        public Board(int width, int height, PlayerHolder playerHolder)
        {
            this.Width = width;
            this.Height = height;
            // Each of the width columns gets its own array of height cells, all starting empty
            // (null).
            this.BoardState = new Block[width][];
            for (var i = 0; i < width; i++)
            {
                BoardState[i] = new Block[height];
            }
            _playerHolder = playerHolder;
        }

        #endregion Public Constructors

        #region Private Functions

        /// <summary>
        /// Adds a block on the board
        /// </summary>
        /// <param name="block">The block to add.</param>
        private void AddBlock(IBlock block)
        {
            // Writes each cell of the piece into the grid, overwriting whatever is there; callers
            // run IsValidPosition first or restore a position that was already valid.
            foreach (var tempBlock in block.GetBlocks())
            {
                BoardState[tempBlock.PosX][tempBlock.PosY] = tempBlock;
            }
        }

        /// <summary>
        /// Checks the lines.
        /// </summary>
        /// <param name="block">The block that was added.</param>
        private void CheckLines(IBlock block)
        {
            // Collects the rows touched by the landed piece. A horizontal piece adds the same row
            // several times, which is harmless: after the first clear that row holds nulls, so
            // IsLineFull rejects the repeats.
            var rowNumbers = new List<int>();
            foreach (var insert in block.GetBlocks())
            {
                rowNumbers.Add(insert.PosY);
            }
            var clearedRows = new List<int>();
            // Where is evaluated lazily, so each row is tested after earlier rows in the list have
            // been cleared.
            foreach (var row in rowNumbers.Where(IsLineFull))
            {
                clearedRows.Add(row);
                //clears the row
                for (var i = 0; i < Width; i++)
                {
                    BoardState[i][row] = null;
                }
            }
            //moves down the stack
            if (clearedRows.Count == 0) return;
            //the topmost cleared row first, so the rows below it keep their numbers
            clearedRows.Sort();
            // For every gap, each solid cell above it moves down one step through TryMoveBlock.
            // Example: if row 15 was cleared, rows 14 to 0 are scanned bottom-up, so a cell at row
            // 14 drops into row 15 before the cell at row 13 moves into row 14.
            foreach (var clearedRow in clearedRows)
            {
                // The scan goes from the row just above the gap toward the top, so lower cells
                // vacate their spots before the cells above them need those spots.
                for (var row = clearedRow - 1; row >= 0; row--)
                {
                    for (var col = 0; col < Width; col++)
                    {
                        if (BoardState[col][row] != null && BoardState[col][row].IsSolid())
                        {
                            TryMoveBlock(BoardState[col][row], Directions.Down);
                        }
                    }
                }
            }

            //raises the event with the number of rows cleared.
            if (LineCleared != null)
                LineCleared(this, new LineClearedEventArgs(block.GetOwner(), clearedRows.Count));
        }

        /// <summary>
        /// Determines whether if the specified row is full.
        /// </summary>
        /// <param name="row">The row to check.</param>
        /// <returns>
        ///   <c>true</c> if the row is full; otherwise, <c>false</c>.
        /// </returns>
        private bool IsLineFull(int row)
        {
            // A row is full only when every column holds a solid cell; a cell of a piece that is
            // still falling does not count.
            for (var i = 0; i < Width; i++)
            {
                if (BoardState[i][row] == null)
                    return false;
                if (!BoardState[i][row].IsSolid())
                    return false;
            }
            return true;
        }
        
        /// <summary>
        /// Tries the add block to the board.
        /// </summary>
        /// <param name="addBlock">The block to insert.</param>
        /// <returns>Cause there were problem</returns>
        public CollisionTestResult TryAddBlock(IBlock addBlock)
        {
            // Returns the test result unchanged, so a caller can tell a landing from a plain
            // blocked move through WasSolidBlock.
            var result = IsValidPosition(addBlock);
            if (!result.Result)
                return result;

            AddBlock(addBlock);
            return result;
        }

        /// <summary>
        /// Removes a block on the specified position.
        /// </summary>
        /// <param name="block">The block to remove.</param>
        private void RemoveBlock(IBlock block)
        {
            foreach (var tempBlock in block.GetBlocks())
            {
                BoardState[tempBlock.PosX][tempBlock.PosY] = null;
            }
        }

        /// <summary>
        /// Determines whether if the specified block is allowed on the specified position.
        /// </summary>
        /// <param name="testBlock">The block to test.</param>
        private CollisionTestResult IsValidPosition(IBlock testBlock)
        {
            // Starts as allowed. Each cell of the piece can only turn Result false or return early
            // with a reason.
            var result = new CollisionTestResult { Result = true };
            foreach (var block in testBlock.GetBlocks())
            {
                // A cell past a side wall or above the top rejects the position without counting
                // as solid. The loop goes on, so a later cell can still report a solid hit.
                if (block.PosX < 0 || block.PosX >= Width || block.PosY < 0)
                {
                    result.Result =  false;
                    continue;
                }
                // A cell below the last row means the piece is resting on the floor. This is
                // reported as solid so that TryMoveBlock treats it as a landing.
                if (block.PosY >= Height)
                {
                    result.Result =  false;
                    result.WasSolidBlock = true;
                    return result;
                }
                // Empty cells are free. The piece's own cells were removed beforehand, so a piece
                // never collides with itself.
                if (BoardState[block.PosX][block.PosY] == null)
                    continue;
                result.Result = false;
                // An overlap with a non-solid cell belongs to another falling piece. It blocks the
                // move, but the loop keeps checking in case a solid cell or the floor is also hit.
                if (!BoardState[block.PosX][block.PosY].IsSolid())
                    continue;
                result.WasSolidBlock = BoardState[block.PosX][block.PosY].IsSolid();
                return result;
            }
            return result;
        }
        #endregion Private Functions

        #region Public Functions

        /// <summary>
        /// Tries the move block.
        /// </summary>
        /// <param name="block">The block.</param>
        /// <param name="direction">The direction.</param>
        /// <returns>If there were problems moving the block</returns>
        public bool TryMoveBlock(IBlock block, Directions direction)
        {
            // Returns true only when the piece ended up in the new position.
            if (block == null)
                return false;

            // Lifts the piece off the grid first so its old cells do not block its own new
            // position.
            RemoveBlock(block);
            block.Move(direction);
            // TryAddBlock places the piece only if the new position is valid. Otherwise the piece
            // is stepped back with the opposite direction and re-placed at its old, known-good
            // position.
            var result = TryAddBlock(block);
            if (!result.Result)
            {
                block.Move(Direction.GetOpposite(direction));
                AddBlock(block);
                // Only a blocked downward move against the floor or a solid cell counts as a
                // landing. A blocked sideways move, or a downward move onto another falling piece,
                // just returns false.
                if (direction == Directions.Down && result.WasSolidBlock)
                {
                    // Landing handling runs only when BlockTouchedBottom has subscribers.
                    if (BlockTouchedBottom != null)
                    {
                        // The piece is made solid before CheckLines, because IsLineFull counts
                        // only solid cells. CheckLines runs while the original owner is still set,
                        // so LineCleared reports that player.
                        block.SetSolid(true);
                        CheckLines(block);
                        var owner = block.GetOwner();
                        // Landed pieces belong to player 0 from here on, and the saved owner goes
                        // into the event arguments.
                        block.SetOwner(_playerHolder.GetPlayerByID(0));
                        BlockTouchedBottom(this, new BlockTouchedBottomEventArgs(owner));
                    }
                }
                return false;
            }
            return result.Result;
        }

        /// <summary>
        /// Tries the rotate block.
        /// </summary>
        /// <param name="block">The block.</param>
        public void TryRotateBlock(IBlock block)
        {
            if (block == null)
                return;

            // Same lift, change and test sequence as TryMoveBlock. A rotation that does not fit is
            // undone with UnRotate and never counts as a landing.
            RemoveBlock(block);
            block.Rotate();
            var result = TryAddBlock(block);
            if (!result.Result)
            {
                block.UnRotate();
                AddBlock(block);
            }
        }

        #endregion Public Functions

        #region Network Methods

        /// <summary>
        /// Accepts the snapshot that Bytes produces: one byte per cell at index x * Height + y,
        /// holding the owner's player ID or 255 for an empty cell.
        /// </summary>
        public void ApplyBoard(byte[] board)
        {
            // A missing or short array is ignored as a whole.
            if (board == null || board.Length < Width * Height)
                return;
            for (var i = 0; i < Width * Height; i++)
            {
                // Every byte is checked before any cell changes, so one out-of-range owner ID
                // discards the whole snapshot instead of leaving it half applied.
                if (board[i] != 255 && board[i] >= _playerHolder.Count)
                    return;
            }
            for (var x = 0; x < Width; x++)
            {
                for (var y = 0; y < Height; y++)
                {
                    // Example with Height 20: cell (3, 5) is read from index 3 * 20 + 5 = 65.
                    if (board[x * Height + y] != 255)
                    {
                        // An empty cell is filled with a new solid single cell. An occupied cell
                        // keeps its object and solid flag and only takes the owner from the
                        // snapshot.
                        if (BoardState[x][y] == null)
                        {
                            BoardState[x][y] = new Block(x,y);
                            BoardState[x][y].SetOwner(_playerHolder.GetPlayerByID(board[x * Height + y]));
                            BoardState[x][y].SetSolid(true);
                        }
                        else
                        {
                            if (BoardState[x][y].GetOwner().ID != board[x * Height + y])
                            {
                                BoardState[x][y].SetOwner(_playerHolder.GetPlayerByID(board[x * Height + y]));
                            }
                        }
                    }
                    else
                    {
                        // A 255 byte clears the cell, including any piece cell the local grid had
                        // there.
                        BoardState[x][y] = null;
                    }
                }
            }
        }

        /// <summary>
        /// Produces the layout ApplyBoard reads, column by column. Each occupied cell is expected
        /// to have an owner, since its ID is read directly.
        /// </summary>
        public byte[] Bytes()
        {
            var board = new byte[Width * Height];
            for (var x = 0; x < Width; x++)
            {
                for (var y = 0; y < Height; y++)
                {
                    if (BoardState[x][y] != null)
                        board[x * Height + y] = BoardState[x][y].GetOwner().ID;
                    else
                        board[x * Height + y] = 255;
                }
            }
            return board;
        }
        #endregion
    }
}
