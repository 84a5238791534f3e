using System;

namespace TetrisClient.Game
{
	/// <summary>
	/// Used by GameState. Fires when the score changes.
	/// </summary>
	public class ScoreChangedEventArgs : EventArgs
	{
		/// <summary>
		/// ID of the player credited with the points.
		/// </summary>
		public int ID { get; private set; }
		/// <summary>
		/// Points to add, not the running total.
		/// </summary>
		public int Score{ get; private set; }

		public ScoreChangedEventArgs(int id, int score)
		{
			ID = id;
			Score = score;
		}
	}
}
