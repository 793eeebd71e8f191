/*
 * Drives the running game's menus by selecting items and tapping pad buttons, and checks what each
 * menu does: My Stats, saving options, resetting stats and highscores, the credits, the
 * marketplace unlock and exiting. My Stats is checked by reading pixels back from the back buffer,
 * since its values are only drawn. Each test saves the game state it changes and puts it back in
 * finally. TableCount adds up the entries of every ScoreType in the global highscore component.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Highscores;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Puzzwords.Tests
{
    public class MenuTests
    {
        [Fact]
        public void MyStatsShowsEachOfTheStats()
        {
            TestGame.ToMainMenu();
            GamerServicesStub.SetTrialMode(false);
            PlayerStats before = Game1.PlayerStats;
            try
            {
                TestGame.ToMainMenu();
                Game1.PlayerStats = new PlayerStats();
                TestGame.Select("M y   S t a t s");
                // WaitForInput gives the top menu once it takes input.
                Assert.IsType<MyStatsMenu>(TestGame.WaitForInput());

                // The value column, one band for each row: arcade, timed, marathon, total words.
                int[] rows = { 360, 395, 430, 470, 505 };
                Func<myHighScore>[] stats =
                {
                    () => Game1.PlayerStats.AllTime.arcade,
                    () => Game1.PlayerStats.AllTime.timed,
                    () => Game1.PlayerStats.AllTime.marathon,
                    () => Game1.PlayerStats.AllTime.totalWords,
                };
                // The baseline, drawn with every stat at 0 from the fresh PlayerStats.
                Color[][] zero = Bands(rows);
                for (int i = 0; i < stats.Length; i++)
                {
                    // Only one stat is set to 98765 at a time, and it goes back to 0 before the
                    // next stat is tried.
                    stats[i]().score = 98765;
                    Color[][] shown = Bands(rows);
                    stats[i]().score = 0;
                    for (int j = 0; j < stats.Length; j++)
                    {
                        // Row j must differ from its zero baseline exactly when j is the stat that
                        // was changed. With i = 2, the marathon band differs, while the arcade,
                        // timed and total-words bands match.
                        Assert.True((i == j) != shown[j].SequenceEqual(zero[j]), "stat " + i + (i == j ? " did not change its row" : " changed row " + j));
                    }
                }
            }
            finally
            {
                Game1.PlayerStats = before;
                GamerServicesStub.SetTrialMode(true);
            }
        }

        [Fact]
        public void AChangedOptionIsSavedOnLeavingAndLoadedOnTheNextStart()
        {
            TestGame.ToMainMenu();
            OptionSettings before = Game1.Settings;
            string file = TestGame.SavedFile("settings.xml");
            // null marks that no settings file existed, so finally deletes the one the test
            // creates.
            string content = File.Exists(file) ? File.ReadAllText(file) : null;
            try
            {
                TestGame.Select("O p t i o n s");
                TestGame.MoveTo("B i g   L e t t e r s");
                TestGame.Tap(Pad.A, () => Game1.bigLetters != before.bigLetters, "Big Letters to change");
                TestGame.Tap(Pad.B, () => TestGame.TopMenu is MainMenu, "the main menu");
                // Leaving the options with B writes settings.xml, which is read back here with the
                // same XmlSerializer type.
                using (FileStream stream = File.OpenRead(file))
                {
                    OptionSettings saved = (OptionSettings)new XmlSerializer(typeof(OptionSettings)).Deserialize(stream);
                    Assert.Equal(!before.bigLetters, saved.bigLetters);
                }

                // A new start of the game begins with the settings it had before the change.
                Game1.Settings = before;
                Play.NextStart();
                Assert.Equal(!before.bigLetters, Game1.bigLetters);
            }
            finally
            {
                Game1.Settings = before;
                if (content == null)
                {
                    File.Delete(file);
                }
                else
                {
                    File.WriteAllText(file, content);
                }
            }
        }

        [Fact]
        public void ResetStatsAndResetHighscoresClearThemOnYesOnlyAndReturnToTheirItems()
        {
            TestGame.ToMainMenu();
            PlayerStats before = Game1.PlayerStats;
            string table = HighscoreTests.ReadTable("Puzzwords");
            try
            {
                Game1.PlayerStats = new PlayerStats();
                Game1.PlayerStats.AllTime.arcade = new myHighScore(4321, DateTime.Now);
                // The stats are saved and the table is loaded again, which merges the player's
                // arcade entry into it so the table is not empty.
                Puzzle.SavePlayerStatsCallback(null);
                HighscoreComponent.Global.userWantsToLoad_ = true;
                TestGame.Frames(2);
                Assert.NotEqual(0, TableCount());

                TestGame.Select("O p t i o n s");
                TestGame.Select("R e s e t   S t a t s");
                Assert.IsType<ConfirmResetMenu>(TestGame.TopMenu);
                TestGame.Select("No");
                // No leaves the stats as they were and returns with Reset Stats still selected.
                Assert.Contains("R e s e t   S t a t s", TestGame.WaitForInput().SelectedItem.text);
                Assert.Equal(4321, Game1.PlayerStats.AllTime.arcade.score);
                TestGame.Select("R e s e t   S t a t s");
                TestGame.Select("Yes");
                Assert.Contains("R e s e t   S t a t s", TestGame.WaitForInput().SelectedItem.text);
                Assert.Equal(0, Game1.PlayerStats.AllTime.arcade.score);
                // Yes clears the saved stats as well as those in memory.
                Assert.Equal(0, Play.SavedStats().AllTime.arcade.score);

                TestGame.Select("R e s e t   H i g h s c o r e s");
                TestGame.Select("No");
                Assert.Contains("R e s e t   H i g h s c o r e s", TestGame.WaitForInput().SelectedItem.text);
                Assert.NotEqual(0, TableCount());
                TestGame.Select("R e s e t   H i g h s c o r e s");
                TestGame.Select("Yes");
                Assert.Contains("R e s e t   H i g h s c o r e s", TestGame.WaitForInput().SelectedItem.text);
                Assert.Equal(0, TableCount());
                // The table file still exists after the reset, but it is empty.
                Assert.Equal("", HighscoreTests.ReadTable("Puzzwords"));
            }
            finally
            {
                Game1.PlayerStats = before;
                // The restored stats are saved again, so the file matches them.
                Puzzle.SavePlayerStatsCallback(null);
                HighscoreTests.RestoreTable(table);
            }
        }

        [Fact]
        public void TheCreditsShowAndReturnToViewCredits()
        {
            TestGame.ToMainMenu();
            TestGame.Select("O p t i o n s");
            TestGame.Select("V i e w   C r e d i t s");
            Assert.IsType<CreditsMenu>(TestGame.TopMenu);
            TestGame.Tap(Pad.B, () => TestGame.TopMenu is OptionsMenu, "the options menu");
            Menu options = TestGame.WaitForInput();
            Assert.IsType<OptionsMenu>(options);
            Assert.Contains("V i e w   C r e d i t s", options.SelectedItem.text);
        }

        [Fact]
        public void UnlockFullVersionOpensTheMarketplaceAndTheGameStaysATrial()
        {
            TestGame.ToMainMenu();
            TestGame.Select("U n l o c k   F u l l   V e r s i o n");
            Menu unlock = TestGame.WaitForInput();
            Assert.IsType<UnlockGameMenu>(unlock);
            Assert.Contains("U n l o c k   F u l l   V e r s i o n", unlock.SelectedItem.text);
            // The player stays in the marketplace a while: the Guide's calls are finished by
            // GamerServicesComponent, which waits meanwhile.
            GameComponent guide = TestGame.Game.Components.OfType<GamerServicesComponent>().Single();
            // While GamerServicesComponent is disabled, the Guide's calls are not finished, so the
            // marketplace stays open.
            guide.Enabled = false;
            try
            {
                TestGame.Tap(Pad.A, () => unlock.selectionMade, "the choice of Unlock Full Version");
                TestGame.Until(() => Guide.IsVisible, 40, "the marketplace");
                TestGame.Frames(10);
            }
            finally
            {
                guide.Enabled = true;
            }
            // Once the component is enabled again, the Guide closes within 10 updates.
            TestGame.Until(() => !Guide.IsVisible, 10, "the marketplace to close");
            TestGame.Frames(5);
            Assert.True(Guide.IsTrialMode);
            Assert.Same(unlock, TestGame.TopMenu);
            // The menu's selectionMade flag is cleared again when the marketplace closes.
            Assert.False(unlock.selectionMade, "the unlock menu takes no more input after the marketplace");
        }

        [Fact]
        public void ExitGameEndsTheGame()
        {
            TestGame.ToMainMenu();
            int exits = 0;
            EventHandler<ExitingEventArgs> exiting = (sender, args) =>
            {
                exits++;
                // Cancelling keeps the game and the test process running, and finally sets
                // GameState back to Begin.
                args.Cancel = true;
            };
            TestGame.Game.Exiting += exiting;
            try
            {
                TestGame.Select("E x i t   G a m e");
                Assert.True(exits > 0, "Exiting was not raised");
            }
            finally
            {
                TestGame.Game.GameState = GameState.Begin;
                TestGame.Game.Exiting -= exiting;
            }
        }

        static int TableCount()
        {
            Highscore[] none = new Highscore[0];
            // A zero-length page has nothing copied into it, but GetHighscores still returns each
            // type's count, and these are summed over every ScoreType.
            return Enum.GetValues(typeof(ScoreType)).Cast<ScoreType>().Sum(type => HighscoreComponent.Global.GetHighscores(none, type, 0));
        }

        /// <summary>
        /// Draws a frame and reads the screen's value column, a band of pixels for each row
        /// between the given tops.
        /// </summary>
        static Color[][] Bands(int[] tops)
        {
            TestGame.Frames(2);
            GraphicsDevice device = TestGame.Game.GraphicsDevice;
            Color[][] bands = new Color[tops.Length - 1][];
            for (int i = 0; i < bands.Length; i++)
            {
                // The band covers x 680 to 880, from one row top to the next. For example, tops
                // 360 and 395 give a band 35 pixels high.
                Rectangle band = new Rectangle(680, tops[i], 200, tops[i + 1] - tops[i]);
                bands[i] = new Color[band.Width * band.Height];
                // The pixels come from the frame just drawn by the two frames run first.
                device.GetBackBufferData(band, bands[i], 0, bands[i].Length);
            }
            return bands;
        }
    }
}
