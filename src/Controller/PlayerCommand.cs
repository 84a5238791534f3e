/*
 * Carries one player's directional input and its byte encoding for the network.
 */
using TetrisClient.Blocks;
using TetrisClient.Network;

namespace TetrisClient.Controller
{
	public class PlayerCommand
	{
		public int PlayerID;
		public Directions KeyPressed;

        public byte[] Bytes
		{
			// The type byte and a 0 form the two-byte header that DataInterpreter reads back; the
			// ID and direction are truncated to one byte each.
			get { return new[]{(byte)DataInterpreter.DataType.COMMAND, (byte)0, (byte)PlayerID, (byte)KeyPressed}; }
		}

		public PlayerCommand(int playerId, Directions keyPressed)
		{
			PlayerID = playerId;
			KeyPressed = keyPressed;
		}

		/// <summary>
		/// Takes the payload with the header already removed, as DataInterpreter passes it.
		/// </summary>
		public PlayerCommand(byte[] bytes)
		{
			PlayerID = bytes[0];
			KeyPressed = (Directions)bytes[1];
		}
	}
}
