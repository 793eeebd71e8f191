/*
 * Shows one page of ten high scores for a chosen mode and period, and lets the player page through
 * them and switch periods. The ScoreType value holds both choices: value modulo 5 picks the mode
 * label, and values below 5, from 5 to 9, and from 10 up are shown as All Time, Month and Week.
 * Rebuild fetches a page from the shared HighscoreComponent at offset scorePos and stores each row
 * as a colon-joined Text. Render splits these rows back into fields. Update changes scorePos or
 * scoreFilter and then calls Rebuild again.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Media;

using Highscores;

namespace Puzzwords
{
    public class HighscoreScreen : Menu
	{
		public HighscoreScreen(ScoreType type)
		{
			this.downArrow = Game1.Instance.Content.Load<Texture2D>("graphics/ui_arrow_down");
			this.bg = Game1.Instance.Content.Load<Texture2D>("graphics/bg_leaderboard");
			this.scoreFilter = type;
			// Finds the first game component that is a HighscoreComponent and throws if there is
			// none.
			this.hsc_ = HighscoreComponent.Find(Game1.Instance.Components, FilterHighscore) as HighscoreComponent;
			if (this.hsc_ == null)
				throw new InvalidOperationException("You must have initialized the highscore component to use HighscoreScreen.");
			// While subscribed, any change to the scores rebuilds this page. back_Func
			// unsubscribes before the screen is replaced, so a discarded screen stops being
			// rebuilt.
			this.hsc_.HighscoresChanged += hsc_HighscoresChanged;

			HighscoreComponent.Global.userWantsToLoad_ = true;
			Rebuild();
			back_Func = () =>
			{
				OnDisposing();
				Game1.Instance.menus.ClearAll();
				Game1.Instance.menus.addChild(new HighscoreMenu());
				(Game1.Instance.menus[1] as Menu).selectedIndex = (int)scoreFilter % 5;
			};
		}

		#region Metrics

		/// <summary>
		/// Disposes the previous page's Text objects before replacing them, then asks for up to ten
		/// scores starting at scorePos. Unfilled slots stay null, and the loop stops at the first
		/// one, so later rows are never drawn.
		/// </summary>
		private void Rebuild()
		{
			if (this.data_ != null)
			{
				foreach (Text line in data_)
				{
					if (line != null)
						line.Dispose();
				}
			}
			this.data_ = new Text[10];
			Highscore[] highscores = new Highscore[10];

			moreScores = this.hsc_.GetHighscores(highscores, this.scoreFilter, scorePos);
			string localPlayerName = HighscoreComponent.NameFromPlayer(Players.Instance[0].input.playerIndex);

			for (int i = 0; i < highscores.Length; ++i)
			{
				if (highscores[i] == null)
					break;

				// Stores each row as Gamer:Score:"Message" for Render to split on ':'. The local
				// player's row is given yellow and all others white.
				data_[i] = TextManager.Global.NewText(String.Format("{0}:{1}:\"{2}\"", highscores[i].Gamer, highscores[i].Score, highscores[i].Message),
					new Vector2(150, 250 + i * 30),
					highscores[i].Gamer == localPlayerName ? Color.Yellow : Color.White,
					Game1.ArialFont);
			}
		}

		#endregion

		#region Handles

		protected void OnDisposing()
		{
			this.hsc_.HighscoresChanged -= hsc_HighscoresChanged;
		}

		private void hsc_HighscoresChanged(HighscoreComponent sender, Highscore highestScore)
		{
			this.Rebuild();
		}

		protected static Boolean FilterHighscore(IGameComponent gc)
		{
			return (gc is HighscoreComponent);
		}

		protected void OnActivate()
		{
			this.clearState_ = 0;
			this.Rebuild();
		}

		protected void OnDeactivate()
		{
			foreach (Text line in data_)
			{
				if (line != null)
					line.Dispose();
			}
			this.data_ = null;
		}

		#endregion
		
		public override void Render(Vector2 offs)
		{
			SpriteBatch.Draw(bg, Vector2.Zero, Color.White);
			// Example: a filter of 6 gives label index 1 and highlights Month.
			MovieClip.MyDrawString(bigFont, labels[(int)scoreFilter % 5], new Vector2(640, 165), FontAlignment.Center, Color.White, new Vector2(0.8f, 1), Vector2.One * 4);
			Color swinging = new Color(0.5f, 0.5f, 0.75f, 1);
			Color actualColor = Color.White;
			if(moreScores>10) SpriteBatch.Draw(downArrow, new Vector2(625, 550), Color.White);
			// The highlight colour goes from the bluish tone to white over flash frames 0 to 14,
			// then back over the frames from 15 on. For example, frame 7 is almost halfway to
			// white.
			if (flashFrame < 15) actualColor = Color.Lerp(swinging, Color.White, (float)flashFrame / 15);
			else actualColor = Color.Lerp(Color.White, swinging, (float)(flashFrame - 15) / 15);
			if ((int)scoreFilter >= 10) MovieClip.MyDrawString(font, "- Week -", new Vector2(810, 214), FontAlignment.Center, actualColor);
			else MovieClip.MyDrawString(font, "- Week -", new Vector2(810, 214), FontAlignment.Center, Color.Gray);
			if ((int)scoreFilter >= 5 && (int)scoreFilter < 10) MovieClip.MyDrawString(font, "- Month -", new Vector2(640, 214), FontAlignment.Center, actualColor);
			else MovieClip.MyDrawString(font, "- Month -", new Vector2(640, 214), FontAlignment.Center, Color.Gray);
			if ((int)scoreFilter < 5) MovieClip.MyDrawString(font, "- All Time -", new Vector2(470, 214), FontAlignment.Center, actualColor);
			else MovieClip.MyDrawString(font, "- All Time -", new Vector2(470, 214), FontAlignment.Center, Color.Gray);
			if (data_ == null) return;
			for (int i = 0; i < data_.Length; ++i)
			{
				Text line = data_[i];
				if (data_[i] != null)
				{
					// parsed[0] is the gamer, parsed[1] the score and parsed[2] the quoted
					// message. An empty message is exactly two quote marks and is not drawn.
					string[] parsed = line.data_.Split(':');

					// The rank counts on from scorePos. With scorePos 10, the first row reads
					// "11.".
					MovieClip.MyDrawString(font, (i + 1 + scorePos) + ".", new Vector2(455, i * 30 + 250), FontAlignment.Right, Color.White);
					MovieClip.MyDrawString(font, parsed[0], new Vector2(475, i * 30 + 250), FontAlignment.Left, Color.White, Vector2.One, Vector2.One * 2, new Vector2(200, 0));
					MovieClip.MyDrawString(font, parsed[1], new Vector2(765, i * 30 + 250), FontAlignment.Right, Color.White);
					if (parsed[2] != "\"\"")
					{
						MovieClip.MyDrawString(font, parsed[2], new Vector2(840, i * 30 + 250), FontAlignment.CenterWidth, Color.White);
					}
				}
			}
		}

		string[] labels = new string[]
		{
			"Arcade Mode", "Timed Mode", "Marathon Mode", "Wins", "Total Words"
		};
		Texture2D bg;

		Text[] data_;
		HighscoreComponent hsc_;
		ScoreType scoreFilter;
		int scorePos;
		int moreScores;
		Texture2D downArrow;

		int clearState_;

		public override void Update()
		{
			bool[] buttons = new bool[Input.END];
			buttons = Players.Instance[0].input.buttons;
			// Input is only acted on once currDelay has returned to zero.
			if (currDelay == 0)
			{
				if (buttons[Input.A] || buttons[Input.RIGHT] || buttons[Input.LEFT] || buttons[Input.DOWN] || buttons[Input.UP])
				{
					if (buttons[Input.DOWN])
					{
						if (moreScores <= 10) return;
						scorePos += 10;
						if (moreScores <= 10) scorePos += moreScores;
					}
					else if (buttons[Input.UP])
					{
						if (scorePos == 0) return;
						scorePos -= 10;
						if (scorePos < 0) scorePos = 0;
					}
					else if (buttons[Input.A] || buttons[Input.RIGHT])
					{
						scorePos = 0;
						// Moving right steps the period All Time → Month → Week and wraps around.
						// For example, 12 + 5 = 17 is above 14, so it becomes 2. The mode stays
						// the same, and paging restarts at the top.
						scoreFilter += 5;
						if ((int)scoreFilter > 14) scoreFilter -= 15;
					}
					else
					{
						scorePos = 0;
						// Moving left is the reverse: 2 - 5 = -3, which is below zero, so it
						// becomes 12.
						scoreFilter -= 5;
						if (scoreFilter < 0) scoreFilter += 15;
					}
					Rebuild();
					// Holding a button repeats faster: each accepted press waits repeatDelay, and
					// repeatDelay drops by one down to a floor of 1. For example, 10 gives waits
					// of 10, 9, 8 and so on.
					currDelay = repeatDelay--;
					if (repeatDelay < 1) repeatDelay = 1;
					Sound.Play(Sounds.MenuSelect);
				}
				// Once every button is released, the delay is cleared and the repeat rate returns
				// to its starting value.
				if (Input.GetPresses(buttons) == 0)
				{
					this.currDelay = 0;
					repeatDelay = INIT_REPEATDELAY;
				}
			}
			base.Update();
		}
	}
}
