/*
 * Runs the title-screen start sequence as a state machine: wait for START, get a signed-in gamer,
 * pick a storage device, load and re-save stats and settings, then replace itself with the main
 * menu. Update scans four gamepads for A or Start to register the pressing pad as player 0, then
 * calls ProcessState, which runs one step of the current state. Guide dialogs open asynchronously,
 * so each dialog step passes through WaitForGuideOpen before its follow-up state polls for the
 * dialog closing. Render adds a message for the accessing and warning states.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;

namespace Puzzwords
{
    public class StartMenu : Menu
    {
        /// <summary>
        /// SignIn_1 and SelectStorage_1 start a Guide dialog, and SignIn_2 and SelectStorage_2
        /// follow once the Guide has opened.
        /// </summary>
        enum MenuState
        {
            PressStart,
            SignIn_1,
            SignIn_2,
            SelectStorage_1,
            SelectStorage_2,
            NoProfileWarning,
            NoStorageWarning,
            WaitForGuideOpen,
            WaitForGuideClose,
            GoMain
        }

        MenuState state = MenuState.PressStart;
        /// <summary>
        /// This is the state that WaitForGuideOpen moves to; it is only read once Guide.IsVisible
        /// becomes true.
        /// </summary>
        MenuState nextState;
        /// <summary>
        /// Counts frames spent in GoMain before the switch to the main menu. Only the constructor
        /// resets it.
        /// </summary>
        int delay;

        public StartMenu()
        {
            this.delay = 0;
            // These fresh defaults stay in use when no storage is chosen or no stats.xml exists,
            // and they are what the callback saves in that case.
            Game1.PlayerStats = new PlayerStats();

            this.x = 640;
            this.y = 400;
            this.text1 = "";

            // This is the only item at first. HitStart is its action; HitStart clears the items
            // and starts sign-in.
            Add(new MenuItem("Press START", HitStart, this));
        }

        void LoadPlayerStats()
        {
            // The selector is shown for the first registered player's pad, and
            // LoadPlayerStatsCallback runs when the asynchronous call completes.
            Guide.BeginShowStorageDeviceSelector(Players.Instance[0].input.playerIndex, LoadPlayerStatsCallback, null);
        }

        void LoadPlayerStatsCallback(IAsyncResult result)
        {
             if (result != null && result.IsCompleted)
            {
                // If the result is null or not complete, the StorageDevice already held by Game1
                // is kept and checked below.
                Game1.StorageDevice = Guide.EndShowStorageDeviceSelector(result);
            }

            if (Game1.StorageDevice != null && Game1.StorageDevice.IsConnected)
            {
                using (StorageContainer container = Game1.StorageDevice.OpenContainer("Puzzwords"))
                {
                    string filename = System.IO.Path.Combine(container.Path, "stats.xml");

                    // Without stats.xml the constructor's defaults remain and are written out
                    // below, so the file exists after the first successful run.
                    if (System.IO.File.Exists(filename))
                    {
                        using (System.IO.FileStream stream = System.IO.File.Open(filename, System.IO.FileMode.Open))
                        {
                            System.Xml.Serialization.XmlSerializer serializer;
                            serializer = new System.Xml.Serialization.XmlSerializer(typeof(PlayerStats));
                            Game1.PlayerStats = (PlayerStats)serializer.Deserialize(stream);
                        }
                    }

                    // Both expiry checks run before the save, so any change they make is in the
                    // file written next.
                    Game1.PlayerStats.ThisMonth.CheckForMonthExpiry();
                    Game1.PlayerStats.ThisWeek.CheckForWeekExpiry();

                    // FileMode.Create truncates an existing file, so stats.xml is fully rewritten
                    // on every successful load.
                    using (System.IO.FileStream stream = System.IO.File.Open(filename, System.IO.FileMode.Create))
                    {
                        System.Xml.Serialization.XmlSerializer serializer;
                        serializer = new System.Xml.Serialization.XmlSerializer(typeof(PlayerStats));
                        serializer.Serialize(stream, Game1.PlayerStats);
                        stream.Flush();
                    }

                    filename = System.IO.Path.Combine(container.Path, "settings.xml");

                    // A missing settings.xml leaves Game1.Settings and the current music as they
                    // are.
                    if (System.IO.File.Exists(filename))
                    {
                        using (System.IO.FileStream stream = System.IO.File.Open(filename, System.IO.FileMode.Open))
                        {
                            System.Xml.Serialization.XmlSerializer serializer;
                            serializer = new System.Xml.Serialization.XmlSerializer(typeof(OptionSettings));
                            Game1.Settings = (OptionSettings)serializer.Deserialize(stream);

                            // TYPE2 stops the music, switches the cue to Music_Fairy and starts it
                            // again; OFF only stops it; any other value leaves the music
                            // untouched.
                            if (Game1.musicSetting == MusicSetting.TYPE2)
                            {
                                Sound.PlayMusic(false);
                                Game1.bgSong = Sounds.Music_Fairy;
                                Game1.music = Sound.GetCue(Game1.bgSong);
                                Sound.PlayMusic(true);
                            }
                            else if (Game1.musicSetting == MusicSetting.OFF)
                            {
                                Sound.PlayMusic(false);
                            }
                        }
                    }
                }

                // This is reached whenever a connected device was opened, whether or not either
                // file existed.
                state = MenuState.GoMain;
                return;
            }

            // This is reached when no device was chosen or the device is disconnected; the warning
            // lets the player retry with X or continue with A.
            state = MenuState.NoStorageWarning;

            return;
        }

        void HitStart()
        {
            state = MenuState.SignIn_1;
            Clear();
        }

        /// <summary>
        /// Runs one step per call, once per Update. Most states only poll Guide.IsVisible or
        /// buttons and change state, so the whole sequence spans several frames.
        /// </summary>
        public void ProcessState()
        {
             switch (state)
            {
                case MenuState.PressStart:
                    {
                        base.Update();
                    } break;
                case MenuState.SignIn_1:
                    {
                        // If we don't have a signed in gamer, show the
                        // signin tray and wait.
                        if (Gamer.SignedInGamers[player] == null)
                        {
                            // The Guide is asked for one sign-in pane without requiring online
                            // profiles. It opens asynchronously, so control waits in
                            // WaitForGuideOpen before SignIn_2 checks the result.
                            Guide.ShowSignIn(1, false);
                            nextState = MenuState.SignIn_2;
                            state = MenuState.WaitForGuideOpen;
                        }
                        else
                        {
                            // When a gamer is already signed in, that gamer is attached to player
                            // 0 and the storage step follows with no dialog.
                            Players.Instance[0].gamer = Gamer.SignedInGamers[player];
                            state = MenuState.SelectStorage_1;
                        }
                    } break;

                case MenuState.SignIn_2:
                    {
                        // While the sign-in Guide is still visible, this state waits.
                        if (!Guide.IsVisible)
                        {
                            // If we still don't have an active signin, tell them
                            // we don't have signin, but continue without.
                            if (Gamer.SignedInGamers[player] == null)
                            {
                                Console.WriteLine("failSignin");
                                state = MenuState.NoProfileWarning;
                            }
                            else
                            {
                                Players.Instance[0].gamer = Gamer.SignedInGamers[player];
                                state = MenuState.SelectStorage_1;
                            }
                        }
                    } break;

                case MenuState.SelectStorage_1:
                    {
                        if (!Guide.IsVisible)
                        {
                            // The wait is set before LoadPlayerStats, whose callback can finish before
                            // the Guide is seen as open; its new state then stands. SelectStorage_2
                            // holds until the callback sets a new state.
                            nextState = MenuState.SelectStorage_2;
                            state = MenuState.WaitForGuideOpen;

                            LoadPlayerStats();
                        }
                    } break;

                case MenuState.SelectStorage_2:
                    {
                        // The state changes only when LoadPlayerStatsCallback sets GoMain or
                        // NoStorageWarning; until then Render shows "Accessing...".
                        if (!Guide.IsVisible)
                        {
                        }
                    } break;

                case MenuState.NoProfileWarning:
                    {
                        // A and X are tested in the same frame, so if both are down, X wins
                        // because it is checked last.
                        if (Players.Instance[0].input.buttons[Input.A])
                        {
                            state = MenuState.GoMain;
                        }

                        if (Players.Instance[0].input.buttons[Input.X])
                        {
                            state = MenuState.SignIn_1;
                        }
                    } break;

                case MenuState.NoStorageWarning:
                    {
                        if (Players.Instance[0].input.buttons[Input.A])
                        {
                            state = MenuState.GoMain;
                        }

                        if (Players.Instance[0].input.buttons[Input.X])
                        {
                            // SelectStorage_1 reopens the storage selector once the Guide is
                            // hidden.
                            state = MenuState.SelectStorage_1;
                        }
                    } break;

                case MenuState.WaitForGuideOpen:
                    {
                        // Without this wait, the follow-up states could see Guide.IsVisible still
                        // false on the first frame and act as if the dialog had already closed.
                        if (Guide.IsVisible)
                        {
                            state = nextState;
                        }
                    } break;

                case MenuState.WaitForGuideClose:
                    {
                    } break;

                case MenuState.GoMain:
                    {
                        // Delay values 0 to 4 each return, so five frames pass here; on the sixth
                        // GoMain frame, after a 100 ms sleep, the main menu replaces this one.
                        if (delay < 5)
                        {
                            delay++;
                            return;
                        }
                        System.Threading.Thread.Sleep(100);

                        Game1.Instance.menus.Clear();
                        // The menus collection is cleared before MainMenu is added, so the start
                        // menu is removed from it.
                        Game1.Instance.menus.addChild(new MainMenu());

                        NetworkSession.InviteAccepted += Game1.OnInviteAccepted;
                    } break;
            }
        }

        public override void Update()
        {
            // Each pad found pressing A or Start calls Players.Initialize, adds a player and sets
            // player to that pad; if several pads press at once, the highest index is handled
            // last.
            for (int i = 0; i < 4; ++i)
            {
                GamePadState padState = GamePad.GetState((PlayerIndex)i);
                GamePadButtons buttons = padState.Buttons;

                if (buttons.A == ButtonState.Pressed ||
                    GamePad.GetState((PlayerIndex)i).Buttons.Start == ButtonState.Pressed)
                {
                    if (Guide.IsVisible)
                    {
                        // With the Guide open, this return also skips ProcessState for the frame.
                        return;
                    }

                    Players.Initialize();
                    if (Gamer.SignedInGamers[(PlayerIndex)i] != null)
                    {
                        // A signed-in gamer on that pad is attached; otherwise the player is built
                        // from the pad index alone.
                        Players.Instance.AddPlayer(new Player(Gamer.SignedInGamers[(PlayerIndex)i]));
                    }
                    else
                    {
                        Players.Instance.AddPlayer(new Player((PlayerIndex)i));
                    }

                    player = (PlayerIndex)i;

                    // Setting A directly is what the warning states read through
                    // Players.Instance[0], so a Start press counts as A there.
                    Players.Instance[0].input.buttons[Input.A] = true;
                }
            }

            this.ProcessState();
        }

        public override void Render(Vector2 offs)
        {
            // The base menu draws first, then at most one overlay matching the current state;
            // other states add nothing.
            base.Render(offs);

            if (state == MenuState.SelectStorage_2)
            {
                SpriteBatch.DrawString(font, "Accessing...", new Vector2(575, 350), Color.White);
            }

            if (state == MenuState.NoProfileWarning)
            {
                SpriteBatch.DrawString(bigFont, "No Profile?", new Vector2(445, 260), Color.White);
                SpriteBatch.DrawString(font, "Your progress will not be saved!", new Vector2(450, 350), Color.White);
                SpriteBatch.DrawString(font, "Press X to sign-in, A to continue ", new Vector2(455, 385), Color.White);
            }

            if (state == MenuState.NoStorageWarning)
            {
                SpriteBatch.DrawString(bigFont, "No Storage?", new Vector2(445, 260), Color.White);
                SpriteBatch.DrawString(font, "Your progress will not be saved!", new Vector2(450, 350), Color.White);
                SpriteBatch.DrawString(font, "Press X to retry, A to continue ", new Vector2(455, 385), Color.White);
            }
        }
    }
}
