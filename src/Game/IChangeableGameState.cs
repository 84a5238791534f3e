/*
 * Contract for changing the game state by moving, adding or rotating pieces, or by replacing the
 * board from bytes, with events for score and state changes.
 */
using System;
using TetrisClient.Blocks;
using TetrisClient.Controller;

namespace TetrisClient.Game
{
    public interface IChangeableGameState
    {
        event EventHandler<ScoreChangedEventArgs>
            ScoreChanged;

        event EventHandler
            StateChanged;

        bool MoveBlock(IBlock iblock, Directions direction);

        void AddBlock(IBlock iblock, Player player);

        void RotateBlock(IBlock iblock);

        void UpdateState(byte[] board);

        Board GetBoardState();
    }
}
