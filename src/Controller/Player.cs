/*
 * Holds one player's game data: byte ID, score, color, current active piece, a heartbeat counter
 * and a connected flag. A new player starts with zero score and heartbeats and is not connected.
 */
using System;
using System.Windows.Media;
using TetrisClient.Blocks;

namespace TetrisClient.Controller
{
    public class Player
    {
        public int HeartBeats { get; set; }
        public bool PlayerConnected { get; set; }
        public Byte ID;
        public int Score { get; set; }
        public Color Color { get; private set; }
        public IBlock ActiveBlock { get; set; }

        public Player(byte id, Color color)
        {
            ID = id;
            Score = 0;
            Color = color;
            HeartBeats = 0;
            PlayerConnected = false;
        }
    }
}
