/*
 * Drives the highscore table through the running game: a finished marathon game must show in the
 * Xbox LIVE highscore screen, GetHighscores must page one score type best first, and extra
 * HighscoreComponent machines must trade tables over a HighscoreTrading session. Tables are files
 * of encoded Highscore lines in a container folder under TestGame.SaveFolder. Setting
 * userWantsToLoad_ and running frames makes the global component load its file again. Each test
 * saves what it changes (the game's table file, PlayerStats, Enabled, trial mode, a second
 * signed-in gamer) and puts it back in finally, because the tests share the one TestGame game.
 * Machine and Unplug bracket each extra component added to the game's Components.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Highscores;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace Puzzwords.Tests
{
    public class HighscoreTests
    {
        [Fact]
        public void TheTableShowsThePlayersScoreAfterAGameAndATradeFillsInAnotherPlayers()
        {
            TestGame.ToMainMenu();
            GamerServicesStub.SetTrialMode(false);
            // The file's text is kept so RestoreTable can write it back, or delete the file when
            // there was none (null).
            string table = ReadTable("Puzzwords");
            HighscoreComponent other = null;
            try
            {
                TestGame.ToMainMenu();
                Puzzle puzzle = Play.StartMarathon();
                // A score above the player's best, so that this game's score is the one the table
                // must show.
                puzzle.Score = Game1.PlayerStats.AllTime.marathon.score + 5000;
                Play.ToGameOver(puzzle);
                Play.QuitToMainMenu(puzzle);

                // Menu items are matched by the spaced-out text the menus show.
                TestGame.Select("X B O X   L I V E");
                TestGame.Select("H i g h   S c o r e s");
                TestGame.Select("M a r a t h o n");
                HighscoreScreen screen = Assert.IsType<HighscoreScreen>(TestGame.TopMenu);
                // Screen lines read gamer:score:"message", so this prefix finds the player's entry
                // whatever its message. For example, gamertag Player with score 12345 gives
                // "Player:12345:".
                string mine = Gamer.SignedInGamers[PlayerIndex.One].Gamertag + ":" + puzzle.Score + ":";
                // Waits up to 30 updates for the player's entry to reach the screen.
                TestGame.Until(() => Lines(screen).Any(line => line.StartsWith(mine)), 30, "the player's score in the table");

                // The other player's machine, with that player's score in its own table.
                GamerServicesStub.SignIn(PlayerIndex.Two, "Other Player");
                // The file is written before Machine creates the component, so that component
                // finds the entry in its own container when it loads.
                WriteTable("OtherMachine", Entry("Other Player", ScoreType.Marathon_AT, 777, "QUIZ"));
                other = Machine("OtherMachine");
                // Up to one whole trading turn (20 seconds at 30 updates a second): when both
                // machines host, they trade only once one of them ends its turn and joins the other.
                TestGame.Until(() => Lines(screen).Contains("Other Player:777:\"QUIZ\""), 600, "the other player's score in the table");
                // The player's own entry must still be there after the traded table is merged in.
                Assert.Contains(Lines(screen), line => line.StartsWith(mine));
            }
            finally
            {
                // Unplug accepts null, for when the test fails before the other machine is made.
                Unplug(other);
                GamerServicesStub.SignOut(PlayerIndex.Two);
                RestoreTable(table);
                GamerServicesStub.SetTrialMode(true);
            }
        }

        [Fact]
        public void GetHighscoresGivesOneTypeBestFirstAPageAtATimeAndCountsTheEntriesFromTheStart()
        {
            TestGame.ToMainMenu();
            PlayerStats stats = Game1.PlayerStats;
            string table = ReadTable("Puzzwords");
            try
            {
                // The player's own entries, merged in on loading, then score 0 and come last.
                Game1.PlayerStats = new PlayerStats();
                // Rank r scores 3000 - 100 r, except that ranks 4 and 5 tie, rank 4 being the later.
                List<string> expected = new List<string>();
                // The 23 ranked entries plus the player's own entry with score 0 make 24 Timed_AT
                // entries, so pages of 10 hold 10, 10 and 4.
                Highscore[] ranked = new Highscore[23];
                for (int r = 0; r < ranked.Length; r++)
                {
                    // When goes back one day per rank. Rank 4 scores 3000 - 400 = 2600, the same
                    // as rank 5, and the expected order puts the later-dated rank 4 first.
                    ranked[r] = new Highscore { Gamer = "Rank " + r, Score = r == 5 ? 2600 : 3000 - 100 * r, GameType = ScoreType.Timed_AT, Message = "", When = new DateTime(2026, 3, 1).AddDays(-r) };
                    expected.Add(ranked[r].Gamer);
                }
                expected.Add(Gamer.SignedInGamers[PlayerIndex.One].Gamertag);
                // Written out of order, with an entry of another type that must stay out.
                List<string> lines = Enumerable.Range(0, ranked.Length).Select(i => ranked[i * 7 % ranked.Length].Encode()).ToList();
                // With 9999 this entry would head the page if the type filter let it through.
                lines.Insert(3, Entry("Arcade Player", ScoreType.Arcade_AT, 9999, ""));
                WriteTable("Puzzwords", lines.ToArray());
                // The flag makes the global component load the table file again, and two frames
                // give it time to do so.
                HighscoreComponent.Global.userWantsToLoad_ = true;
                TestGame.Frames(2);

                HighscoreComponent highscores = HighscoreComponent.Global;
                Highscore[] page = new Highscore[10];
                // The return value counts the entries of the type from the start index on, not
                // just those copied into the page.
                Assert.Equal(24, highscores.GetHighscores(page, ScoreType.Timed_AT, 0));
                Assert.Equal(expected.Take(10), page.Select(h => h.Gamer));
                // From start 10 there are 24 - 10 = 14 entries left, more than the page holds, yet
                // only 10 slots are filled.
                Assert.Equal(14, highscores.GetHighscores(page, ScoreType.Timed_AT, 10));
                Assert.Equal(expected.Skip(10).Take(10), page.Select(h => h.Gamer));
                Assert.Equal(4, highscores.GetHighscores(page, ScoreType.Timed_AT, 20));
                Assert.Equal(expected.Skip(20), page.Take(4).Select(h => h.Gamer));
                // Slots past the last entry are set to null, not left holding the previous page.
                Assert.All(page.Skip(4), Assert.Null);
                // A start past the end returns 0 and clears the whole page.
                Assert.Equal(0, highscores.GetHighscores(page, ScoreType.Timed_AT, 30));
                Assert.All(page, Assert.Null);
            }
            finally
            {
                Game1.PlayerStats = stats;
                RestoreTable(table);
            }
        }

        [Fact]
        public void ATradeBetweenTwoMachinesLeavesBothTablesHoldingBothPlayersScores()
        {
            TestGame.ToMainMenu();
            bool enabled = HighscoreComponent.Global.Enabled;
            HighscoreComponent first = null, second = null;
            try
            {
                // The game's own table stays out of this trade.
                HighscoreComponent.Global.Enabled = false;
                GamerServicesStub.SignIn(PlayerIndex.Two, "Second Player");
                WriteTable("FirstMachine", Entry("Alice", ScoreType.Arcade_AT, 300, "ALPHA"));
                // Bob's Timed_TW entry shows that the trade carries every score type, not only the
                // arcade one.
                WriteTable("SecondMachine", Entry("Bob", ScoreType.Arcade_AT, 200, "BRAVO"), Entry("Bob", ScoreType.Timed_TW, 150, ""));
                first = Machine("FirstMachine");
                second = Machine("SecondMachine");
                // Waits up to 60 updates for each machine to hold the other's arcade entry. The
                // asserts after it check that the other type came across too and that neither
                // machine lost its own entry.
                TestGame.Until(() => Holds(first, "Bob", ScoreType.Arcade_AT, 200) && Holds(second, "Alice", ScoreType.Arcade_AT, 300), 60, "the trade");
                Assert.True(Holds(first, "Bob", ScoreType.Timed_TW, 150));
                Assert.True(Holds(first, "Alice", ScoreType.Arcade_AT, 300));
                Assert.True(Holds(second, "Bob", ScoreType.Arcade_AT, 200));
            }
            finally
            {
                Unplug(first);
                Unplug(second);
                GamerServicesStub.SignOut(PlayerIndex.Two);
                HighscoreComponent.Global.Enabled = enabled;
            }
        }

        /// <summary>
        /// The lines the highscore screen shows ("gamer:score:\"message\"").
        /// </summary>
        static string[] Lines(HighscoreScreen screen)
        {
            // TestGame.Get reads the screen's field data_ by name. It is null until the screen has
            // filled it, and null slots are skipped.
            Text[] data = TestGame.Get<Text[]>(screen, "data_");
            return data == null ? new string[0] : data.Where(t => t != null).Select(t => t.Data).ToArray();
        }

        static bool Holds(HighscoreComponent machine, string gamer, ScoreType type, int score)
        {
            // 50 slots is more than any table in these tests holds, so one call from start 0 sees
            // every entry of the type.
            Highscore[] all = new Highscore[50];
            machine.GetHighscores(all, type, 0);
            return all.Any(h => h != null && h.Gamer == gamer && h.Score == score);
        }

        static string Entry(string gamer, ScoreType type, int score, string message)
        {
            // Encode gives the same line format that the table files hold.
            return new Highscore { When = DateTime.Now, Gamer = gamer, Score = score, GameType = type, Message = message }.Encode();
        }

        /// <summary>
        /// Another machine's highscore component, made as Game1 makes its own and run by the
        /// game's frames; it keeps its table in its own storage container.
        /// </summary>
        static HighscoreComponent Machine(string container)
        {
            // Global is saved and set back after the constructor, so the game's own component
            // stays the global one.
            HighscoreComponent global = HighscoreComponent.Global;
            NetworkSessionProperties gameProps = new NetworkSessionProperties();
            gameProps[0] = (int)SessionType.HighscoreTrading;
            NetworkSessionProperties filterProps = new NetworkSessionProperties();
            filterProps[1] = (int)SessionType.HighscoreTrading;
            HighscoreComponent machine = new HighscoreComponent(TestGame.Game, gameProps, filterProps, container);
            HighscoreComponent.Global = global;
            TestGame.Game.Components.Add(machine);
            return machine;
        }

        static void Unplug(HighscoreComponent machine)
        {
            if (machine == null)
                return;
            // The component is disabled as well as removed, so it does no more Update work.
            machine.Enabled = false;
            TestGame.Game.Components.Remove(machine);
        }

        static string TablePath(string container)
        {
            return Path.Combine(TestGame.SaveFolder, container, "highscores.txt");
        }

        internal static string ReadTable(string container)
        {
            string path = TablePath(container);
            // A missing file gives null, which is kept apart from "", an empty table.
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        static void WriteTable(string container, params string[] lines)
        {
            // The container folder may not exist yet for a machine that has never been opened.
            Directory.CreateDirectory(Path.GetDirectoryName(TablePath(container)));
            File.WriteAllLines(TablePath(container), lines);
        }

        /// <summary>
        /// Puts the game's table file back as it was, and has the game load it again.
        /// </summary>
        internal static void RestoreTable(string content)
        {
            if (content == null)
                File.Delete(TablePath("Puzzwords"));
            else
                File.WriteAllText(TablePath("Puzzwords"), content);
            HighscoreComponent.Global.userWantsToLoad_ = true;
        }
    }
}
