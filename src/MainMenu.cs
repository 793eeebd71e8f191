/*
 * Builds the top-level menu, and each item's action replaces the menu stack with the screen it
 * leads to. In trial mode the Xbox Live and stats items are tinted and first go through
 * UnlockGameMenu, and an extra unlock item is placed at the bottom; in the full game those items
 * act directly. Both Xbox Live paths check the first player's signed-in profile for online-session
 * privilege and show NeedGoldMenu when it is missing. Back returns to StartMenu, turning
 * highscores off and detaching the invite handler.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Puzzwords;
using Highscores;

namespace Puzzwords
{
	public class MainMenu : Menu
	{
		/// <summary>
		/// Runs the parameterless constructor first to build the items, then records the
		/// controlling player.
		/// </summary>
		public MainMenu(PlayerIndex plyr)
		: this()
		{
			player = plyr;
		}

		public MainMenu()
		{
			Game1.Instance.SetPresence(GamerPresenceMode.AtMenu);
			System.Console.WriteLine("Opened MainMenu");
			// Highscores are switched on only when the first player has a gamer whose privileges
			// allow online sessions.
			if(Players.FirstPlayer != null && Players.FirstPlayer.gamer != null && Players.FirstPlayer.gamer.Privileges.AllowOnlineSessions)
			{
				HighscoreComponent.Global.Enabled = true;
			}
			text1 = "MAIN MENU";
			Position = new Vector2(640, 265);
			MenuItem temp = new MenuItem("- S i n g l e   P l a y e r -", delegate()
			{
				Game1.Instance.menus.ClearAll();
				Game1.Instance.menus.addChild(new SingleMenu());
			} , this);
			base.Add(temp);
			// Runs after AddPlayerMenu; its race-options confirm starts a versus race between
			// Players.Instance[0] and [1], with only the first race passed true, so two players
			// must exist by then.
			EXEC_FUNC vrfunc = delegate()
			{
				Game1.Instance.menus.ClearAll();
				Game1.Instance.scene.ClearAll();
				Game1.Instance.menus.Add(new RaceOptionsMenu(delegate()
				{
					Game1.Instance.menus.ClearAll();
					Game1.Instance.scene.ClearAll();
					Game1.Instance.scene.addChild(new VersusRaceManager(new VersusRace(Players.Instance[0].input.playerIndex, true), new VersusRace(Players.Instance[1].input.playerIndex, false)));
					Game1.Instance.GameState = GameState.GameStarted;
				}));
			};
			temp = new MenuItem("- M u l t i p l a y e r -", delegate()
			{
				Game1.Instance.menus.ClearAll();
				Game1.Instance.scene.ClearAll();
				Game1.Instance.menus.Add(new AddPlayerMenu(vrfunc));
			} , this);
			base.Add(temp);
			if(Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
			{
				temp = new MenuItem("- X B O X   L I V E -", delegate
				{
					Game1.Instance.menus.ClearAll();
					Game1.Instance.menus.Add(new UnlockGameMenu(false, false, delegate()
					{
						// g is null when no profile is signed in on that controller, which sends
						// the player to NeedGoldMenu.
						SignedInGamer g = Gamer.SignedInGamers[Players.FirstPlayer.input.playerIndex];
						if(g != null && g.Privileges.AllowOnlineSessions)
						{
							Game1.Instance.menus.ClearAll();
							Game1.Instance.menus.addChild(new NetworkMenu());
						}
						else
						{
							Menu nm = new NeedGoldMenu();
							Game1.Instance.menus.ClearAll();
							Game1.Instance.menus.addChild(nm);
						}
					} , delegate()
					{
						Game1.Instance.menus.ClearAll();
						Game1.Instance.menus.Add(new MainMenu());
					}));
				} , this);
				// Tint marks items that need the full version.
				temp.color = new Color(155, 99, 44);
				base.Add(temp);
				temp = new MenuItem("- M y   S t a t s -", delegate()
				{
					Game1.Instance.menus.ClearAll();
					Game1.Instance.menus.Add(new UnlockGameMenu(false, false, delegate()
					{
						Game1.Instance.menus.ClearAll();
						Game1.Instance.menus.addChild(new MyStatsMenu());
					} , delegate()
					{
						Game1.Instance.menus.ClearAll();
						Game1.Instance.menus.Add(new MainMenu());
					}));
				} , this);
				temp.color = new Color(155, 99, 44);
				base.Add(temp);
			}
			else
			{
				temp = new MenuItem("- X B O X   L I V E -", delegate()
				{
					SignedInGamer g = Gamer.SignedInGamers[Players.FirstPlayer.input.playerIndex];
					if(g != null && g.Privileges.AllowOnlineSessions)
					{
						Game1.Instance.menus.ClearAll();
						Game1.Instance.menus.addChild(new NetworkMenu());
					}
					else
					{
						Menu nm = new NeedGoldMenu();
						Game1.Instance.menus.ClearAll();
						Game1.Instance.menus.addChild(nm);
					}
				} , this);
				base.Add(temp);
				temp = new MenuItem("- M y   S t a t s -", () =>
				{
					Game1.Instance.menus.ClearAll();
					Game1.Instance.menus.addChild(new MyStatsMenu());
				} , this);
				base.Add(temp);
			}
			temp = new MenuItem("- O p t i o n s -", delegate()
			{
				Game1.Instance.menus.ClearAll();
				Game1.Instance.menus.addChild(new OptionsMenu());
			} , this);
			base.Add(temp);
			temp = new MenuItem("- E x i t   G a m e -", delegate()
			{
				Game1.Instance.GameState = GameState.Quit;
			} , this);
			base.Add(temp);
			if(Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
			{
				// Given its own position, so MenuItem draws it at 640,540 with CenterWidth instead
				// of at the menu's offset.
				temp = new MenuItem(new Vector2(640, 540), "- U n l o c k   F u l l   V e r s i o n -", delegate()
				{
					// Both outcomes build a fresh MainMenu, whose constructor reads IsTrialMode
					// again and lays out the items for the current mode.
					UnlockGameMenu ulgm = new UnlockGameMenu(false, true, delegate()
					{
						Game1.Instance.menus.Clear();
						Game1.Instance.menus.Add(new MainMenu());
					} , delegate()
					{
						Game1.Instance.menus.Clear();
						Game1.Instance.menus.Add(new MainMenu());
					});
					Game1.Instance.menus.Clear();
					Game1.Instance.menus.Add(ulgm);
				} , this, FontAlignment.CenterWidth);
				base.Add(temp);
			}
			// Leaving the main menu turns highscores off and removes Game1.OnInviteAccepted from
			// NetworkSession.InviteAccepted before showing StartMenu.
			back_Func = delegate()
			{
				Game1.Instance.menus.ClearAll();
				HighscoreComponent.Global.Enabled = false;
				NetworkSession.InviteAccepted -= new System.EventHandler<InviteAcceptedEventArgs>(Game1.OnInviteAccepted);
				Game1.Instance.menus.addChild(new StartMenu());
			};
		}
	}
}
