/*
 * Xbox Live submenu offering quick join, session search, session creation and high scores. Quick
 * join and Find Match start an asynchronous search and store in completeFunc what to do with the
 * result. Update polls asyncResult each frame and, once it completes, runs completeFunc a single
 * time, then clears asyncResult and selectionMade. Failures become short messages through
 * GetErrorMessage; errorMessage is drawn by Render and cleared by a button press or a new
 * operation. Update also switches the global highscore component on or off.
 */
using System;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Puzzwords;
using Highscores;

namespace Puzzwords
{
	public class NetworkMenu : Menu
	{
		private IAsyncResult asyncResult;
		private EXEC_FUNC completeFunc;
		public string errorMessage;


		private int frame;

		/// <summary>
		/// Turns a network exception into a short on-screen message after writing it to the trace.
		/// Join errors other than the three listed fall through to the later type checks.
		/// </summary>
		public static string GetErrorMessage(Exception exception)
		{
			Trace.WriteLine("Network operation threw " + exception);

			if(exception is GamerPrivilegeException)
			{
				// A privilege failure is reported as Trial Mode when the game is in trial.
				if(Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
				{
					return "Trial Mode";
				}

				return "Gamer Privilege";
			}

			NetworkSessionJoinException join = exception as NetworkSessionJoinException;

			if(join != null)
			{
				switch(join.JoinError)
				{
					case NetworkSessionJoinError.SessionFull:
						return "Session Full";

					case NetworkSessionJoinError.SessionNotFound:
						return "Session Not Found";

					case NetworkSessionJoinError.SessionNotJoinable:
						return "Session Not Joinable";
				}
			}

			if(exception is NetworkNotAvailableException)
			{
				return "Network Not Available";
			}

			if(exception is NetworkException)
			{
				return "Network Error";
			}

			return "Unknown Error";
		}

		public NetworkMenu()
		{
			Game1.Instance.SetPresence(GamerPresenceMode.Idling);
			// Back rebuilds the main menu.
			back_Func = delegate()
			{
				Game1.Instance.menus.ClearAll();
				Game1.Instance.menus.addChild(new MainMenu());
				((Menu) Game1.Instance.menus[1]).selectedIndex = 2;
			};
			text1 = "XBOX LIVE";
			Position = new Vector2(640, 285);
			NetworkSessionProperties searchProperties = new NetworkSessionProperties();
			// Both search paths filter on the race game type, and quick join asks for at most one
			// result.
			searchProperties[(int)PROPERTIES.GAME_TYPE] = (int)GAMETYPE.RACE;
			MenuItem temp = new MenuItem("- Q u i c k   J o i n -", () =>
			{
				// Starts the search asynchronously; Update calls completeFunc once the result
				// completes.
				asyncResult = NetworkSession.BeginFind(Networking.sessionType, 1, searchProperties, null, null);
				// On completion, joins the first session found; on success it swaps in LobbyMenu,
				// hooks session events and marks the state JoinedServer.
				completeFunc = delegate()
				{
					AvailableNetworkSessionCollection availableSessions = null;

					try
					{
						availableSessions = NetworkSession.EndFind(asyncResult);
					}
					catch(Exception exception)
					{
						errorMessage = GetErrorMessage(exception);
					}
					// When EndFind threw, availableSessions stays null, so the else branch runs
					// and sets "No Sessions Found".
					if(availableSessions != null && availableSessions.Count > 0)
					{
						try
						{
							Networking.Instance.networkSession = NetworkSession.Join(availableSessions[0]);
						}
						catch(Exception exception)
						{
							errorMessage = GetErrorMessage(exception);
							// Leaves the menu in place so Render shows the join error.
							return;
						}
						if(Networking.Instance.networkSession != null)
						{
							Game1.Instance.menus.ClearAll();
							Game1.Instance.menus.addChild(new LobbyMenu());
							Networking.Instance.HookSessionEvents();
							Networking.Instance.state = State.JoinedServer;
							return;
						}
					}
					else
					{
						errorMessage = "No Sessions Found";
					}
				};
			} , this);
			base.Add(temp);
			// completeFunc is set before the search starts, so it is ready when Update sees the
			// result complete.
			EXEC_FUNC findFunc = delegate
			{
				completeFunc = delegate
				{
					AvailableNetworkSessionCollection availableSessions = null;

					try
					{
						availableSessions = NetworkSession.EndFind(asyncResult);
					}
					catch(Exception exception)
					{
						errorMessage = GetErrorMessage(exception);
					}
					// FindServerMenu is opened even when the search failed; it accepts a null
					// collection and shows no sessions.
					Game1.Instance.menus.ClearAll();
					Game1.Instance.menus.Add(new FindServerMenu(Networking.Instance.networkSession, availableSessions));
				};
				asyncResult = Networking.Instance.FindSessions();
			};

			temp = new MenuItem("- F i n d   M a t c h -", findFunc, this);
			base.Add(temp);

			temp = new MenuItem("- C r e a t e   S e s s i o n -", () =>
			{
				Game1.Instance.menus.ClearAll();
				Game1.Instance.menus.Add(new NetRaceOptionsMenu(null));
				return;
			} , this);
			base.Add(temp);
			temp = new MenuItem("- H i g h   S c o r e s -", () =>
			{
				Game1.Instance.menus.ClearAll();
				Game1.Instance.menus.addChild(new HighscoreMenu());
			} , this);
			base.Add(temp);
		}

		public override void Render(Vector2 offs)
		{
			SpriteBatch.Draw(Menu.TitleScreen, Vector2.Zero, Color.White);
			// "Working..." stays on screen while a search is pending.
			if(asyncResult != null && !asyncResult.IsCompleted)
			{
				MyDrawString(font, "Working...", new Vector2(640, 500), FontAlignment.Center, Color.White);
			}

			if(errorMessage != null)
			{
				MyDrawString(font, errorMessage, new Vector2(640, 500), FontAlignment.Center, Color.White);
			}
			base.Render(offs);
		}

		public override void Update()
		{
			// Highscores turn off once any item other than index 3 (High Scores) is chosen, and
			// turn back on when nothing is chosen and no search is pending.
			if(selectionMade && selectedIndex != 3 && HighscoreComponent.Global.Enabled)
			{
				System.Console.WriteLine("disable highscores");
				HighscoreComponent.Global.Enabled = false;
			}
			else if(!selectionMade && asyncResult == null && !HighscoreComponent.Global.Enabled)
			{
				System.Console.WriteLine("enable highscores");
				HighscoreComponent.Global.Enabled = true;
			}

			if(asyncResult != null)
			{
				// asyncResult is cleared after the callback so it runs once; resetting
				// selectionMade lets the check above re-enable highscores next frame.
				if(asyncResult.IsCompleted)
				{
					if(completeFunc != null)
					{
						completeFunc();
					}
					asyncResult = null;
					selectionMade = false;
				}
			}

			// An error is cleared by any press from the first player, or when a new operation has
			// started.
			if(errorMessage != null)
			{
				if(Players.FirstPlayer.input.InputPresses > 0)
				{
					errorMessage = null;
				}
				else if(asyncResult != null)
				{
					errorMessage = null;
				}
			}
			base.Update();
		}
	}
}
