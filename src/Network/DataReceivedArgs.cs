/*
 * Event data for one received datagram: its raw bytes plus the sender's host address and port.
 */
using System;

namespace TetrisClient.Network
{
    public class DataReceivedArgs:EventArgs
    {
        public byte[] Data;
        public string Host;
        public int Port;

        public DataReceivedArgs(byte[] data, string host, int port)
        {
            Data = data;
            Host = host;
            Port = port;
        }
    }
}
