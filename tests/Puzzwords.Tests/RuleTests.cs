using System;
using Xunit;

namespace Puzzwords.Tests
{
    public class RuleTests
    {
        const string Arcade = "- A r c a d e   M o d e -";

        [Fact]
        public void WordLookupFindsListedWordsAndTheFormsTheirPartsOfSpeechAllow()
        {
            TestGame.Start();
            int cat = WordList.WordIndex("CAT", false);
            Assert.Equal("CAT", WordList.Instance[cat].text);
            Assert.False(WordList.WordExist("CATS", false));
            // A form found with allowSuffix gives the index of the word it is built from.
            Assert.Equal(cat, WordList.WordIndex("CATS", true));
            Assert.Equal(WordList.WordIndex("BOX", false), WordList.WordIndex("BOXES", true));
            Assert.Equal(WordList.WordIndex("SKY", false), WordList.WordIndex("SKIES", true));
            Assert.Equal(WordList.WordIndex("BAKE", false), WordList.WordIndex("BAKES", true));
            Assert.Equal(WordList.WordIndex("NICE", false), WordList.WordIndex("NICER", true));
            // The bisection reaches the last word of the list, whose length is odd.
            int last = WordList.Instance.Count - 1;
            Assert.Equal(last, WordList.WordIndex(WordList.Instance[last].text, false));
            // A word in consonant and -y takes no plain -s, and one in vowel and -y no -ies, as a
            // noun (BOY) and as a verb (PRAY); -es follows only a hissing sound or O.
            Assert.False(WordList.WordExist("SKYS", true));
            Assert.True(WordList.WordExist("BOYS", true));
            Assert.False(WordList.WordExist("BOIES", true));
            Assert.True(WordList.WordExist("PRAYS", true));
            Assert.False(WordList.WordExist("PRAIES", true));
            Assert.False(WordList.WordExist("HITES", true));
            // A word that is only a noun takes no verb ending.
            Assert.True(WordList.WordExist("ZOOS", true));
            Assert.False(WordList.WordExist("ZOOED", true));
            Assert.False(WordList.WordExist("QXZ", true));
        }

        [Fact]
        public void AWordScoresItsLetterValuesTimesItsLengthAndEachChainedWordAQuarterMore()
        {
            Assert.Equal((10 + 1 + 1 + 10) * 4, Puzzle.CalculateScore("QUIZ"));
            ArcadePuzzle game = SinglePlayerGame.Start<ArcadePuzzle>(Arcade);
            SinglePlayerGame.SkipTutorial(game);
            // CAT is formed on row 12; when it is cleared, E and G fall onto G: EGG, down column 2.
            TestGame.Place(game, 2, 10, "E");
            TestGame.Place(game, 2, 11, "G");
            TestGame.Place(game, 2, 12, "C");
            TestGame.Place(game, 2, 13, "G");
            TestGame.Place(game, 3, 12, "A");
            TestGame.Place(game, 3, 13, "Q");
            TestGame.Place(game, 4, 13, "Q");
            SinglePlayerGame.Drop(game, "QQT");
            SinglePlayerGame.WaitForNextPiece(game);

            Assert.Equal(2, game.wordCount);
            Assert.Equal(15 + (int)Math.Ceiling(15 * 1.25), game.Score);
        }

        [Fact]
        public void FourAndFiveLetterWordsEarnBombsThatClearTheBlocksAroundWhereTheyLand()
        {
            ArcadePuzzle game = SinglePlayerGame.Start<ArcadePuzzle>(Arcade);
            SinglePlayerGame.SkipTutorial(game);
            TestGame.Place(game, 1, 13, "CAT");
            SinglePlayerGame.Drop(game, "NNS");
            SinglePlayerGame.WaitForNextPiece(game);
            Assert.Equal(24, game.Score);
            Assert.True(game.CurrPiece.isBomb);
            Assert.Equal('1', game.CurrPiece.blocks[2].Letter);

            // The small bomb lands at (4, 11) on two rows of N (1 point each) from column 2 to 6.
            int piecesLeft = TestGame.Get<int>(game, "piecesLeft");
            NRows(game, 2, 6);
            SinglePlayerGame.Drop(game, "");
            SinglePlayerGame.WaitForNextPiece(game);
            Assert.Equal(24 + 3, game.Score);
            for (int px = 2; px <= 6; px++)
            {
                Assert.Equal(px == 2 || px == 6, game.GetBlock(px, 12) != null);
                Assert.NotNull(game.GetBlock(px, 13));
            }
            // A piece for every three blocks bombed; the bomb itself was the piece used.
            Assert.Equal(piecesLeft + 3 / 3 - 1, TestGame.Get<int>(game, "piecesLeft"));

            Array.Clear(game.blocks);
            TestGame.Place(game, 0, 13, "HORS");
            SinglePlayerGame.Drop(game, "QNE");
            SinglePlayerGame.WaitForNextPiece(game);
            Assert.Equal(27 + 40, game.Score);
            Assert.Equal('2', game.CurrPiece.blocks[2].Letter);

            // The big bomb clears five columns and rows around it: nine N and the Q.
            NRows(game, 1, 7);
            SinglePlayerGame.Drop(game, "");
            SinglePlayerGame.WaitForNextPiece(game);
            Assert.Equal(67 + 9 + 10, game.Score);
            for (int px = 1; px <= 7; px++)
            {
                Assert.Equal(px == 1 || px == 7, game.GetBlock(px, 12) != null);
                Assert.Equal(px == 1 || px == 7, game.GetBlock(px, 13) != null);
            }

            // A bomb waiting on the board goes off with the small bomb that lands: both score,
            // three N here and the waiting bomb with three N in the corner.
            Array.Clear(game.blocks);
            TestGame.Set(game, "levelScore", 0);
            TestGame.Place(game, 1, 13, "CAT");
            SinglePlayerGame.Drop(game, "NNS");
            SinglePlayerGame.WaitForNextPiece(game);
            Assert.True(game.CurrPiece.isBomb);
            NRows(game, 2, 6);
            TestGame.Place(game, 0, 12, "NN");
            TestGame.Place(game, 0, 13, "1N");
            SinglePlayerGame.Drop(game, "");
            SinglePlayerGame.WaitForNextPiece(game);
            Assert.Equal(86 + 24 + 3 + 4, game.Score);
        }

        [Fact]
        public void ArcadeLevelsUpOnScorePayingPieceBonusesAndTheTrialStopsAtLevel7()
        {
            ArcadePuzzle game = SinglePlayerGame.Start<ArcadePuzzle>(Arcade);
            SinglePlayerGame.SkipTutorial(game);
            int piecesLeft = TestGame.Get<int>(game, "piecesLeft");
            TestGame.Set(game, "levelScore", 90);
            TestGame.Place(game, 2, 13, "FO");
            SinglePlayerGame.Drop(game, "QQX");
            TestGame.Until(() => TestGame.MenuOf(game) is LevelUpMenu, 100, "the level-up screen");

            // FOX scores 39 (over 24: one piece), and a quick level two more.
            LevelUpMenu levelUp = (LevelUpMenu)TestGame.MenuOf(game);
            Assert.Equal(2, levelUp.timeBonus);
            Assert.Equal(1, levelUp.scoreBonus);
            TestGame.Pad1.Press(Pad.A);
            SinglePlayerGame.WaitForNextPiece(game);
            Assert.Equal(2, TestGame.Get<int>(game, "currLevel"));
            Assert.Equal(18, TestGame.Get<int>(game, "INIT_FALLDELAY"));
            Assert.Equal(125, TestGame.Get<int>(game, "scoreNeeded"));
            Assert.Equal(piecesLeft + 1 + 2 - 1, TestGame.Get<int>(game, "piecesLeft"));

            Array.Clear(game.blocks);
            TestGame.Set(game, "currLevel", 6);
            TestGame.Set(game, "levelScore", 124);
            TestGame.Place(game, 2, 13, "FO");
            SinglePlayerGame.Drop(game, "QQX");
            TestGame.Until(() => TestGame.MenuOf(game) is UnlockGameMenu, 100, "the unlock screen at level 7");
            SinglePlayerGame.Choose(game, "- E x i t -");
            TestGame.Until(() => TestGame.MenuOf(game) is GameOverMenu, 60, "game over");
            Assert.Equal(7, TestGame.Get<int>(game, "currLevel"));
        }

        static void NRows(Puzzle game, int fromPx, int toPx)
        {
            for (int px = fromPx; px <= toPx; px++)
                for (int py = 12; py < 14; py++)
                    if (game.GetBlock(px, py) == null)
                        TestGame.Place(game, px, py, "N");
        }
    }
}
