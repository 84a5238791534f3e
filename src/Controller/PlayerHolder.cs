/*
 * Stores players keyed by a byte ID that is assigned in insertion order, and looks them up by that
 * ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace TetrisClient.Controller
{
    public class PlayerHolder
    {
        private Dictionary<byte, Player> _players;

        public PlayerHolder()
        {
            _players = new Dictionary<byte, Player>();
        }

        public int Count
        {
            get
            {
                return _players.Count;
            }
        }

        public int ConnectedCount
        {
            get
            {
                var connectedPlayers = _players.Where(a => a.Value.PlayerConnected);
                // Reports one fewer than the number of players flagged as connected, so with none
                // connected the result is -1.
                return connectedPlayers.Count() - 1;
            }
        }

        public void AddPlayer(Color color)
        {
            // The key is the current count, so IDs run 0, 1, 2 and so on. The byte cast wraps
            // after 255, and Add then throws on the duplicate key 0.
            _players.Add((byte) _players.Count, new Player((byte) _players.Count, color));
        }

        public Player GetPlayerByID(int id)
        {
            // An unknown ID throws KeyNotFoundException. Because of the byte cast, an ID of 256
            // looks up player 0.
            return _players[(byte) id];
        }
    }
}
