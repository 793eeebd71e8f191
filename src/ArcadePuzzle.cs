/*
 * Runs the single-player arcade mode on top of Puzzle. The player has a limited stock of pieces
 * and must reach a rising score target to clear each level. Word scores from CheckForWords and
 * bomb points split off in Explode meet in PostComboCheck, which turns them into banked rewards,
 * extra pieces and level progress. A level-up passes through the Leveling delay and the LevelReady
 * step in StateProcess, where banked rewards and a time bonus become pieces and the LevelUp menu
 * shows them. Seconds, advanced in Update, feeds that time bonus, and running out of pieces in
 * AddPieceDelay ends the game with the OutOfPieces menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace Puzzwords
{
    public class ArcadePuzzle : Puzzle
    {
        /// <summary>
        /// Starting stock of pieces, also used in StateProcess as the amount the score target grows
        /// by after each level.
        /// </summary>
        private const int STARTPIECES = 25;

        /// <summary>
        /// Score gathered since the last level-up; PostComboCheck compares it with scoreNeeded and
        /// sets it back to 0 on level-up, so points past the target are not carried into the next
        /// level.
        /// </summary>
        private int levelScore = 0;
        private int piecesLeft = STARTPIECES;
        /// <summary>
        /// Target for levelScore: 100 at the start, 25 more after each level, so 100, 125, 150 and
        /// so on.
        /// </summary>
        private int scoreNeeded = 100;
        /// <summary>
        /// Bonus points banked from combos during a level; only the whole part is paid out as
        /// pieces at LevelReady and shown as the score bonus.
        /// </summary>
        private float pieceReward = 0;
        /// <summary>
        /// Play time in the current level in seconds, counted by Update and used for the time
        /// bonus.
        /// </summary>
        private float Seconds = 0;
        private int pieceDrops = 0;
        private int bombScore = 0;
        /// <summary>
        /// Blocks destroyed by bombs in the current combo; every full 3 give one extra piece and
        /// one gold bomb in PostComboCheck.
        /// </summary>
        private int bombedBlocks = 0;
        private int goldBombs = 0;
        /// <summary>
        /// Frames spent in the Leveling state before it moves on to LevelReady.
        /// </summary>
        private int levelDelay = 0;

        /// <summary>
        /// Words found in the current combo; PostComboCheck reads their lengths for the reward and
        /// then clears the list.
        /// </summary>
        private List<string> comboWords = new List<string>();

        public ArcadePuzzle(Vector2 pos, Microsoft.Xna.Framework.PlayerIndex player)
            : base(pos, player)
        {
            this.UI_bmp = Game1.Instance.Content.Load<Texture2D>("graphics/ui_1players_arcade");
            Game1.Instance.SetPresence((Microsoft.Xna.Framework.GamerServices.GamerPresenceMode)12);
        }
        
        /// <summary>
        /// Called before each new piece. With no pieces left it ends the game and returns before
        /// the base call, so no piece is added.
        /// </summary>
        protected override void AddPieceDelay()
        {
            if (piecesLeft == 0)
            {
                DoGameOver();
                return;
            }
            else
            {
                // A piece is taken from the stock and counted in pieceDrops only while SpawnBomb
                // is empty; otherwise both counters stay as they are before the base call.
                if (SpawnBomb == "")
                {
                    piecesLeft--;
                    pieceDrops++;
                }
            }
            base.AddPieceDelay();
        }

        public override void RestartGame()
        {
            // Resets the counters set in the constructor, and the piece rewards, seconds and gold
            // bombs of the level in play.
            piecesLeft = STARTPIECES;
            levelScore = 0;
            scoreNeeded = 100;
            pieceReward = 0;
            pieceDrops = 0;
            Seconds = 0;
            goldBombs = 0;
            base.RestartGame();
        }

        /// <summary>
        /// Sets the fall delay and the ice letters for a level. Levels 1 to 10 set both; level 11
        /// only sets the fall delay to 1 and keeps the previous letters; any other level changes
        /// neither.
        /// </summary>
        protected override void SetLevel(int level)
        {
            switch (level)
            {
                case 1:
                    Puzzle.INIT_FALLDELAY = 20;
                    // iceInterval is set only here and raised by one at the end of every call, so
                    // level 1 ends with 8 and each later call adds one more, e.g. 9 after a call
                    // for level 2.
                    iceInterval = 7;
                    iceCounter = 8;
                    this.iceLetters = new char[] { 'A', 'E', 'I', 'O', 'U' };
                    break;
                case 2: Puzzle.INIT_FALLDELAY = 18;
                    this.iceLetters = new char[] { 'A', 'E', 'I', 'L', 'N', 'O', 'R', 'S', 'T', 'U' };
                    break;
                case 3: Puzzle.INIT_FALLDELAY = 16;
                    this.iceLetters = new char[] { 'A', 'E', 'I', 'L', 'N', 'O', 'R', 'S', 'T', 'U', 'D', 'G' };
                    break;
                case 4: Puzzle.INIT_FALLDELAY = 14;
                    iceLetters = new char[] { 'D', 'G', 'B', 'C', 'M', 'P' };
                    break;
                case 5: Puzzle.INIT_FALLDELAY = 12;
                    iceLetters = new char[] { 'B', 'C', 'M', 'P', 'F', 'H', 'V', 'Y' };
                    break;
                case 6: Puzzle.INIT_FALLDELAY = 10;
                    iceLetters = new char[] { 'B', 'C', 'M', 'P', 'F', 'H', 'V', 'Y', 'K' };
                    break;
                case 7: Puzzle.INIT_FALLDELAY = 8;
                    iceLetters = new char[] { 'B', 'C', 'M', 'P', 'F', 'H', 'V', 'Y', 'K', 'J', 'X' };
                    break;
                case 8: Puzzle.INIT_FALLDELAY = 6;
                    iceLetters = new char[] { 'F', 'H', 'V', 'Y', 'K', 'J', 'X', 'Q', 'Z' };
                    break;
                case 9: Puzzle.INIT_FALLDELAY = 4;
                    iceLetters = new char[] { 'J', 'X', 'Q', 'Z' };
                    break;
                case 10: iceLetters = new char[] { 'Q', 'Z' };
                    Puzzle.INIT_FALLDELAY = 2;
                    break;
                case 11: Puzzle.INIT_FALLDELAY = 1;
                    break;
            }
            // These steps run for any level, including levels the switch does not handle.
            Piece.SetLevel(level);
            iceInterval++;
            levelWords = 0;
            Background.Instance.index = level;
        }
        
        protected override void DoLevelUp()
        {
            // The Leveling state starts the delay that StateProcess counts before the level-up
            // menu appears.
            gameState = Puzzle.GameStates.Leveling;
            base.DoLevelUp();
        }

        protected override void Explode(Block block)
        {
            // The base explosion adds to comboScore. The points it adds are moved to bombScore and
            // comboScore is put back, so bomb points are kept apart from word points until
            // PostComboCheck.
            int sc = comboScore;
            base.Explode(block);
            //find out how many blocks we have bombed
            for (int x = 0; x < MAX_PX; x++)
            {
                for (int y = 0; y < MAX_PY; y++)
                {
                    Block checkBlock = GetBlock(x, y);
                    if (checkBlock != null)
                    {
                        if (checkBlock.exploded && block != checkBlock)
                        {
                            bombedBlocks++;
                        }
                    }
                }
            }
            bombScore += comboScore - sc;
            comboScore = sc;
        }

        /// <summary>
        /// Scans every occupied cell for words. It logs each word in recentWords with its points,
        /// colour-coded by length, and returns the summed word score, which is also added to
        /// comboScore.
        /// </summary>
        protected override int CheckForWords()
        {
            int totalScore = 0;

            for (int x = 0; x < MAX_PX; x++)
            {
                for (int y = 0; y < MAX_PY; y++)
                {
                    int index = Puzzle.GetID(x, y);
                    if (blocks[index] != null)
                    {
                        string[] wordsFound = CheckForWord(x, y);
                        wordCount += wordsFound.Length;
                        foreach(string word in wordsFound)
                        {
                            int wScore = Puzzle.CalculateScore(word);
                            // wordsMade counts words by length: index 2 for five letters, 1 for
                            // four, 0 for any other length.
                            switch (word.Length)
                            {
                                case 5:
                                    this.recentWords.InsertText("<color><FFAA00>" + word + " - <size><0.8>" + wScore +" pts\n");
                                    wordsMade[2]++;
                                    break;
                                case 4:
                                    this.recentWords.InsertText("<color><FF0000>" + word + " - <size><0.8>" + wScore + " pts\n");
                                    wordsMade[1]++;
                                    break;
                                default:
                                    this.recentWords.InsertText(word + " - <size><0.8>" + wScore + " pts\n");
                                    wordsMade[0]++;
                                    break;
                            }
                            lastWord = word;
                            Puzzle.lookupDef = true;
                            if (wScore > Puzzle.CalculateScore(bestWord) || bestWord == "")
                            {
                                bestWord = word;
                            }
                            // Kept for PostComboCheck, which gives extra reward for 4- and
                            // 5-letter words.
                            comboWords.Add(word);
                            totalScore += wScore;
                        }
                    }
                }
            }
            comboScore += totalScore;
            return totalScore;
        }

        /// <summary>
        /// Ends a combo. It turns word points into banked reward, pays out bomb rewards, adds
        /// everything to the scores, checks for a level-up and clears the combo state.
        /// </summary>
        protected override void PostComboCheck()
        {
            int count = 0;
            gameState = GameStates.WordsFound;

            // One reward point is given for each threshold comboScore passes (over 24, 49, 74 and
            // 99), up to 4; 60 points give 2. These thresholds see word points only, because bomb
            // points are added back further down.
            if (comboScore > 24)
            {
                count += 1;
            }
            if (comboScore > 49)
            {
                count += 1;
            }
            if (comboScore > 74)
            {
                count += 1;
            }
            if (comboScore > 99)
            {
                count += 1;
            }
            // Each 4-letter word adds 2 and each 5-letter word adds 3, so 60 points with one
            // 5-letter word give 2 + 3 = 5.
            foreach (string word in comboWords)
            {
                if (word.Length == 4)
                {
                    count += 2;
                }
                else if (word.Length == 5)
                {
                    count += 3;
                }
            }

            pieceReward += count;

            // Every full 3 bombed blocks give one extra piece now and one gold bomb for the
            // level-up menu; a remainder of 1 or 2 is dropped when bombedBlocks is reset below.
            piecesLeft += bombedBlocks / 3;
            goldBombs += bombedBlocks / 3;
            comboScore += bombScore;

            // Both the level score and the total score get the combined word and bomb points.
            levelScore += comboScore;
            score += comboScore;
            // DoLevelUp switches to the Leveling state; otherwise play goes back to Normal.
            if (levelScore >= scoreNeeded)
            {
                this.DoLevelUp();
                levelScore = 0;
            }
            else
            {
                gameState = GameStates.Normal;
            }

            // Reset after use so one combo's bombs and words are not counted again in the next.
            bombScore = 0;
            bombedBlocks = 0;
            comboScore = 0;
            comboWords.Clear();
            
            
            // The popup shows this combo's reward points at the current piece. It does not include
            // the pieces paid out for bombs.
            if (count > 0)
            {
                MovieClip popUp = new PopupPoints2(count, currPiece.Position);
                base.addChildAt(popUp, this.Count);
            }
        }

        /// <summary>
        /// While a bomb block's animation is at frame 32, it shows a popup at that bomb with the
        /// number of extra pieces earned, bombedBlocks / 3, when that is at least one.
        /// </summary>
        protected override void ProcessMovieClips()
        {
            base.ProcessMovieClips();
            foreach (Block block in blocks)
            {
                if (block != null)
                {
                    MovieClip popUp = null;
                    if (block.isBomb)
                    {
                        if (block.currentFrame == 32)
                        {
                            if (bombedBlocks / 3 > 0)
                            {
                                popUp = new PopupPoints2(bombedBlocks / 3, block.Position);
                                addChild(popUp);
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds arcade steps to the base state handling: the out-of-pieces menu, the level-up
        /// delay, paying out rewards at LevelReady, and a score display for combos that scored only
        /// through bombs.
        /// </summary>
        protected override void StateProcess()
        {
            switch (this.gameState)
            {
                case GameStates.GameOvering:
                    base.StateProcess();
                    if (GameState == GameStates.GameOver)
                    {
                        // The OutOfPieces menu appears only when the game ended with the stock at
                        // zero.
                        if(piecesLeft == 0)  AddMenu(MenuType.OutOfPieces);
                    }
                    break;
                case GameStates.Leveling:
                    // Stays in Leveling until levelDelay, counted up once per call, passes 44.
                    if (this.levelDelay > 44)
                    {
                        this.levelDelay = 0;
                        this.gameState = GameStates.LevelReady;
                    }
                    this.levelDelay++;
                    break;
                case GameStates.LevelReady:
                    // The time bonus is 2 pieces under 45 seconds, 1 under 90 seconds and 0
                    // otherwise; 60 seconds give 1.
                    int timeBonus = 0;
                    if (Seconds < 45) { timeBonus++; }
                    if (Seconds < 90) { timeBonus++; }
                    scoreNeeded += STARTPIECES;

                    // In trial mode at level 7, an unlock menu is shown first. Its first callback
                    // continues like the normal branch below; the second sends the game to
                    // GameOvering.
                    if (Guide.IsTrialMode && Level == 7)
                    {
                        this.menus.Add(new UnlockGameMenu(true, false, delegate
                        {
                            this.menus.Clear();
                            AddMenu(MenuType.LevelUp);
                            piecesLeft += (int)pieceReward + timeBonus;
                            this.pieceReward = 0;
                            this.pieceDrops = 0;
                            this.Seconds = 0;
                            this.goldBombs = 0;
                            this.PauseGame(true);
                            this.gameState = GameStates.Normal;
                            AddPieceDelay();
                        }, delegate
                        {
                            menus.Clear();
                            this.gameState = GameStates.GameOvering;
                        }));
                    }
                    else
                    {
                        // AddMenu reads pieceReward, goldBombs, pieceDrops and Seconds for the
                        // menu, so it has to run before they are zeroed below.
                        AddMenu(MenuType.LevelUp);
                        // The banked reward is paid as pieces: pieceReward 7 at 40 seconds gives 7
                        // + 2 = 9 more pieces.
                        piecesLeft += (int)pieceReward + timeBonus;
                        this.pieceReward = 0;
                        this.pieceDrops = 0;
                        this.Seconds = 0;
                        this.goldBombs = 0;
                        this.PauseGame(true);
                        this.gameState = GameStates.Normal;
                        // With the state back to Normal, the next piece goes through this class's
                        // AddPieceDelay, which takes it from the new stock.
                        AddPieceDelay();
                    }
                    break;
                case GameStates.WordsFound:
                    base.StateProcess();
                    // When a combo scored only through bombs, the text box is set up with the bomb
                    // points instead.
                    if (comboScore == 0 && bombScore > 0) this.textBox.Init(bombScore, comboCount);
                    break;
                default:
                    base.StateProcess();
                    break;
            }
        }
        
        /// <summary>
        /// Builds the arcade LevelUp and OutOfPieces menus; every other menu type goes to the base.
        /// </summary>
        public override void AddMenu(MenuType mType)
        {
            switch (mType)
            {
                case MenuType.LevelUp:
                    LevelUpMenu levelUpMenu = new LevelUpMenu(player);
                    // Uses the same time bonus as StateProcess, computed from Seconds before
                    // LevelReady resets it.
                    int timeBonus = 0;
                    if (Seconds < 45) { timeBonus++; }
                    if (Seconds < 90) { timeBonus++; }
                    levelUpMenu.x = 175f;
                    levelUpMenu.y = 200f;
                    levelUpMenu.text1 = "LEVEL";
                    levelUpMenu.text2 = "CLEARED!";
                    // Closing the menu unpauses the game that LevelReady paused.
                    levelUpMenu.back_Func = delegate
                    {
                        PauseGame(false);
                        menus.Clear();
                    };
                    levelUpMenu.timeBonus = timeBonus;
                    levelUpMenu.scoreBonus = (int)pieceReward;
                    levelUpMenu.goldBombs = goldBombs;
                    levelUpMenu.piecesUsed = pieceDrops;
                    menus.Clear();
                    menus.Add(levelUpMenu);
                    break;
                case MenuType.OutOfPieces:
                    Menu outOfPieces = new GameOverMenu(this);
                    outOfPieces.x = 165f;
                    outOfPieces.y = 75.0f;
                    outOfPieces.text1 = "OUT OF";
                    outOfPieces.text2 = "PIECES";
                    outOfPieces.Add(new MenuItem("- R e t r y -", delegate
                    {
                        this.RestartGame();
                    }, outOfPieces));
                    outOfPieces.Add(new MenuItem("- Q u i t -", delegate
                    {
                        this.EndGame();
                    }, outOfPieces));
                    menus.Clear();
                    menus.Add(outOfPieces);

                    // Multiplies colours by 0.35 to darken the current piece, every block from row
                    // -2 down, and the puzzle itself behind the menu.
                    ColorTransform cTransform = new ColorTransform(new Vector4(0.35f, 0.35f, 0.35f, 1f), Vector4.Zero);
                    foreach (MovieClip clip in currPiece)
                    {
                        clip.colorTransform = cTransform;
                    }
                    for (int y = -2; y < MAX_PY; y++)
                    {
                        for (int x = 0; x < MAX_PX; x++)
                        {
                            Block block = this.GetBlock(x, y);
                            if (block != null)
                            {
                                block.colorTransform = cTransform;

                            }
                        }
                    }
                    colorTransform = cTransform;
                    break;
                default:
                    base.AddMenu(mType);
                    break;
            }
        }

        /// <summary>
        /// Draws the pieces left and the current level. Level progress is drawn only while the text
        /// box is stopped on a frame other than 35.
        /// </summary>
        public override void DrawUI2(Vector2 offs)
        {
            MovieClip.MyDrawString(this.ScoreFont, piecesLeft.ToString(), new Vector2(1050, 213f), FontAlignment.Right, Color.Yellow, Vector2.One, Vector2.One * 3);
            MovieClip.MyDrawString(this.ScoreFont, currLevel.ToString(), new Vector2(1035, 128f), FontAlignment.CenterWidth, Color.Yellow, Vector2.One, Vector2.One * 3);

            if (this.textBox != null)
            {
                if (this.textBox.stopped && this.textBox.currentFrame != 35)
                {
                    MovieClip.MyDrawString(this.Font, "Next Lvl: ", new Vector2(852, 605f) + offs, FontAlignment.Left, Color.Yellow, new Vector2(0.8f, 1f), Vector2.One * 2);
                    MovieClip.MyDrawString(this.Font, levelScore + "/" + scoreNeeded, new Vector2(1050, 605f) + offs, FontAlignment.Right, Color.Yellow, new Vector2(0.8f, 1f), Vector2.One * 2);
                }
            }
        }

        public override void Render(Vector2 offs)
        {
            base.Render(offs);
        }

        public override void Update()
        {
            // Time counts only while the game runs with no menu open. Each update adds 1/30 of a
            // second, so 30 updates make one second.
            if (!gamePaused && menus.Count == 0) Seconds += 1 / 30f;
            base.Update();
        }
    }
}
