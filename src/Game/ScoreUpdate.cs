/*
 * Packs a player's score into five bytes: the player number as one byte, then the score as an
 * Int32 in machine byte order, the layout DataInterpreter.Score reads back.
 */
using System;

namespace TetrisClient.Game
{
	public class ScoreUpdate
	{
		public int Player { get; private set; }
		public int Score { get; private set; }

		public ScoreUpdate(int player, int score)
		{
			Player = player;
			Score = score;
		}

		public byte[] Bytes
		{
			get
			{
				var arr = new byte[5];
				arr[0] = (byte) Player;
				Array.Copy(BitConverter.GetBytes(Score), 0, arr, 1, 4);
				return arr;
			}
		}


	}
}
