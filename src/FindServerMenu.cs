/*
 * Lists the sessions a network search found, one row per host gamertag, and joins the selected
 * session when a row is chosen. The constructor adds one left-aligned item per session, and item i
 * always stands for availableSessions[i]. Update keeps at most six rows visible by moving every
 * item's y by 30 whenever the selection leaves the visible window. Render draws the title screen,
 * the session count and the scroll arrows, then each visible row's player count and win condition
 * at that row's current y.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Puzzwords;

namespace Puzzwords
{
	public class FindServerMenu : Menu
	{
		private AvailableNetworkSessionCollection availableSessions;
		private NetworkSession networkSession;
		/// <summary>
		/// Index of the lowest visible item, recomputed at the start of each Update before
		/// base.Update moves the selection.
		/// </summary>
		private int firstVisible;

		private Texture2D downArrow;
		private Texture2D upArrow;

		public FindServerMenu(NetworkSession session, AvailableNetworkSessionCollection foundSessions)
		{
			downArrow = Game1.Instance.Content.Load<Texture2D>("graphics/ui_arrow_down");
			upArrow = Game1.Instance.Content.Load<Texture2D>("graphics/ui_arrow_up");
			Position = new Vector2(640, 265);
			availableSessions = foundSessions;
			text1 = "FIND SESSIONS";
			menuWrapping = false;
			networkSession = session;
			back_Func = delegate()
			{
				Game1.Instance.menus.Clear();
				Game1.Instance.menus.Add(new NetworkMenu());
			};
			// Passed to JoinSession as its failure action; it clears menus and scene and rebuilds
			// NetworkMenu.
			EXEC_FUNC onFail = delegate()
			{
				Game1.Instance.menus.ClearAll();
				Game1.Instance.scene.ClearAll();
				Game1.Instance.menus.addChild(new NetworkMenu());
			};
			if(availableSessions != null)
			{
				// One delegate serves every row and reads selectedIndex only when it runs, so it
				// joins whichever session is selected at that moment.
				EXEC_FUNC join = delegate
				{
					Networking.Instance.JoinSession(availableSessions[selectedIndex], onFail);
				};
			    for(int i = 0; i < availableSessions.Count; i++)
                {
				    AvailableNetworkSession availableSession = availableSessions[i];
				    // Rows start at y 330 with 30 pixels between them, so the third session (i =
				    // 2) sits at y 390.
				    Vector2 pos = new Vector2(400, 330 + i * 30);
				    string text = availableSession.HostGamertag;
				    base.Add(new MenuItem(pos, text, join, this, FontAlignment.Left));
			    }
            }
        }

		public override void Update()
		{
			int prevSelected = selectedIndex;
			// Counts down, so the value left after the loop is the smallest visible index.
			for(int i = base.Count - 1; i >= 0; i--)
			{
				MenuItem mi = (MenuItem) base[i];
				if(mi.visible)
				{
					firstVisible = i;
				}
			}
			base.Update();
			// Scrolling up: the selection moved above the window, so every item moves down 30 and
			// any item six or more past the new first row is hidden. With firstVisible 3 and a
			// move to 2, item 8 is hidden.
			if(prevSelected > selectedIndex && selectedIndex < firstVisible)
			{
				firstVisible = selectedIndex;
				for(int i = 0; i < base.Count; i++)
				{
					MenuItem mi = (MenuItem) base[i];
					mi.y += 30;
					if(i - firstVisible >= 6)
					{
						mi.visible = false;
					}
				}
				base[selectedIndex].visible = true;
			}
			// Scrolling down: once the selection is six rows past firstVisible, every item moves
			// up 30 and only the six rows ending at the selection stay visible. With firstVisible
			// 0 and selectedIndex 6, rows 1 to 6 show.
			if(prevSelected < selectedIndex && selectedIndex - firstVisible >= 6)
			{
				for(int i = 0; i < base.Count; i++)
				{
					MenuItem mi = (MenuItem) base[i];
					mi.y -= 30;
					if(selectedIndex - i >= 6 || selectedIndex - i < 0)
					{
						mi.visible = false;
					}
					else
					{
						mi.visible = true;
					}
				}
			}
		}

		public override void Render(Vector2 offs)
		{
			SpriteBatch.Draw(Menu.titleScreen, Vector2.Zero, Color.White);
			if(base.Count == 0)
			{
				MyDrawString(font, "No sessions found", new Vector2(640, 350), FontAlignment.CenterWidth, Color.White);
			}
			else
			{
				MyDrawString(font, base.Count + " sessions found", new Vector2(640, 540), FontAlignment.CenterWidth, Color.White);

				// Arrows appear only with more than six items, when the first or last item is
				// scrolled out of view.
				if(base.Count > 6 && !base[0].visible)
				{
					SpriteBatch.Draw(upArrow, new Vector2(640, 300), Color.White);
				}

				if(base.Count > 6 && !base[base.Count - 1].visible)
				{
					SpriteBatch.Draw(downArrow, new Vector2(640, 495), Color.White);
				}
			}
			if(availableSessions != null)
			{
			    for(int i = 0; i < availableSessions.Count; i++)
                {
				    AvailableNetworkSession availableSession = availableSessions[i];
				    // Each session's figures go on its row, wherever the list has scrolled it.
				    MenuItem row = (MenuItem) base[i];
				    if(!row.visible) continue;

				    // A missing win-condition property is read as 0 before the cast.
				    VersusRace.WinCondition winCondition = (VersusRace.WinCondition) (availableSession.SessionProperties[(int)PROPERTIES.WIN_CONDITION] ?? 0);
				    // Shows current players over capacity, with capacity being current players
				    // plus open public slots: 2 players and 2 open slots gives "2/4".
				    MyDrawString(font, availableSession.CurrentGamerCount + "/" + (availableSession.OpenPublicGamerSlots + availableSession.CurrentGamerCount), new Vector2(700, row.y), FontAlignment.Right, Color.White);
				    MyDrawString(font, winCondition.ToString(), new Vector2(750, row.y), FontAlignment.Left, Color.White);
			    }
            }
			base.Render(offs);
		}
	}
}
