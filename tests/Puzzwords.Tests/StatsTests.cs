/*
 * Checks that player stats are written to stats.xml at game over and read again at the next start.
 * It also checks that weekly and monthly scores clear by date, and that stats are saved after the
 * sign-in prompt and after Reset Stats. Play chains the steps: Marathon from the main menu, Down
 * held until GameOver, Quit, then back through the title screen. SavedStats deserializes the file
 * with XmlSerializer for comparison with Game1.PlayerStats. Tests that replace Game1.PlayerStats
 * or the trial mode restore them in finally and write the restored stats with
 * SavePlayerStatsCallback.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace Puzzwords.Tests
{
    public class StatsTests
    {
        [Fact]
        public void StatsAreSavedAtGameOverAndLoadedOnTheNextStart()
        {
            TestGame.ToMainMenu();
            GamerServicesStub.SetTrialMode(false);
            try
            {
                int wordsBefore = Game1.PlayerStats.AllTime.totalWords.score;
                int bestBefore = Game1.PlayerStats.AllTime.marathon.score;
                // Taken before the game, so the saved date can be checked against it.
                DateTime started = DateTime.Now;
                Puzzle puzzle = Play.MarathonToGameOver();

                PlayerStats saved = Play.SavedStats();
                Assert.Equal(wordsBefore + puzzle.wordCount, saved.AllTime.totalWords.score);
                // The saved Marathon best is the higher of the old best and this game's score.
                Assert.Equal(Math.Max(bestBefore, puzzle.Score), saved.AllTime.marathon.score);
                Assert.True(saved.AllTime.totalWords.date >= started, "the words total was not dated at game over");

                Play.QuitToMainMenu(puzzle);
                // The next start reads the file again, so the in-memory stats must equal what was
                // saved.
                Play.NextStart();
                Assert.Equal(saved.AllTime.totalWords.score, Game1.PlayerStats.AllTime.totalWords.score);
                Assert.Equal(saved.AllTime.totalWords.date, Game1.PlayerStats.AllTime.totalWords.date);
                Assert.Equal(saved.AllTime.marathon.score, Game1.PlayerStats.AllTime.marathon.score);
            }
            finally
            {
                GamerServicesStub.SetTrialMode(true);
            }
        }

        [Fact]
        public void AtGameOverThisWeekIsClearedInANewWeekAndThisMonthOnlyInANewMonth()
        {
            TestGame.ToMainMenu();
            GamerServicesStub.SetTrialMode(false);
            PlayerStats before = Game1.PlayerStats;
            try
            {
                DateTime now = DateTime.Now;
                // A day of this month that lies in another week (the game's weeks are DayOfYear / 7).
                DateTime otherWeek = Enumerable.Range(1, DateTime.DaysInMonth(now.Year, now.Month))
                    .Select(d => new DateTime(now.Year, now.Month, d, 12, 0, 0))
                    .First(d => d.DayOfYear / 7 != now.DayOfYear / 7);
                // One month back, so the ThisMonth entry with this date must clear.
                DateTime otherMonth = now.AddMonths(-1);
                // Fresh stats with four dated entries. ThisWeek arcade is from another week and
                // clears, ThisWeek timed is dated now and stays, ThisMonth arcade is another week
                // of this month and stays, and ThisMonth timed is last month and clears.
                Game1.PlayerStats = new PlayerStats();
                Game1.PlayerStats.ThisWeek.arcade = new myHighScore(500, otherWeek);
                Game1.PlayerStats.ThisWeek.timed = new myHighScore(400, now);
                Game1.PlayerStats.ThisMonth.arcade = new myHighScore(300, otherWeek);
                Game1.PlayerStats.ThisMonth.timed = new myHighScore(200, otherMonth);

                Puzzle puzzle = Play.MarathonToGameOver();

                Assert.Equal(0, Game1.PlayerStats.ThisWeek.arcade.score);
                Assert.Equal(400, Game1.PlayerStats.ThisWeek.timed.score);
                Assert.Equal(300, Game1.PlayerStats.ThisMonth.arcade.score);
                Assert.Equal(0, Game1.PlayerStats.ThisMonth.timed.score);
                Play.QuitToMainMenu(puzzle);
            }
            finally
            {
                Game1.PlayerStats = before;
                // The restored stats are written to the file too, so later tests read what they
                // had before this one.
                Puzzle.SavePlayerStatsCallback(null);
                GamerServicesStub.SetTrialMode(true);
            }
        }

        [Fact]
        public void AfterSigningInAtThePromptStatsAreSaved()
        {
            TestGame.ToMainMenu();
            PlayerStats before = Game1.PlayerStats;
            try
            {
                Game1.PlayerStats = new PlayerStats();
                Game1.PlayerStats.AllTime.arcade = new myHighScore(4321, DateTime.Now);
                Puzzle.SavePlayerStatsCallback(null);

                // Signed out, the game goes back to its intro and title screen; Press START then
                // opens the sign-in prompt, which signs the profile back in.
                GamerServicesStub.SignOut(PlayerIndex.One);
                TestGame.Until(() => TestGame.TopMenu is StartMenu, 400, "the title screen after signing out");
                Play.PressStart();
                Assert.NotNull(Gamer.SignedInGamers[PlayerIndex.One]);
                // The score set before signing out is in the file after signing back in.
                Assert.Equal(4321, Play.SavedStats().AllTime.arcade.score);

                TestGame.Select("O p t i o n s");
                TestGame.Select("R e s e t   S t a t s");
                TestGame.Select("Yes");
                TestGame.Until(() => TestGame.TopMenu is OptionsMenu, 60, "the options menu");
                // Reset Stats, confirmed with Yes, zeroes the saved score.
                Assert.Equal(0, Play.SavedStats().AllTime.arcade.score);
            }
            finally
            {
                // If the prompt left player one signed out, the stub signs the user in so later
                // tests have a player.
                if (Gamer.SignedInGamers[PlayerIndex.One] == null)
                {
                    Players.Instance[0].gamer = GamerServicesStub.SignIn(PlayerIndex.One, Environment.UserName);
                }
                Game1.PlayerStats = before;
                Puzzle.SavePlayerStatsCallback(null);
            }
        }
    }

    /// <summary>
    /// Steps the tests of stats, menus and highscores share.
    /// </summary>
    static class Play
    {
        /// <summary>
        /// From the main menu, starts Marathon (the full version's) and holds Down until the board
        /// fills, then lets the game record the game over.
        /// </summary>
        public static Puzzle MarathonToGameOver()
        {
            Puzzle puzzle = StartMarathon();
            ToGameOver(puzzle);
            return puzzle;
        }

        public static Puzzle StartMarathon()
        {
            // Items match by containment, so "S i n g l e" picks the single-player item.
            TestGame.Select("S i n g l e");
            TestGame.Select("M a r a t h o n");
            TestGame.Until(() => TestGame.Game.scene.OfType<Puzzle>().Any(), 100, "the marathon board");
            Puzzle puzzle = TestGame.Game.scene.OfType<Puzzle>().First();
            // B is held until the tutorial unpauses the game.
            TestGame.Tap(Pad.B, () => !puzzle.gamePaused, "the tutorial to close");
            return puzzle;
        }

        public static void ToGameOver(Puzzle puzzle)
        {
            TestGame.Pad1.Hold(Pad.Down, true);
            // With Down held, pieces land as fast as the game allows; the board fills within 1500
            // frames.
            TestGame.Until(() => puzzle.GameState == Puzzle.GameStates.GameOver, 1500, "game over");
            TestGame.Pad1.Hold(Pad.Down, false);
            // Ten more frames let the game record the game over.
            TestGame.Frames(10);
        }

        /// <summary>
        /// Picks Quit on the game-over menu (the board's own menu, not one of Game1.menus).
        /// </summary>
        public static void QuitToMainMenu(Puzzle puzzle)
        {
            // The game-over menu belongs to the board, so TopMenu would not find it.
            TestGame.Choose(TestGame.BoardMenus(puzzle).OfType<GameOverMenu>().Single(), "Q u i t");
            TestGame.Until(() => TestGame.TopMenu is MainMenu, 100, "the main menu after quitting");
            TestGame.WaitForInput();
        }

        /// <summary>
        /// Back from the main menu to the title screen and Press START again, which loads the
        /// stats and settings.
        /// </summary>
        public static void NextStart()
        {
            TestGame.WaitForInput();
            // B from the main menu goes back to the title screen.
            TestGame.Tap(Pad.B, () => TestGame.TopMenu is StartMenu, "the title screen");
            PressStart();
        }

        /// <summary>
        /// Press START on the title screen, and on to the main menu.
        /// </summary>
        public static void PressStart()
        {
            Menu title = TestGame.WaitForInput();
            // Start is held until the title screen marks its selection made.
            TestGame.Tap(Pad.Start, () => title.selectionMade, "Press START");
            TestGame.Until(() => TestGame.TopMenu is MainMenu, 200, "the main menu");
            TestGame.WaitForInput();
        }

        public static PlayerStats SavedStats()
        {
            // The stream is closed before returning, and SavedFile builds the path under the test
            // save folder.
            using (FileStream stream = File.OpenRead(TestGame.SavedFile("stats.xml")))
            {
                return (PlayerStats)new XmlSerializer(typeof(PlayerStats)).Deserialize(stream);
            }
        }
    }
}
