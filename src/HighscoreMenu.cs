/*
 * Shows a menu of five high-score tables. Each entry clears the menu stack and opens a
 * HighscoreScreen for its mode, always starting on the all-time filter. Back returns to
 * NetworkMenu. The entries are added in the same order as HighscoreScreen's labels, so
 * HighscoreScreen can reselect the matching entry using its filter modulo 5.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Media;

using Highscores;

namespace Puzzwords
{
	public class HighscoreMenu : Menu
	{
		public HighscoreMenu()
		{
			Game1.Instance.SetPresence((GamerPresenceMode)26);
			text1 = "HIGHSCORES";
			this.Position = new Vector2(640, 285);
			MenuItem item = new MenuItem("- A r c a d e   M o d e -", () =>
			{
				Game1.Instance.menus.ClearAll();
				Game1.Instance.menus.addChild(new HighscoreScreen(Highscores.ScoreType.Arcade_AT));
			}, this);
			Add(item);
			item = new MenuItem("- T i m e d   M o d e -", () =>
			{
				Game1.Instance.menus.ClearAll();
				Game1.Instance.menus.addChild(new HighscoreScreen(Highscores.ScoreType.Timed_AT));
			}, this);
			Add(item);
			item = new MenuItem("- M a r a t h o n   M o d e -", () =>
			{
				Game1.Instance.menus.ClearAll();
				Game1.Instance.menus.addChild(new HighscoreScreen(Highscores.ScoreType.Marathon_AT));
			}, this);
			Add(item);
			item = new MenuItem("- O n l i n e   W i n s -", () =>
			{
				Game1.Instance.menus.ClearAll();
				Game1.Instance.menus.addChild(new HighscoreScreen(Highscores.ScoreType.Wins_AT));
			}, this);
			Add(item);
			item = new MenuItem("- T o t a l   W o r d s -", () =>
			{
				Game1.Instance.menus.ClearAll();
				Game1.Instance.menus.addChild(new HighscoreScreen(Highscores.ScoreType.TotalWords_AT));
			}, this);
			Add(item);
			// Rebuilds the previous menu rather than popping back to it, then sets its cursor to
			// index 3 so it lands on that entry instead of the first.
			this.back_Func = () =>
			{
				Game1.Instance.menus.ClearAll();
				Game1.Instance.menus.addChild(new NetworkMenu());
				(Game1.Instance.menus[1] as Menu).selectedIndex = 3;
			};
		}

		public override void Render(Vector2 offs)
		{
			// The title background is drawn before base.Render so the menu items appear on top of
			// it.
			SpriteBatch.Draw(titleScreen, Vector2.Zero, Color.White);
			base.Render(offs);
		}
	}
}
