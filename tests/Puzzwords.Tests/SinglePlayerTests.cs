/*
 * Drives the single-player modes end to end through a virtual pad, a frame at a time, and checks
 * falling pieces, word scoring, unlocking out of the trial, the tutorial, definitions, pause,
 * restart and game over. SinglePlayerGame wraps TestGame's menu steps: a test starts a mode from
 * the single-player menu and skips the tutorial. It then seeds the board by placing blocks and
 * giving the falling piece chosen letters. Tests that turn the stubbed trial mode off restore it
 * in finally, because the locked-mode checks expect the trial. A board's own menus are read with
 * MenuOf, since they are not in the global menu list.
 */
using System;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace Puzzwords.Tests
{
    public class SinglePlayerTests
    {
        /// <summary>
        /// Menu item text; items are matched by containment, so the spaced letters must match the
        /// menu's text.
        /// </summary>
        const string Arcade = "- A r c a d e   M o d e -";

        [Fact]
        public void ArcadePiecesFallAndAFormedWordIsFoundScoredAndCostsAPiece()
        {
            ArcadePuzzle game = SinglePlayerGame.Start<ArcadePuzzle>(Arcade);
            SinglePlayerGame.SkipTutorial(game);
            // Read before any word is formed, so the count after one word can be compared with it.
            int piecesLeft = TestGame.Get<int>(game, "piecesLeft");
            float y = game.CurrPiece.y;
            TestGame.Frames(30);
            Assert.True(game.CurrPiece.y > y, "the piece does not fall");

            // C and A go to columns 2 and 3 of row 13; the piece's bottom letter, T, lands beside
            // them on that row and completes CAT.
            TestGame.Place(game, 2, 13, "CA");
            SinglePlayerGame.Drop(game, "QQT");
            SinglePlayerGame.WaitForNextPiece(game);

            Assert.Equal(1, game.wordCount);
            Assert.Equal("CAT", game.bestWord);
            Assert.Equal(15, game.Score);
            // The found word's blocks are removed from the board.
            Assert.Null(game.GetBlock(2, 13));
            Assert.Null(game.GetBlock(3, 13));
            Assert.Equal(piecesLeft - 1, TestGame.Get<int>(game, "piecesLeft"));
        }

        [Fact]
        public void TimedModeIsLockedInTheTrialAndShowsTimeOverWhenTheClockRunsOut()
        {
            SinglePlayerGame.ToSingleMenu();
            TestGame.Select("- T i m e d   M o d e -");
            // While the stub reports a trial, choosing Timed opens the unlock screen instead of a
            // game.
            Assert.IsType<UnlockGameMenu>(TestGame.TopMenu);
            // Turning the trial off stands for buying the game; finally turns it back on for the
            // other tests.
            GamerServicesStub.SetTrialMode(false);
            try
            {
                // Back from the unlock screen builds the single-player menu again, now unlocked.
                TestGame.WaitForInput();
                TestGame.Pad1.Press(Pad.B);
                Assert.IsType<SingleMenu>(TestGame.TopMenu);
                TestGame.Select("- T i m e d   M o d e -");
                TimedMode game = Assert.IsType<TimedMode>(SinglePlayerGame.Current);
                SinglePlayerGame.SkipTutorial(game);

                // The clock is 5 minutes; the test sets the time left to one second and lets it run.
                TestGame.Set(game, "Seconds", TimeSpan.FromSeconds(1));
                // The game only ends through its own clock running out, since the test sets no
                // other end.
                TestGame.Until(() => TestGame.MenuOf(game) is GameOverMenu, 60, "time over");
                Menu menu = TestGame.MenuOf(game);
                // The game-over message is split over the menu's two text lines.
                Assert.Equal("TIME OVER", menu.text1 + " " + menu.text2);
                Assert.Equal(Puzzle.GameStates.GameOver, game.GameState);
            }
            finally
            {
                GamerServicesStub.SetTrialMode(true);
            }
        }

        [Fact]
        public void MarathonModeIsLockedInTheTrialAndLevelsUpAfterTheWordsNeeded()
        {
            SinglePlayerGame.ToSingleMenu();
            TestGame.Select("- M a r a t h o n   M o d e -");
            Assert.IsType<UnlockGameMenu>(TestGame.TopMenu);
            // Bought on the unlock screen: after the thank-you screen the game starts.
            GamerServicesStub.SetTrialMode(false);
            try
            {
                // No menu item is chosen here: the unlock screen itself starts the game once the
                // trial ends, which is why Current also searches Game1.menus.
                TestGame.Until(() => SinglePlayerGame.Current != null, 200, "marathon mode to start");
                Puzzle game = SinglePlayerGame.Current;
                // Marathon runs as a plain Puzzle, not one of its subclasses, so the exact type is
                // compared.
                Assert.Equal(typeof(Puzzle), game.GetType());
                SinglePlayerGame.SkipTutorial(game);

                int wordsNeeded = TestGame.Get<int>(game, "wordsNeeded");
                // One word short of the level, so the single CAT formed next brings the level-up.
                TestGame.Set(game, "levelWords", wordsNeeded - 1);
                TestGame.Place(game, 2, 13, "CA");
                SinglePlayerGame.Drop(game, "QQT");
                TestGame.Until(() => TestGame.Get<int>(game, "currLevel") == 2, 150, "the level-up");

                Assert.Contains(game, clip => clip is mcLevelUp);
                // The level's word counter starts again from zero and the next level needs 12.
                Assert.Equal(0, TestGame.Get<int>(game, "levelWords"));
                Assert.Equal(12, TestGame.Get<int>(game, "wordsNeeded"));
            }
            finally
            {
                GamerServicesStub.SetTrialMode(true);
            }
        }

        [Fact]
        public void TutorialIsShownAtTheStartOfAGameAndAButtonSkipsIt()
        {
            ArcadePuzzle game = SinglePlayerGame.Start<ArcadePuzzle>(Arcade);
            TutorialMenu tutorial = Assert.IsType<TutorialMenu>(TestGame.MenuOf(game));
            // The ReadyGo clip stays on its first frame while the tutorial pauses the game.
            ReadyGo ready = game.OfType<ReadyGo>().Single();
            // The tutorial clip must pass frame 40 before it takes input; SkipTutorial waits on
            // the same threshold.
            TestGame.Until(() => TestGame.Get<MovieClip>(tutorial, "tut").currentFrame > 40, 100, "the tutorial to take input");
            Assert.True(game.gamePaused);
            Assert.Equal(1, ready.currentFrame);

            TestGame.Pad1.Press(Pad.A);
            // A closes the tutorial within the six frames of a Press.
            Assert.Null(TestGame.MenuOf(game));
            Assert.False(game.gamePaused);
            SinglePlayerGame.WaitForNextPiece(game);
            Assert.NotNull(game.CurrPiece);
        }

        [Fact]
        public void TheDefinitionOfTheLastWordFoundIsShown()
        {
            ArcadePuzzle game = SinglePlayerGame.Start<ArcadePuzzle>(Arcade);
            SinglePlayerGame.SkipTutorial(game);
            // CAT fills columns 1 to 3 of row 13, and the dropped S lands after it to make CATS.
            TestGame.Place(game, 1, 13, "CAT");
            SinglePlayerGame.Drop(game, "QQS");

            // "CATS" is found as a form of CAT, whose WordNet glosses are shown.
            TextField definition = TestGame.Get<TextField>(game, "definition");
            // The lookup runs on a background thread, so the test polls frames until the field has
            // text.
            TestGame.Until(() => definition.text != "", 150, "the definition");
            Assert.Equal("CATS", TestGame.Get<string>(game, "lastWord"));
            Assert.Contains("noun : feline mammal usually having thick soft fur and no ability to roar", definition.text);
            Assert.Contains("2 : an informal term for a youth or man", definition.text);
            Assert.Contains("verb : beat with a cat-o'-nine-tails", definition.text);

            // A line whose first token wraps onto a second row, then a tag, then a token that
            // goes on along that row, is two rows high, and three when that token wraps too.
            float word = definition.MeasureLine("WW ").X;
            // Example: if "WW " measures w, the field is 2.5w wide, so two "WW " tokens fill a row
            // and the third wraps. The first line then keeps "WW" after the tag on row two, giving
            // 2 rows; the second line's extra " WW" wraps again, giving 3.
            TextField field = new TextField(0, 0, 1000, (int)(word * 2.5f), FontAlignment.Left);
            // RenderLine draws as it measures, so it needs an open SpriteBatch.
            TestGame.Game.SpriteBatch.Begin();
            float twoRows = field.RenderLine("WW WW WW<size><1>WW", Vector2.Zero);
            float threeRows = field.RenderLine("WW WW WW<size><1>WW WW", Vector2.Zero);
            TestGame.Game.SpriteBatch.End();
            // RenderLine returns the height it used, lineSpace per row.
            Assert.Equal(field.lineSpace * 2, twoRows);
            Assert.Equal(field.lineSpace * 3, threeRows);
        }

        [Fact]
        public void PauseResumesRestartsAndQuitsAndGameOverRetriesAndQuits()
        {
            ArcadePuzzle game = SinglePlayerGame.Start<ArcadePuzzle>(Arcade);
            SinglePlayerGame.SkipTutorial(game);

            TestGame.Pad1.Press(Pad.Start);
            Assert.Equal("PAUSED", TestGame.MenuOf(game).text1);
            Assert.True(game.gamePaused);
            // Pausing hides the board as well as stopping it.
            Assert.False(game.visible);
            float y = game.CurrPiece.y;
            TestGame.Frames(30);
            // The piece holds its height over the 30 paused frames.
            Assert.Equal(y, game.CurrPiece.y);
            SinglePlayerGame.Choose(game, "- R e s u m e -");
            Assert.Null(TestGame.MenuOf(game));
            Assert.False(game.gamePaused);
            TestGame.Frames(30);
            Assert.True(game.CurrPiece.y > y, "the game does not go on after resume");

            // A restart ends the definition lookup of the game it replaces.
            game.Score = 50;
            // Taken before the restart so the test can check that the old lookup thread ends and a
            // new one runs.
            Thread lookup = Puzzle.backgroundThread;
            TestGame.Pad1.Press(Pad.Start);
            SinglePlayerGame.Choose(game, "- R e s t a r t -");
            Assert.Equal(Puzzle.GameStates.GetReady, game.GameState);
            Assert.Equal(0, game.Score);
            Assert.Null(TestGame.MenuOf(game));
            Assert.False(lookup.IsAlive);
            Assert.True(Puzzle.backgroundThread.IsAlive);
            SinglePlayerGame.WaitForNextPiece(game);

            // Game over dims the board; the retried game is drawn undimmed.
            SinglePlayerGame.FillToTheTop(game);
            Menu gameOver = TestGame.MenuOf(game);
            Assert.Equal("GAME OVER", gameOver.text1 + " " + gameOver.text2);
            // Game over dims the board by setting the color multiplier away from one.
            Assert.NotEqual(Vector4.One, game.colorTransform.multiplier);
            SinglePlayerGame.Choose(game, "- R e t r y -");
            Assert.Equal(Puzzle.GameStates.GetReady, game.GameState);
            // Retry empties every cell of the board.
            Assert.All(game.blocks, block => Assert.Null(block));
            Assert.Equal(Vector4.One, game.colorTransform.multiplier);
            SinglePlayerGame.WaitForNextPiece(game);

            SinglePlayerGame.FillToTheTop(game);
            SinglePlayerGame.Choose(game, "- Q u i t -");
            TestGame.Until(() => TestGame.TopMenu is MainMenu, 30, "the main menu after game over");

            // A fresh game checks Quit from the pause menu as well as from game over.
            game = SinglePlayerGame.Start<ArcadePuzzle>(Arcade);
            SinglePlayerGame.SkipTutorial(game);
            TestGame.Pad1.Press(Pad.Start);
            SinglePlayerGame.Choose(game, "- Q u i t -");
            TestGame.Until(() => TestGame.TopMenu is MainMenu, 30, "the main menu after pause");
        }
    }

    /// <summary>
    /// Starts single-player games from the main menu and reads and sets up their boards.
    /// </summary>
    static class SinglePlayerGame
    {
        /// <summary>
        /// Goes through the main menu each time, so a test does not depend on where the previous
        /// one left the game.
        /// </summary>
        public static void ToSingleMenu()
        {
            TestGame.ToMainMenu();
            TestGame.Select("- S i n g l e   P l a y e r -");
        }

        public static T Start<T>(string item) where T : Puzzle
        {
            ToSingleMenu();
            TestGame.Select(item);
            // Fails if the item opened anything but a game of type T, such as the unlock screen.
            return Assert.IsType<T>(Current);
        }

        /// <summary>
        /// The running single-player game: in the scene, or in the menus where the unlock screen
        /// starts it.
        /// </summary>
        public static Puzzle Current
        {
            get
            {
                // The scene is searched first; a game flagged for deletion is skipped so a
                // just-ended game is not returned, and the last one added wins.
                return TestGame.Game.scene.OfType<Puzzle>().LastOrDefault(p => !p.delete)
                    ?? TestGame.Game.menus.OfType<Puzzle>().LastOrDefault(p => !p.delete);
            }
        }

        public static void SkipTutorial(Puzzle game)
        {
            // Waits for the tutorial menu and for its clip to pass frame 40, before which A is not
            // taken.
            TestGame.Until(() => TestGame.MenuOf(game) is TutorialMenu tutorial && TestGame.Get<MovieClip>(tutorial, "tut").currentFrame > 40, 100, "the tutorial");
            TestGame.Pad1.Press(Pad.A);
            WaitForNextPiece(game);
        }

        public static void WaitForNextPiece(Puzzle game)
        {
            // Normal with no board menu means a piece is falling and takes input.
            TestGame.Until(() => game.GameState == Puzzle.GameStates.Normal && TestGame.MenuOf(game) == null, 300, "the next piece");
        }

        /// <summary>
        /// Gives the falling piece its letters, top to bottom (unless it is a bomb), and holds
        /// down until it lands.
        /// </summary>
        public static void Drop(Puzzle game, string letters)
        {
            // The letters replace the piece's own, so the string must not be longer than the
            // piece's blocks.
            for (int i = 0; i < letters.Length; i++)
                game.CurrPiece.blocks[i].Init(letters[i]);
            TestGame.Pad1.Hold(Pad.Down, true);
            // The state leaves Normal once the piece lands; that must happen within 30 frames.
            TestGame.Until(() => game.GameState != Puzzle.GameStates.Normal, 30, "the piece to land");
            // Released so Down does not carry over to the next piece.
            TestGame.Pad1.Hold(Pad.Down, false);
        }

        /// <summary>
        /// Stacks the middle column up to the top, so the next piece cannot come in.
        /// </summary>
        public static void FillToTheTop(Puzzle game)
        {
            // Fills column 4 from row 3 to the last row, so the dropped piece lands at the top and
            // the next one has no room.
            for (int py = 3; py < Puzzle.MAX_PY; py++)
                TestGame.Place(game, 4, py, "Q");
            Drop(game, "QQQ");
            TestGame.Until(() => TestGame.MenuOf(game) is GameOverMenu, 60, "game over");
        }

        /// <summary>
        /// Picks an item of the menu the game shows over its board.
        /// </summary>
        public static void Choose(Puzzle game, string text)
        {
            // Eight frames let the board menu take input, and twenty after the choice let the item
            // act.
            TestGame.Frames(8);
            TestGame.Choose(TestGame.MenuOf(game), text);
            TestGame.Frames(20);
        }
    }
}
