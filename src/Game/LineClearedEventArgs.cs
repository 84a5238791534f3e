/*
 * Event data naming the player whose piece cleared lines and how many lines were cleared. Both
 * values are fixed at construction.
 */
using System;
using TetrisClient.Blocks;
using TetrisClient.Controller;

namespace TetrisClient.Game
{
    public class LineClearedEventArgs:EventArgs
    {
        public Player BlockOwner { get; private set; }
        public int LinesCleared { get; private set; }

        public LineClearedEventArgs(Player player, int linesCleared)
        {
            BlockOwner = player;
            LinesCleared = linesCleared;
        }
    }
}
