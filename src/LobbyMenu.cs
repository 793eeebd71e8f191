/*
 * Runs the pre-match lobby of the session held by Networking.Instance. It lists the players, their
 * ready state and voice state, and offers Ready/Unready or Start Game. While the host is not
 * ready, X opens a RaceOptionsMenu. While that sub-menu is open, Update and Render go only to it.
 * Accepting broadcasts the rules; backing out restores the rules in force when the sub-menu
 * opened. Update then auto-starts larger sessions, handles unready, selection and scrolling, and
 * finally decides which of the two buttons is shown.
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
using Microsoft.Xna.Framework.Net;

namespace Puzzwords
{
    public class LobbyMenu : Menu
    {
		private NetworkSession NetworkSession { get { return Networking.Instance.networkSession; } }
		RaceOptionsMenu subMenu;
		Texture2D speaker_on, speaker_off;
        EXEC_FUNC optionsFunc;
        EXEC_FUNC optionsBackFunc;
		public LobbyMenu()
		{
            // Each closure reads and writes this one captured origRules variable. Cancel puts
            // VersusRace.matchRules back to it, and accept moves it forward, so a later cancel
            // reverts to the last accepted rules.
            var origRules = VersusRace.matchRules;
            optionsBackFunc = () =>
            {
                VersusRace.matchRules = origRules;
                subMenu = null;
                // The lobby ignores input for twice the normal initial delay, so the press that
                // closed the sub-menu does not also act in the lobby.
                this.currDelay = Menu.INIT_REPEATDELAY * 2;
            };
            optionsFunc = () =>
            {
                // The sub-menu only opens when this machine is the host, so the host is treated as
                // the local gamer.
                var host = NetworkSession.Host as LocalNetworkGamer;
                PacketWriter pw = Networking.Instance.packetWriter;
                // The packet is the type, then winTarget, win condition, whole minutes of the time
                // limit (truncated, so 2.5 becomes 2), bombAttacks, letters and specialWord. A
                // reader has to take them in this same order and with the same types.
                pw.Write((int)PacketTypes.RaceRules);
                pw.Write(VersusRace.matchRules.winTarget);
                pw.Write((int)VersusRace.matchRules.WinCondition);
                pw.Write((int)VersusRace.matchRules.timeLimit.TotalMinutes);
                pw.Write(VersusRace.matchRules.bombAttacks);
                pw.Write((int)VersusRace.matchRules.letters);
                pw.Write(VersusRace.matchRules.specialWord);
                host.SendData(pw, SendDataOptions.ReliableInOrder);
                origRules = VersusRace.matchRules;
                subMenu = null;
                this.currDelay = Menu.INIT_REPEATDELAY * 2;
            };
			bg = Game1.Instance.Content.Load<Texture2D>("graphics/bg_lobby");
			Game1.Instance.SetPresence((GamerPresenceMode)43);
			downArrow = Game1.Instance.Content.Load<Texture2D>("graphics/ui_arrow_down");
			upArrow = Game1.Instance.Content.Load<Texture2D>("graphics/ui_arrow_up");
			speaker_off = Game1.Instance.Content.Load<Texture2D>("graphics/speaker_off");
			speaker_on = Game1.Instance.Content.Load<Texture2D>("graphics/speaker_on");
			text1 = "LOBBY MENU";
			this.Position = new Vector2(640, 270);
			// Ready and Start share one position. Only one of them is made visible at a time, and
			// selectedIndex 0 or 1 chooses between them.
			m_ready = new MenuItem(new Vector2(640, 555), "- Ready -", () => { NetworkSession.LocalGamers[0].IsReady = !NetworkSession.LocalGamers[0].IsReady; }, this, FontAlignment.CenterWidth);
			Add(m_ready);
			m_start = new MenuItem(new Vector2(640, 555), "- Start Game -", () => { NetworkSession.StartGame(); }, this, FontAlignment.CenterWidth);
			Add(m_start);
			m_start.visible = false;
			back_Func = () =>
			{
				Networking.Instance.CloseSession();
				Game1.Instance.menus.ClearAll();
				Game1.Instance.menus.addChild(new NetworkMenu());
			};
		}

		MenuItem m_start, m_ready;
		Texture2D bg;

		public override void Update()
		{
			bool[] buttons = new bool[Input.END];
			if (Guide.IsVisible) return;
			buttons = Players.Instance[0].input.buttons;
			if (subMenu != null)
			{
				subMenu.Update();
				return;
			}
			// If the session has gone, back_Func closes networking and returns to the network
			// menu.
			if (NetworkSession == null)
			{
				back_Func();
				return;
			}
			//while we're in here
			int numReady = 0;
			foreach (NetworkGamer gamer in NetworkSession.AllGamers)
			{
				if (gamer.IsReady) numReady += 1;
			}
			// Only the host starts the game, and only in sessions of more than two seats. A
			// majority must be ready: with 5 players 5/2 is 2, so a third ready player starts the
			// game.
			if (NetworkSession.AllGamers.Count > 1 && NetworkSession.MaxGamers > 2 && numReady > NetworkSession.AllGamers.Count / 2 && NetworkSession.IsHost) NetworkSession.StartGame();
			//end
			if (buttons[Input.X] && !NetworkSession.LocalGamers[0].IsReady && NetworkSession.IsHost)
			{
				subMenu = new RaceOptionsMenu(optionsFunc);
				subMenu.back_Func = optionsBackFunc;
				subMenu.parent = this;
				subMenu.m_play.text = "- Accept -";
				Sound.Play(Sounds.MenuSelect);
				return;
			}
			else
			{
				// The outer test takes B from a ready player even while the delay runs, which
				// keeps base.Update from seeing it. The inner test only unreadies once the delay
				// reaches zero.
				if (
					(buttons[Input.B] && NetworkSession.LocalGamers[0].IsReady) ||
					((buttons[Input.A] || buttons[Input.DOWN] || buttons[Input.UP]) && currDelay == 0)
					)
				{
					if (buttons[Input.B] && NetworkSession.LocalGamers[0].IsReady && currDelay == 0)
					{
						Sound.Play(Sounds.MenuSelect);
						NetworkSession.LocalGamers[0].IsReady = false;
					}
					if (buttons[Input.A])
					{
						Sound.Play(Sounds.MenuSelect);
						SelectedItem.execFunc();
					}
					if (buttons[Input.DOWN] || buttons[Input.UP])
					{
						if (currDelay == 0)
						{
							if (buttons[Input.DOWN])
							{
								firstVisible += 1;
							}
							else
							{
								firstVisible -= 1;
							}
						}
					}
					currDelay = repeatDelay--;
					if (repeatDelay < 1) repeatDelay = 1;
					// The list shows six rows. With 9 gamers, firstVisible is clamped to 0..3, so
					// the rows cover gamers firstVisible to firstVisible+5.
					if (NetworkSession.AllGamers.Count < 6) firstVisible = 0;
					firstVisible = MathHelper.Clamp(firstVisible, 0, NetworkSession.AllGamers.Count - 6);
				}
				else
				{
					base.Update();
				}
			}
			// NetworkSession is checked again here rather than assumed still present after the
			// input handling above.
			if (NetworkSession == null) return;
			if (NetworkSession.IsHost && NetworkSession.LocalGamers[0].IsReady)
			{
				// A ready host gets Start at once in sessions of more than two seats. In a
				// two-seat session, the host gets Start only when both players are there and
				// everyone is ready.
				if (NetworkSession.MaxGamers > 2 || (NetworkSession.AllGamers.Count == 2 && NetworkSession.IsEveryoneReady))
				{
					m_start.visible = true;
					m_ready.visible = false;
					selectedIndex = 1;
				}
				else
				{
					m_start.visible = false;
					m_ready.visible = true;
					// In this branch the host is always ready, so the button reads Unready.
					m_ready.text = NetworkSession.LocalGamers[0].IsReady ? "- Unready -" : "- Ready -";
					selectedIndex = 0;
				}
			}
			else
			{
				m_start.visible = false;
				m_ready.visible = true;
				m_ready.text = NetworkSession.LocalGamers[0].IsReady ? "- Unready -" : "- Ready -";
				selectedIndex = 0;
			}
		}
		public override void Render(Vector2 offs)
        {
			// The session is read once, so every check and draw in this frame uses the same
			// object.
			NetworkSession networkSession = NetworkSession;

			if (subMenu != null)
			{
				subMenu.Render(offs);
				return;
			}
			if (networkSession != null && networkSession.IsHost && !networkSession.LocalGamers[0].IsReady)
			{
				SpriteBatch.Draw(bg, Vector2.Zero, Color.White);
			}
			else
			{
				SpriteBatch.Draw(titleScreen, Vector2.Zero, Color.White);
			}
			base.Render(offs);
			if (networkSession != null)
			{
				MovieClip.MyDrawString(font, networkSession.AllGamers.Count + "/" + networkSession.MaxGamers + " Players", new Vector2(855, 295), FontAlignment.Right, Color.LightGray);
				// Arrows appear only when there are more than six gamers, and only in a direction
				// that still has hidden rows.
				if (networkSession.AllGamers.Count > 6 && firstVisible > 0) SpriteBatch.Draw(upArrow, new Vector2(620, 305), Color.White);
				if (networkSession.AllGamers.Count > 6 && firstVisible < networkSession.AllGamers.Count - 6) SpriteBatch.Draw(downArrow, new Vector2(620, 495), Color.White);
				for (int i = 0; i < 6; i++)
				{
					int pos = i + firstVisible;
					if (pos >= networkSession.AllGamers.Count) break;
					NetworkGamer gamer = networkSession.AllGamers[pos];
					MovieClip.MyDrawString(font, networkSession.AllGamers[pos].Gamertag, new Vector2(575, 330 + i * 28), FontAlignment.CenterWidth, Color.Yellow, Vector2.One, Vector2.One * 2, new Vector2(250, 0));
					MovieClip.MyDrawString(font, "- Ready -", new Vector2(777, 330 + i * 28), FontAlignment.CenterWidth, gamer.IsReady ? Color.White : Color.Gray);
					// Talking shows the lit speaker. A gamer with voice who is silent gets the
					// unlit one, and a gamer without voice gets none.
					if (gamer.IsTalking) SpriteBatch.Draw(speaker_on, new Vector2(400, 330 + i * 28), Color.White);
					else if (gamer.HasVoice) SpriteBatch.Draw(speaker_off, new Vector2(400, 330 + i * 28), Color.White);
				}
			}
		}
        int firstVisible;
        Texture2D downArrow;
        Texture2D upArrow;
    }
}
