/*
 * Parses one received packet: the first two bytes give the message type as an Int16 and the rest
 * is kept as the payload. The typed properties return a decoded value only when the type matches
 * and the payload is long enough, and null otherwise. Host and Port are stored as passed in.
 */
using System;
using System.Text;
using TetrisClient.Controller;
using TetrisClient.Game;

namespace TetrisClient.Network
{
	public class DataInterpreter
	{
		public string Host;
		public int Port;

		private byte[] _data;
		private DataType _type;
		public DataType Type
		{
			get { return _type; }
			private set { _type = value; }
		}

		public enum DataType
		{
			UDPADDRESS = 7,
			HEARTBEAT = 6,
			SCORE = 5,
			COMMAND = 4,
			STRING = 3,
			BOARD = 2,
			CONTROL = 1,
			THRASH = 0,
		}

		public string Content
		{
			get
			{
				if (Type.Equals(DataType.STRING))
				{
					return Encoding.ASCII.GetString(_data);
				}
				return null;
			}
		}

        public byte[] Bytes
        {
            get { return Type.Equals(DataType.BOARD) ? _data : null; }
        }

	    public PlayerCommand Command
	    {
            get { return Type.Equals(DataType.COMMAND) && _data.Length >= 2 ? new PlayerCommand(_data) : null; }
	    }

	    public ScoreUpdate Score
	    {
            get
            {
                return Type.Equals(DataType.SCORE) && _data.Length >= 5 ? new ScoreUpdate(_data[0], BitConverter.ToInt32(_data, 1)) : null;
            }
	    }

        public HeartBeat HeartBeat
        {
            get
            {
                return Type.Equals(DataType.HEARTBEAT) && _data.Length >= 1 ? new HeartBeat(_data[0]) : null;
            }
        }

		public DataInterpreter(byte[] data, string host, int port)
		{
			// Fewer than two bytes can't hold the header, so the packet becomes THRASH with an
			// empty payload and every accessor returns null.
			if (data == null || data.Length < 2)
			{
				_data = new byte[0];
				Type = DataType.THRASH;
			}
			else
			{
				_data = new byte[data.Length - 2];
				Array.Copy(data, 2, _data, 0, _data.Length);

				// Read in machine byte order; for example, {4,0,2,1} on a little-endian host is
				// COMMAND with payload {2,1}, which is player 2 with direction (Directions)1.
				Type = (DataType)BitConverter.ToInt16(data, 0);
			}

            Host = host;
		    Port = port;
		}
	}
}
