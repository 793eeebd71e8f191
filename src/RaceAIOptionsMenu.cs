/*
 * Builds the options-related menus: a race setup menu with a CPU difficulty row, a yes/no reset
 * confirmation screen, the main options screen, and a personal-best stats screen. Each menu
 * creates its MenuItem rows with lambdas that change static state on Game1 or VersusRaceAI, and
 * Render draws the current value of each setting beside its row. Moving between screens clears
 * Game1.Instance.menus (and sometimes the scene) and adds a freshly built menu with a chosen
 * selectedIndex. Options are written to settings.xml on the connected storage device when leaving
 * the options screen.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;


namespace Puzzwords
{
    /// <summary>
    /// Extends the race options menu with a "CPU Level" row inserted at the top, which cycles the
    /// shared VersusRaceAI.difficulty.
    /// </summary>
    public class RaceAIOptionsMenu : RaceOptionsMenu
    {
        MenuItem m_aiSetting;

        /// <summary>
        /// The callback is passed straight to RaceOptionsMenu; no extra setup happens until Make
        /// runs.
        /// </summary>
        public RaceAIOptionsMenu(EXEC_FUNC func) 
            : base(func){
            
        }

        /// <summary>
        /// Runs base.Make first so the inherited rows exist before the CPU row is inserted at index
        /// 0, shifting them down by one.
        /// </summary>
        protected override void Make()
        {
            base.Make();

            // Back rebuilds the menu stack with a SingleMenu and puts the cursor on its fourth row
            // (index 3), read back through menus[1].
            back_Func = () =>
            {
                Game1.Instance.menus.ClearAll();
                Game1.Instance.menus.addChild(new SingleMenu());
                (Game1.Instance.menus[1] as Menu).selectedIndex = 3;
            };


            // In trial mode the row opens the buy prompt through showBuy and is tinted brown
            // instead of cycling difficulty.
            if (Guide.IsTrialMode) {
                m_aiSetting = new MenuItem(new Vector2(435, 300f), "CPU Level :",  showBuy, this, FontAlignment.Left);
                m_aiSetting.color = new Color(155, 99, 44);
            }
            else
            {
                // Pressing the row steps difficulty forward; any value above 2 wraps back to Easy,
                // so the cycle runs Easy, Normal, Hard, Easy.
                m_aiSetting = new MenuItem(new Vector2(435, 300f), "CPU Level :", () =>
                {
                    VersusRaceAI.difficulty++;
                    if ((int)(VersusRaceAI.difficulty) > 2)
                    {
                        VersusRaceAI.difficulty = VersusRaceAI.AISetting.Easy;
                    }

                }, this, FontAlignment.Left);
            }
            addChildAt(m_aiSetting,0);
        }

        /// <summary>
        /// Left on the CPU row steps difficulty down, wrapping below 0 to Hard. The base handler
        /// runs first, and nothing changes while a buy menu is open.
        /// </summary>
        public override void MenuDecrement()
        {
            base.MenuDecrement();
            if (buyMenu != null) return;
            if (SelectedItem == m_aiSetting)
            {
                VersusRaceAI.difficulty--;
                if ((int)VersusRaceAI.difficulty < 0) VersusRaceAI.difficulty = VersusRaceAI.AISetting.Hard;
            }
        }
        /// <summary>
        /// Right on the CPU row mirrors the press action: step up, wrapping past 2 to Easy. Skipped
        /// while a buy menu is open.
        /// </summary>
        public override void MenuIncrement()
        {
            base.MenuIncrement();
            if (buyMenu != null) return;
            if (SelectedItem == m_aiSetting)
            {
                VersusRaceAI.difficulty++;
                if ((int)(VersusRaceAI.difficulty) > 2)
                {
                    VersusRaceAI.difficulty = VersusRaceAI.AISetting.Easy;
                }
            }
        }
        public override void Update()
        {
            base.Update();
        }

        /// <summary>
        /// Draws the current difficulty name at x 745 on the CPU row's y of 300, then the buy menu
        /// last so it sits on top of everything else.
        /// </summary>
        public override void Render(Vector2 offs)
        {
            base.Render(offs);

            switch (VersusRaceAI.difficulty)
            {
                case VersusRaceAI.AISetting.Easy:
                    MovieClip.MyDrawString(font, "- Easy -", new Vector2(745, 300), FontAlignment.CenterWidth, Color.White, Vector2.One, Vector2.One * 2);
                    break;
                case VersusRaceAI.AISetting.Normal:
                    MovieClip.MyDrawString(font, "- Normal -", new Vector2(745, 300), FontAlignment.CenterWidth, Color.White, Vector2.One, Vector2.One * 2);
                    break;
                case VersusRaceAI.AISetting.Hard:
                    MovieClip.MyDrawString(font, "- Hard -", new Vector2(745, 300), FontAlignment.CenterWidth, Color.White, Vector2.One, Vector2.One * 2);
                    break;
            }
            if (buyMenu != null) buyMenu.Render(Vector2.Zero);
        }
    }

    /// <summary>
    /// Full-screen yes/no prompt; the caller passes what happens on confirm and on cancel, and both
    /// callers rebuild the options menu themselves.
    /// </summary>
    public class ConfirmResetMenu : Menu
    {
        Texture2D bg;
        /// <summary>
        /// Text inserted into the "Reset ...?" question, such as "Personal Stats".
        /// </summary>
        string which;

        public ConfirmResetMenu(string which, EXEC_FUNC exec, EXEC_FUNC back)
        {
            
            bg = Game1.Instance.Content.Load<Texture2D>("graphics/optionScreen");
            text1 = "CONFIRM";

            this.which = which;

            Position = new Vector2(640, 270);
            back_Func = back;

            MenuItem item;
            // The lambda reads back_Func when pressed rather than capturing it here, so it always
            // calls whatever back action is current.
            item = new MenuItem(new Vector2(640, 430), "- No, take me back to options menu -", 
                () => back_Func() , this, FontAlignment.CenterWidth);
            Add(item);
            // Confirm runs the caller's action directly; this menu does not close itself.
            item = new MenuItem(new Vector2(640, 465), "- Yes, I want to reset -", exec, this, FontAlignment.CenterWidth);
            Add(item);    
        }

        /// <summary>
        /// Background is drawn first so the question and the two items appear over it.
        /// </summary>
        public override void Render(Vector2 offs)
        {
            
            SpriteBatch.Draw(bg, Vector2.Zero, Color.White);
            MovieClip.MyDrawString(font, "Reset "+which+"?", new Vector2(640, 330), FontAlignment.CenterWidth, Color.White);
            base.Render(offs);
        }

        void GoBack()
        {
            back_Func();
        }
    }

    /// <summary>
    /// Settings screen whose row order is fixed and relied on elsewhere: 0 music, 1 vibration, 2
    /// sound FX, 3 background scroll, 4 big letters, 5 credits, 6 reset stats, 7 reset highscores.
    /// Update and Render address rows by these indexes.
    /// </summary>
    public class OptionsMenu : Menu
    {
        Texture2D bg;
        MenuItem m_music;

        public OptionsMenu()
            : base()
        {
            text1 = "OPTIONS";

            bg = Game1.Instance.Content.Load<Texture2D>("graphics/optionScreen");
            Position = new Vector2(640, 260);

            // Each row's y is 300 plus 33 times the number of rows already added, so rows land at
            // 300, 333, 366 and so on in Add order.
            int y = 300;

            // Pressing or pushing right steps the music setting forward; past 2 it wraps to TYPE1.
            // Any non-off value stops the current music, picks the song for that type, fetches a
            // new cue and starts it.
            m_music = new MenuItem(new Vector2(475, y + Count *  33), "M u s i c :", () =>
            {
                Game1.musicSetting = Game1.musicSetting + 1;
                if ((int)Game1.musicSetting > 2) Game1.musicSetting = MusicSetting.TYPE1;

                if (Game1.musicSetting != MusicSetting.OFF)
                {
                    Sound.PlayMusic(false);
                    if (Game1.musicSetting == MusicSetting.TYPE1)
                    {
                        Game1.bgSong = Sounds.Music_Sheep;
                    }
                    else
                    {
                        Game1.bgSong = Sounds.Music_Fairy;
                    }
                    Game1.music = Sound.GetCue(Game1.bgSong);
                    Sound.PlayMusic(true);
                }
                else
                {
                    Sound.PlayMusic(false);
                }

            }, this, FontAlignment.Left);
            Add(m_music);


            // Vibration, sound FX, background scroll and big letters are plain boolean flips, so
            // left, right and A all act the same on these rows.
            MenuItem item = new MenuItem(new Vector2(475, y + Count * 33), "V i b r a t i o n :", () =>
            {
                Game1.vibrationEnabled = !Game1.vibrationEnabled;

            }, this, FontAlignment.Left);
            Add(item);

            item = new MenuItem(new Vector2(475, y + Count * 33), "S o u n d   F X :", () =>
            {
                Game1.sfxEnabled = !Game1.sfxEnabled;

            }, this, FontAlignment.Left);
            Add(item);

            item = new MenuItem(new Vector2(475, y + Count * 33), "B G   S c r o l l :", () =>
            {
                Game1.bgScroll = !Game1.bgScroll;

            }, this, FontAlignment.Left);
            Add(item);

            item = new MenuItem(new Vector2(475, y + Count * 33), "B i g   L e t t e r s :", () =>
            {
                Game1.bigLetters = !Game1.bigLetters;

            }, this, FontAlignment.Left);
            Add(item);


            // Credits leaves the options screen completely: menus and scene are both cleared
            // before the credits menu is added.
            item = new MenuItem(new Vector2(640, y + Count * 33), "V i e w   C r e d i t s", () =>
            {
                Game1.Instance.menus.Clear();
                Game1.Instance.scene.Clear();
                Game1.Instance.menus.Add(new CreditsMenu());
            }, this, FontAlignment.CenterWidth);
            Add(item);

            item = new MenuItem(new Vector2(640, y + Count * 33), "R e s e t   S t a t s", () =>
            {
                Game1.Instance.menus.Clear();
                Game1.Instance.scene.Clear();
                // Reset screens replace all menus and the scene; both confirm and cancel rebuild a
                // fresh OptionsMenu and select the row that opened them (6 for stats here, 7 for
                // highscores below).
                Game1.Instance.menus.Add(new ConfirmResetMenu("Personal Stats",
                    () => { Game1.PlayerStats = new PlayerStats();
                    // Fresh stats are written out only when a connected storage device and a
                    // signed-in first player exist; otherwise the reset stays in memory.
                    if (Game1.StorageDevice != null && Game1.StorageDevice.IsConnected && Players.FirstPlayer.gamer != null)
                    {
                        Puzzle.SavePlayerStatsCallback(null);
                    }
                        Game1.Instance.menus.Clear(); 
                        Game1.Instance.scene.Clear(); 
                        Menu mm = new OptionsMenu(); 
                        Game1.Instance.menus.addChild(mm);
                        // Index 6 matches this item's position in the Add order; reordering the
                        // items needs these indexes changed too.
                        mm.selectedIndex = 6;

                       
                    },
                    () => {
                        Game1.Instance.menus.Clear();
                        Game1.Instance.scene.Clear();
                        Menu mm = new OptionsMenu();
                        Game1.Instance.menus.addChild(mm);
                        mm.selectedIndex = 6;
                    }));

            }, this, FontAlignment.CenterWidth);
            Add(item);

            // Clears the global highscore table through the highscore component, then returns to
            // options with row 7 selected; cancel returns to the same row.
            item = new MenuItem(new Vector2(640, y + Count * 33), "R e s e t   H i g h s c o r e s", () =>
            {
                Game1.Instance.menus.Clear();
                Game1.Instance.scene.Clear();
                Game1.Instance.menus.Add(new ConfirmResetMenu("Online Highscores",
                    () =>
                    {
                        Highscores.HighscoreComponent.Global.ClearHighscores(); 
                        Game1.Instance.menus.Clear(); 
                        Game1.Instance.scene.Clear(); 
                        Menu mm = new OptionsMenu(); 
                        Game1.Instance.menus.addChild(mm);
                        mm.selectedIndex = 7;

                    },
                    () => {
                        Game1.Instance.menus.Clear();
                        Game1.Instance.scene.Clear();
                        Menu mm = new OptionsMenu();
                        Game1.Instance.menus.addChild(mm);
                        mm.selectedIndex = 7;
                    }));

            }, this, FontAlignment.CenterWidth);
            Add(item);


            // Leaving options saves settings first, then returns to the main menu with its fifth
            // row (index 4) selected.
            back_Func = () =>
                {
                    SaveSettings();
                    Game1.Instance.menus.ClearAll();
                    Game1.Instance.menus.addChild(new MainMenu());
                    (Game1.Instance.menus[1] as Menu).selectedIndex = 4;
                };
        }

        /// <summary>
        /// Saves only when this menu's controlling player is the first player and that player has a
        /// gamer profile; otherwise it returns without writing.
        /// </summary>
        public void SaveSettings()
        {
            if (player != Players.FirstPlayer.input.playerIndex || Players.FirstPlayer.gamer == null) return;
            if (Game1.StorageDevice != null && Game1.StorageDevice.IsConnected && Players.Instance[0].gamer != null)
            {
                // Passing null makes the callback skip the device-selector step and write straight
                // to the current device.
                SaveSettingsCallback(null);
            }
        }

        /// <summary>
        /// Also usable as the completion callback of the storage-device selector: when given a
        /// completed result it stores the chosen device before writing. Without a connected device
        /// nothing is written.
        /// </summary>
        public static void SaveSettingsCallback(IAsyncResult result)
        {
            if (result != null && result.IsCompleted)
            {
                Game1.StorageDevice = Guide.EndShowStorageDeviceSelector(result);
            }

            if (Game1.StorageDevice != null && Game1.StorageDevice.IsConnected)
            {
                using (StorageContainer container = Game1.StorageDevice.OpenContainer("Puzzwords"))
                {
                    string filename = System.IO.Path.Combine(container.Path, "settings.xml");
                    // FileMode.Create replaces any earlier settings.xml, so the file always holds
                    // just the latest serialized Game1.Settings.
                    using (System.IO.FileStream fs = System.IO.File.Open(filename,System.IO.FileMode.Create))
                    {
                        System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(OptionSettings));
                        serializer.Serialize(fs, Game1.Settings);
                        fs.Flush();
                    }
                }
            }
        }

        /// <summary>
        /// Left on the music row steps the setting backwards; below 0 it becomes OFF. The song
        /// switch matches the forward action: stop, choose the song, fetch the cue, play.
        /// </summary>
        void MusicDecrement()
        {
            Game1.musicSetting = Game1.musicSetting - 1;
            if ((int)Game1.musicSetting < 0) Game1.musicSetting = MusicSetting.OFF;

            if (Game1.musicSetting != MusicSetting.OFF)
            {
                Sound.PlayMusic(false);
                if (Game1.musicSetting == MusicSetting.TYPE1)
                {
                    Game1.bgSong = Sounds.Music_Sheep;
                }
                else
                {
                    Game1.bgSong = Sounds.Music_Fairy;
                }
                Game1.music = Sound.GetCue(Game1.bgSong);
                Sound.PlayMusic(true);
            }
            else
            {
                Sound.PlayMusic(false);
            }
        }

        /// <summary>
        /// Reads input for up to two players, lets left, right and A change the five setting rows,
        /// and hands every other case to the base menu.
        /// </summary>
        public override void Update()
        {
            bool[] buttons = new bool[Input.END];
            if (Players.Instance.Count >= 1)
            {
                if (Players.Instance.Count > 1)
                {
                    // With two players their button states are OR-ed, so either controller can
                    // drive the menu. With one player that player's array is used directly, and
                    // with none every button reads as not pressed.
                    for (int i = 0; i < Input.END; i++)
                    {
                        buttons[i] = Players.Instance[0].input.buttons[i] || Players.Instance[1].input.buttons[i];
                    }
                }
                else
                {
                    buttons = Players.Instance[0].input.buttons;
                }
            }

            // Left and right only act once the repeat delay has run down to 0.
            if (currDelay == 0)
            {
                if (buttons[Input.LEFT] == true)
                {
                    // The music row needs its own decrement; the other setting rows reuse their
                    // toggle, which for a boolean is the same in both directions.
                    if (SelectedItem == m_music)
                    {
                        Sound.Play(Sounds.MenuSelect);
                        MusicDecrement();
                    }
                    else if (selectedIndex < 5)
                    {
                        Sound.Play(Sounds.MenuSelect);
                        SelectedItem.execFunc();
                    }
                }
                else if (buttons[Input.RIGHT] == true)
                {
                    // Right on any setting row, music included, runs the row's press action, which
                    // for music steps the setting forward.
                    if (selectedIndex < 5)
                    {
                        SelectedItem.execFunc();
                        Sound.Play(Sounds.MenuSelect);
                    }
                }
            }
            
            // A on rows 5 to 7 falls through to base.Update, which handles the credits and reset
            // items.
            if (selectedIndex < 5 && buttons[Input.A] == true && currDelay == 0)
            {
                SelectedItem.execFunc();
                Sound.Play(Sounds.MenuSelect);
                // Post-decrement: currDelay takes the current repeatDelay, and repeatDelay then
                // drops by one, never below 1. Starting at 10, the waits between repeats are 10,
                // 9, 8 and so on, so holding A repeats faster.
                currDelay = repeatDelay--;
                if (repeatDelay < 1) repeatDelay = 1;
            }
            else
            {
                base.Update();
            }
        }

        /// <summary>
        /// Background first, then the base rows, then each setting's current value drawn at x 760
        /// on the y of its row, found by the fixed indexes 1 to 4 and the music field.
        /// </summary>
        public override void Render(Vector2 offs)
        {
            SpriteBatch.Draw(bg, Vector2.Zero, Color.White);
            base.Render(offs);
            switch(Game1.musicSetting)
            {
                case MusicSetting.OFF:
                    MovieClip.MyDrawString(font, " - OFF -", new Vector2(760, m_music.Position.Y), FontAlignment.CenterWidth, Color.White, Vector2.One, Vector2.One * 2);
                    break;
                case MusicSetting.TYPE1:
                    MovieClip.MyDrawString(font, " - TYPE-1 -", new Vector2(760, m_music.Position.Y), FontAlignment.CenterWidth, Color.White, Vector2.One, Vector2.One * 2);
                    break;
                case MusicSetting.TYPE2:
                    MovieClip.MyDrawString(font, " - TYPE-2 -", new Vector2(760, m_music.Position.Y), FontAlignment.CenterWidth, Color.White, Vector2.One, Vector2.One * 2);
                    break;
            }

            if (Game1.vibrationEnabled)
            {
                MovieClip.MyDrawString(font, " - ON -", new Vector2(760, this[1].Position.Y), FontAlignment.CenterWidth, Color.White, Vector2.One, Vector2.One * 2);
            }
            else
            {
                MovieClip.MyDrawString(font, " - OFF -", new Vector2(760, this[1].Position.Y), FontAlignment.CenterWidth, Color.White, Vector2.One, Vector2.One * 2);
            }


            if (Game1.sfxEnabled)
            {
                MovieClip.MyDrawString(font, " - ON -", new Vector2(760, (this)[2].y), FontAlignment.CenterWidth, Color.White, Vector2.One, Vector2.One * 2);
            }
            else
            {
                MovieClip.MyDrawString(font, " - OFF -", new Vector2(760, (this[2]).y), FontAlignment.CenterWidth, Color.White, Vector2.One, Vector2.One * 2);
            }

            if (Game1.bgScroll)
            {
                MovieClip.MyDrawString(font, " - ON -", new Vector2(760, this[3].y), FontAlignment.CenterWidth, Color.White, Vector2.One, Vector2.One * 2);
            }
            else
            {
                MovieClip.MyDrawString(font, " - OFF -", new Vector2(760, (this)[3].y), FontAlignment.CenterWidth, Color.White, Vector2.One, Vector2.One * 2);
            }

            if (Game1.bigLetters)
            {
                MovieClip.MyDrawString(font, " - ON -", new Vector2(760, this[4].y), FontAlignment.CenterWidth, Color.White, Vector2.One, Vector2.One * 2);
            }
            else
            {
                MovieClip.MyDrawString(font, " - OFF -", new Vector2(760, (this)[4].y), FontAlignment.CenterWidth, Color.White, Vector2.One, Vector2.One * 2);
            }
        }
    }

    /// <summary>
    /// Read-only screen of all-time personal best scores with a single return item.
    /// </summary>
    public class MyStatsMenu : Menu
    {
       
        public MyStatsMenu()
        {
            text1 = "MY STATS";
            font = Game1.MenuFont;
            bigFont = Game1.MenuBigFont;
            Position = new Vector2(640, 280);

            // The return item and the back action both go to the main menu with its fourth row
            // (index 3) selected.
            MenuItem item = new MenuItem(new Vector2(640, 490+65), "- R e t u r n -", () =>
            {
                Game1.Instance.menus.ClearAll();
                Game1.Instance.menus.addChild(new MainMenu());
                (Game1.Instance.menus[1] as Menu).selectedIndex = 3;
            }, this, FontAlignment.Center);
            Add(item);

            back_Func = () =>
                {
                    Game1.Instance.menus.ClearAll();
                    Game1.Instance.menus.addChild(new MainMenu());
                    (Game1.Instance.menus[1] as Menu).selectedIndex = 3;
                };
        }

        /// <summary>
        /// Draws the heading in orange at y 320, then the arcade, timed and marathon bests and the
        /// total word count from Game1.PlayerStats.AllTime, with labels at x 480 (450 for the wider
        /// total row) and values centred at x 775.
        /// </summary>
        public override void Render(Vector2 offs)
        {
            base.Render(offs);

            string s = "Personal Best Scores";
            font.MeasureString(s);
            MovieClip.MyDrawString(font, s, new Vector2(640, 320), FontAlignment.CenterWidth, Color.Orange, Vector2.One, Vector2.One * 2);

            s = Game1.PlayerStats.AllTime.arcade.score.ToString();
            font.MeasureString(s);
            MovieClip.MyDrawString(font, "A r c a d e :", new Vector2(480, 360), FontAlignment.Left, Color.White, Vector2.One, Vector2.One * 2);
            MovieClip.MyDrawString(font, Game1.PlayerStats.AllTime.arcade.score.ToString(), new Vector2(775, 360), FontAlignment.CenterWidth, Color.White, Vector2.One, Vector2.One * 2);

            s = Game1.PlayerStats.AllTime.arcade.score.ToString();
            font.MeasureString(s);
            MovieClip.MyDrawString(font, "T i m e d :", new Vector2(480, 395), FontAlignment.Left, Color.White, Vector2.One, Vector2.One * 2);
            MovieClip.MyDrawString(font, Game1.PlayerStats.AllTime.timed.score.ToString(), new Vector2(775, 395), FontAlignment.CenterWidth, Color.White, Vector2.One, Vector2.One * 2);

            s = Game1.PlayerStats.AllTime.arcade.score.ToString();
            font.MeasureString(s);
            MovieClip.MyDrawString(font, "M a r a t h o n :", new Vector2(480, 430), FontAlignment.Left, Color.White, Vector2.One, Vector2.One * 2);
            MovieClip.MyDrawString(font, Game1.PlayerStats.AllTime.marathon.score.ToString(), new Vector2(775, 430), FontAlignment.CenterWidth, Color.White, Vector2.One, Vector2.One * 2);

            MovieClip.MyDrawString(font, "T o t a l   W o r d s :", new Vector2(450, 470), FontAlignment.Left, Color.White, Vector2.One, Vector2.One * 2);
            MovieClip.MyDrawString(font, Game1.PlayerStats.AllTime.totalWords.score.ToString(), new Vector2(775, 470), FontAlignment.CenterWidth, Color.White, Vector2.One, Vector2.One * 2);
            
        }
    }
}
