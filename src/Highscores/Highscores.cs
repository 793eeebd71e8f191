/*
 * Declares the callback signature for highscore changes, passing the sender and the top score, and
 * fifteen score categories in three suffixed groups.
 */
using System.Xml.Serialization;

namespace Highscores {
	#region HighscoreComponent
	public delegate void HighscoresChanged(HighscoreComponent sender, Highscore highestScore);
	public enum ScoreType {
		Arcade_AT, Timed_AT, Marathon_AT, Wins_AT, TotalWords_AT,
		Arcade_TM, Timed_TM, Marathon_TM, Wins_TM, TotalWords_TM,
		Arcade_TW, Timed_TW, Marathon_TW, Wins_TW, TotalWords_TW
	}
	#endregion
}
