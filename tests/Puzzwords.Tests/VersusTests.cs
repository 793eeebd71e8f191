using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace Puzzwords.Tests
{
    /// <summary>
    /// Races: against the CPU from the single-player menu, and two local players from the main
    /// menu, with the rules they rest on (time over, bomb attacks).
    /// </summary>
    public class VersusTests
    {
        [Fact]
        public void CpuRaceTheCpuSteersAndDropsItsPiecesAndWinsWhenThePlayerTopsOut()
        {
            VersusRace.RaceRules saved = StartRules();
            try
            {
                VersusRaceManager manager = StartCpuRace();
                VersusRace player = Board(manager, "p1_puzzle");
                VersusRace cpu = Board(manager, "p2_puzzle");
                Assert.IsType<VersusRaceAI>(cpu);

                // An untouched board only stacks its pieces in the middle column; the CPU aims
                // its first piece at column 0.
                TestGame.Until(() => Blocks(cpu).Any(b => b.px != 4), 900, "the CPU to lay a piece away from the middle");

                TestGame.Pad1.Hold(Pad.Down, true);
                TestGame.Until(() => manager.gameState == VersusRaceManager.GameStates.GameOver, 1500, "the player's board to top out");
                TestGame.Pad1.Hold(Pad.Down, false);

                Assert.Equal(VersusRace.RaceState.Win, cpu.raceState);
                Assert.Equal("LOSE", ResultMenu(player).text2);
                Assert.Equal("WIN!", ResultMenu(cpu).text2);

                TestGame.Frames(10);
                TestGame.Choose(ResultMenu(player), "Q u i t");
                TestGame.Until(() => TestGame.TopMenu is MainMenu, 100, "Quit to lead back to the main menu");
            }
            finally
            {
                TestGame.Pad1.Hold(Pad.Down, false);
                VersusRace.matchRules = saved;
            }
        }

        [Fact]
        public void LocalRaceSecondPadJoinsTheRulesMenuSetsASpecialWordAndTheRaceEndsWithAWinner()
        {
            VersusRace.RaceRules saved = StartRules();
            int[] savedDefaults = (int[])Defaults.Clone();
            GamerServicesStub.SetTrialMode(false);
            Pad pad2 = null;
            try
            {
                TestGame.ToMainMenu();
                TestGame.Select("M u l t i p l a y e r");
                TestGame.Until(() => TestGame.TopMenu is AddPlayerMenu, 60, "the add player menu");
                TestGame.WaitForInput();

                pad2 = new Pad();
                pad2.Press(Pad.Start);
                TestGame.Until(() => TestGame.TopMenu is RaceOptionsMenu, 60, "the race rules menu");
                Assert.Equal(2, Players.Instance.Count);
                Assert.NotEqual(PlayerIndex.One, Players.Instance[1].input.playerIndex);

                // The Guide's keyboard offers the current special word as its default text, and
                // this stand-in hands that text back as if typed; a word typed in lower case, not
                // in the dictionary, is what reaches it here.
                VersusRace.matchRules.specialWord = "zorp";
                TestGame.MoveTo("Objective");
                for (int i = 0; VersusRace.matchRules.WinCondition != VersusRace.WinCondition.SpecialWord; i++)
                {
                    Assert.True(i < 10, "Objective never reaches the special word");
                    TestGame.Pad1.Press(Pad.Right);
                }
                TestGame.Until(() => !Guide.IsVisible, 10, "the keyboard to close");
                Assert.Equal("ZORP", VersusRace.matchRules.specialWord);

                // The smallest target: stepping down from 5 reaches 1 before it wraps to 20.
                TestGame.MoveTo(TestGame.TopMenu, "Needed To Win");
                for (int i = 0; VersusRace.matchRules.winTarget != 1; i++)
                {
                    Assert.True(i < 45, "Needed To Win never reaches 1");
                    TestGame.Pad1.Press(Pad.Left);
                }

                TestGame.Select("Start Game");
                VersusRaceManager manager = WaitForRace("the race");
                VersusRace left = Board(manager, "p1_puzzle");
                VersusRace right = Board(manager, "p2_puzzle");
                Assert.Equal(Players.Instance[1].input.playerIndex, right.player);

                // The special word waits on the bottom row of player two's board; player two's
                // first piece, dropped next to it, sets off the word check.
                Assert.False(WordList.WordExist("ZORP", true));
                TestGame.Place(right, 0, 13, "ZORP");
                pad2.Hold(Pad.Down, true);
                TestGame.Until(() => manager.gameState == VersusRaceManager.GameStates.GameOver, 600, "the race to end");

                Assert.Equal(VersusRace.RaceState.Win, right.raceState);
                Assert.Equal(VersusRace.RaceState.Lose, left.raceState);
                Assert.Equal("WIN!", ResultMenu(right).text2);
                Assert.Equal("LOSE", ResultMenu(left).text2);
            }
            finally
            {
                if (pad2 != null)
                    pad2.Hold(Pad.Down, false);
                GamerServicesStub.SetTrialMode(true);
                VersusRace.matchRules = saved;
                savedDefaults.CopyTo(Defaults, 0);
                if (Players.Instance.Count > 1)
                    Players.Instance.RemoveRange(1, Players.Instance.Count - 1);
            }
        }

        [Fact]
        public void TimeOverGoesToTheHigherScoreForTheObjectiveThenToTheBetterBestWord()
        {
            VersusRace.RaceRules saved = StartRules();
            try
            {
                VersusRaceManager manager = StartCpuRace();
                VersusRace player = Board(manager, "p1_puzzle");
                VersusRace cpu = Board(manager, "p2_puzzle");

                // The objective is 4+ letter words: the player's three 3-letter words count
                // for nothing against the CPU's one 5-letter word.
                player.wordsMade[0] = 3;
                cpu.wordsMade[2] = 1;
                player.Seconds = TimeSpan.FromSeconds(0.2);
                TestGame.Until(() => manager.gameState == VersusRaceManager.GameStates.GameOver, 200, "time over");
                Assert.Equal(VersusRace.RaceState.Lose, player.raceState);
                Assert.Equal(VersusRace.RaceState.Win, cpu.raceState);

                // Against the CPU, the player's Rematch alone starts the next race.
                TestGame.Frames(10);
                TestGame.Pad1.Press(Pad.A);
                TestGame.Until(() => manager.gameState == VersusRaceManager.GameStates.Normal && player.GameState == Puzzle.GameStates.GetReady, 60, "the rematch");
                Assert.Equal(VersusRace.RaceState.Normal, cpu.raceState);

                player.wordsMade[1] = 1;
                cpu.wordsMade[1] = 1;
                player.bestWord = "QUIZ";
                cpu.bestWord = "CAT";
                player.Seconds = TimeSpan.FromSeconds(0.2);
                TestGame.Until(() => manager.gameState == VersusRaceManager.GameStates.GameOver, 200, "time over in the rematch");
                Assert.Equal(VersusRace.RaceState.Win, player.raceState);
                Assert.Equal(VersusRace.RaceState.Lose, cpu.raceState);
            }
            finally
            {
                VersusRace.matchRules = saved;
            }
        }

        [Fact]
        public void BombAttackSendsTheLettersABombBlewUpToTheRivalsBoard()
        {
            VersusRace.RaceRules saved = StartRules();
            try
            {
                VersusRaceManager manager = StartCpuRace();
                VersusRace player = Board(manager, "p1_puzzle");
                VersusRace cpu = Board(manager, "p2_puzzle");

                // A 4-letter word on the bottom row earns a bomb; it falls into the middle
                // column, next to a column of Q and Z, letters the race's letter set never deals.
                TestGame.Place(player, 0, 13, "WORD");
                TestGame.Place(player, 5, 11, "Z");
                TestGame.Place(player, 5, 12, "Q");
                TestGame.Place(player, 5, 13, "Z");
                TestGame.Pad1.Hold(Pad.Down, true);
                TestGame.Until(() => player.lettersToSend.Count > 0, 600, "a bomb to blow up letters");
                TestGame.Pad1.Hold(Pad.Down, false);
                List<char> sent = player.lettersToSend.ToList();
                Assert.Contains(sent, c => c == 'Q' || c == 'Z');
                Assert.DoesNotContain(sent, c => c == '1' || c == '2');

                TestGame.Until(() => Blocks(cpu).Any(b => b.Letter == 'Q' || b.Letter == 'Z'), 900, "the letters to drop onto the CPU's board");

                // Letters drop only where a column has room above its blocks: the one free top
                // cell takes one letter and the block under it stays; with none free, none drop.
                MethodInfo dropLetters = typeof(VersusRace).GetMethod("DoDropLetters", BindingFlags.Instance | BindingFlags.NonPublic);
                Array.Clear(cpu.blocks);
                TestGame.Place(cpu, 1, 0, "QQQQQQQQ");
                TestGame.Place(cpu, 0, 1, "Z");
                cpu.DropLetters.AddRange("AB");
                dropLetters.Invoke(cpu, null);
                Assert.Equal('A', cpu.GetBlock(0, 0).Letter);
                Assert.Equal('Z', cpu.GetBlock(0, 1).Letter);
                cpu.DropLetters.Clear();
                cpu.DropLetters.Add('C');
                dropLetters.Invoke(cpu, null);
                Assert.Equal(10, Blocks(cpu).Count());
            }
            finally
            {
                TestGame.Pad1.Hold(Pad.Down, false);
                VersusRace.matchRules = saved;
            }
        }

        /// <summary>
        /// Sets the race rules the game starts with, and returns the ones in force.
        /// </summary>
        static VersusRace.RaceRules StartRules()
        {
            VersusRace.RaceRules saved = VersusRace.matchRules;
            VersusRace.matchRules = new VersusRace.RaceRules(5, VersusRace.WinCondition.FourLetters, TimeSpan.FromMinutes(5));
            return saved;
        }

        static VersusRaceManager StartCpuRace()
        {
            TestGame.ToMainMenu();
            TestGame.Select("S i n g l e   P l a y e r");
            TestGame.Select("C P U   R a c e");
            TestGame.Until(() => TestGame.TopMenu is RaceAIOptionsMenu, 60, "the CPU race rules menu");
            TestGame.Select("Start Game");
            return WaitForRace("the CPU race");
        }

        static VersusRaceManager WaitForRace(string what)
        {
            VersusRaceManager manager = null;
            TestGame.Until(() => (manager = TestGame.Game.scene.OfType<VersusRaceManager>().FirstOrDefault()) != null, 30, what);
            return manager;
        }

        /// <summary>
        /// The race rules menu's remembered target for each objective.
        /// </summary>
        static int[] Defaults
        {
            get { return TestGame.GetStatic<int[]>(typeof(RaceOptionsMenu), "defaults"); }
        }

        static VersusRace Board(VersusRaceManager manager, string field)
        {
            return TestGame.Get<VersusRace>(manager, field);
        }

        static Menu ResultMenu(VersusRace board)
        {
            return TestGame.BoardMenus(board).OfType<VersusOverMenu>().Single();
        }

        static IEnumerable<Block> Blocks(Puzzle board)
        {
            return board.blocks.Where(b => b != null);
        }
    }
}
