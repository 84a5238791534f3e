/*
 * Carries the single ID byte that a heartbeat message sends.
 */
using System;

namespace TetrisClient.Network
{
    public class HeartBeat
    {
        public Byte ID { get; private set; }

        public HeartBeat(byte id)
        {
            ID = id;
        }
    }
}
