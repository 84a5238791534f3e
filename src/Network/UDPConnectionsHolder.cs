/*
 * Keeps a list of UDP connections and fans each outgoing message out to every one of them, in the
 * order they were added. A connection's id is its index in that list, and no method removes
 * entries, so ids stay fixed once assigned.
 */
using System;
using System.Collections.Generic;
using TetrisClient.Controller;
using TetrisClient.Game;

namespace TetrisClient.Network
{
    public class UDPConnectionsHolder
    {
        private readonly List<UDPConnection> _connections;

        public int Count { get { return _connections.Count; } }
        
        public UDPConnection GetConnection(int id)
        {
            // Out-of-range ids, negative or at least Count, return null instead of throwing; with
            // three connections, id 3 gives null.
            if (id < 0 || id >= _connections.Count)
                return null;
            return _connections[id];
        }

        public UDPConnectionsHolder()
        {
            _connections = new List<UDPConnection>();
        }

        public void AddConnection(UDPConnection connection)
        {
            // No duplicate check happens here, so callers can use HasConnection first to avoid
            // sending twice to one host and port.
            _connections.Add(connection);
        }

        /// <summary>
        /// True if a connection already sends to this host and port.
        /// </summary>
        public bool HasConnection(string host, int sendPort)
        {
            for (var i = 0; i < _connections.Count; i++)
            {
                // String == is ordinal and case-sensitive, so hosts differing only in letter case
                // count as different.
                if (_connections[i].Host == host && _connections[i].SendPort == sendPort)
                    return true;
            }
            return false;
        }

        public void Send(ISendableGameState state)
        {
            // With an empty list this overload, like the other Send overloads, sends nothing.
            for (var i = 0; i < _connections.Count; i++)
            {
                _connections[i].Send(state);
            }
        }

        public void Send(PlayerCommand command)
        {
            for (var i = 0; i < _connections.Count; i++)
            {
                _connections[i].Send(command);
            }
        }

        //Used when eg. sending a chat message
        public void Send(string message)
        {
            for (var i = 0; i < _connections.Count; i++)
            {
                _connections[i].Send(message);
            }
        }

        public void Send(ScoreUpdate scoreUpdate)
        {
            for (var i = 0; i < _connections.Count; i++)
            {
                _connections[i].Send(scoreUpdate);
            }
        }

        public void Send(HeartBeat heartBeat)
        {
            for (var i = 0; i < _connections.Count; i++)
            {
                _connections[i].Send(heartBeat);
            }
        }
    }
}
