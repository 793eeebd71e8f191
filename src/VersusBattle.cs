/*
 * Runs one side of a two-player battle, with a VersusBattleManager passing garbage between the
 * sides. Letters of blocks blown up in Explode are queued and handed to the manager from Update
 * once play is back to Normal, and PostComboCheck sends a number of blank letters based on the
 * combo. Letters placed in DropLetters, along with any pending blank and permanent block counts,
 * are put on the board by AddPieceDelay instead of the next piece. The side chosen in the
 * constructor sets the board position and the frame and UI art, and losing greys the board row by
 * row in StateProcess before the VersusOver menu.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Puzzwords
{
    public class VersusBattle : Puzzle
    {
        /// <summary>
        /// Set by the Rematch item of the VersusOver menu; this class never starts the rematch
        /// itself.
        /// </summary>
        public bool rematch = false;

        protected bool leftSide;
        public VersusBattleManager manager;
        /// <summary>
        /// Chooses WIN! or LOSE on the VersusOver menu.
        /// </summary>
        public bool winner;
        /// <summary>
        /// Queued counts of blank and permanent blocks, placed and set back to 0 by AddPieceDelay.
        /// </summary>
        private int blankBlocks;
        private int permaBlocks;

        private List<string> comboWords;

        private List<char> dropLetters;
        /// <summary>
        /// Created on first use, so letters can be added at any time; AddPieceDelay drops them onto
        /// the board and clears the list.
        /// </summary>
        public List<char> DropLetters
        {
            get
            {
                if (dropLetters == null)
                {
                    dropLetters = new List<char>();
                }
                return dropLetters;
            }
        }

        /// <summary>
        /// Letters of non-bomb blocks hit by explosions, waiting for Update to hand them to the
        /// manager.
        /// </summary>
        private List<char> lettersToSend;

        public VersusBattle(Microsoft.Xna.Framework.PlayerIndex player, bool leftSide)
            : base(Vector2.Zero, player)
        {
            textBox.visible = false;
            lettersToSend = new List<char>();
            // INIT_FALLDELAY is a static Puzzle field shared by every Puzzle, so setting it after
            // SetLevel(5) overrides any value SetLevel gave and also applies to the other side.
            this.SetLevel(5);
            Puzzle.INIT_FALLDELAY = 8;
            comboWords = new List<string>();

            this.leftSide = leftSide;
            // The left side sits at x 150 and holds the shared UI image; the right side sits at x
            // 800 with no UI image. Each side gets a recent-words box and frame art for its own
            // side.
            if (leftSide)
            {
                Position = new Vector2(150, 113);
                recentWords = new TextField(525, 347, 280, 105, FontAlignment.Center);
                this.frame_bmp = Game1.Instance.Content.Load<Texture2D>("graphics/ui_puzzFrame_left");
                this.frame_bmp_ovl = Game1.Instance.Content.Load<Texture2D>("graphics/ui_puzzFrame_left_ovl");
                this.UI_bmp = Game1.Instance.Content.Load<Texture2D>("graphics/ui_2players_battle");
            }
            else
            {
                Position = new Vector2(800, 113);
                recentWords = new TextField(650, 347, 280, 105, FontAlignment.Center);
                this.frame_bmp = Game1.Instance.Content.Load<Texture2D>("graphics/ui_puzzFrame_right");
                this.frame_bmp_ovl = Game1.Instance.Content.Load<Texture2D>("graphics/ui_puzzFrame_right_ovl");
                this.UI_bmp = null;
            }
            // Kept so DrawUI can shift the frame by how far Position has moved from here.
            startPosition = Position;
        }

        public override void AddMenu(MenuType mType)
        {
            switch (mType)
            {
                case MenuType.VersusOver:
                    {
                        Menu menu = new VersusOverMenu(this);
                        menu.x = 165f;
                        menu.y = 75.0f;
                        menu.text1 = "YOU";
                        if (winner) menu.text2 = "WIN!";
                        else menu.text2 = "LOSE";
                        menu.Add(new MenuItem("- R e m a t c h -", delegate
                        {
                            rematch = true;
                        }, menu));
                        menu.Add(new MenuItem("- Q u i t -", delegate
                        {
                            this.EndGame();
                        }, menu));
                        menus.Clear();
                        
                        menus.Add(menu);
                        break;
                    }
                default:
                    {
                        base.AddMenu(mType);
                        break;
                    }
            }
        }

        /// <summary>
        /// Incoming garbage takes the place of the next piece. While any letters, blanks or
        /// permanent blocks are queued, they are placed and cleared and the base is not called, so
        /// a new piece comes only on a later call with nothing queued.
        /// </summary>
        protected override void AddPieceDelay()
        {
            if (DropLetters.Count > 0 || blankBlocks > 0 || permaBlocks > 0)
            {
                // Dropped letters go first, then permanent blocks pushed in from below, then
                // blanks. Each queue is cleared right after it is placed, so nothing is placed
                // twice.
                DoDropLetters();
                DropLetters.Clear();
                AddPermas();
                permaBlocks = 0;
                AddBlanks();
                blankBlocks = 0;
                comboCount = 0;
            }
            else
            {
                base.AddPieceDelay();
                // On the left side the next-piece preview is moved to x 346, y 0.
                if (leftSide) { nextPiece.x = 346; nextPiece.y = 0; }
            }
        }

        /// <summary>
        /// Marks a square of blocks around the bomb for removal: offsets -1 to 1 (3 by 3), or -2 to
        /// 2 (5 by 5) with a longer rumble when the bomb's letter is '2'. A bomb at (4, 6) covers
        /// columns 3 to 5 and rows 5 to 7, itself included.
        /// </summary>
        protected override void Explode(Block block)
        {
            int YBegin = -1;
            int XBegin = -1;
            int YEnd = 2;
            int XEnd = 2;
            int x = block.px;
            int y = block.py;

            rumbleTimer = 20;
            if (block.Letter == '2')
            {
                YBegin = -2;
                XBegin = -2;
                YEnd = 3;
                XEnd = 3;
                rumbleTimer = 40;
            }

            for (int _y = YBegin; _y < YEnd; _y++)
            {
                for (int _x = XBegin; _x < XEnd; _x++)
                {
                    Block blockFound = GetBlock(x + _x, y + _y);
                    if (blockFound != null)
                    {
                        // Each block hit is deleted, scored into comboScore and flagged exploded,
                        // and its letter is queued to send unless it is a bomb.
                        delBlocks.Add(blockFound);
                        gameState = Puzzle.GameStates.WordsFound;
                        comboScore += blockFound.value;
                        blockFound.exploded = true;
                        if (!blockFound.isBomb) lettersToSend.Add(blockFound.Letter);
                    }
                }
            }
        }

        /// <summary>
        /// Places the letters in DropLetters at the top of random free columns, stacking downward
        /// from row 0.
        /// </summary>
        private void DoDropLetters()
        {
            int count = DropLetters.Count;

            int i;
            int y = 0;
            int[] dropCount = new int[MAX_PX];

            //do the math
            List<int> availXList = new List<int>();
            for (i = 0; i < MAX_PX; i++)
            {
                if (GetBlock(i, 0) == null)
                    availXList.Add(i);
            }
            // Letters beyond the free space are not placed; they are lost when AddPieceDelay
            // clears DropLetters.
            for (i = 0; i < count && availXList.Count > 0; i++)
            {
                // Random.Next(n) gives a value from 0 to n-1, any free column. A column is full
                // once its letters reach the floor or the first block below row 0; with no free
                // column the rest are not dropped.
                int index = Game1.Random.Next(availXList.Count);
                int column = availXList[index];

                // Take a column whose first block is at row 2. The first letter makes the count 1
                // and row 1 is empty, so the column stays; the second makes it 2 and finds row 2
                // taken, so the column is removed after holding rows 0 and 1.
                dropCount[column] += 1;
                if (dropCount[column] == MAX_PY || GetBlock(column, dropCount[column]) != null)
                    availXList.Remove(column);
            }

            //do the drop
            int letterIndex = 0;
            // Fills each column from row 0 downward in the order the letters were queued, so
            // letterIndex walks DropLetters in step.
            for (int col = 0; col < dropCount.Length; col++)
            {
                for (i = 0; i < dropCount[col]; i++)
                {
                    Block block = new Block(DropLetters[letterIndex]);
                    letterIndex++;
                    SetBlock(col, y, block);
                    block.parent = this;
                    // Blank letters dropped this way get life 2.
                    if (block.Letter == ' ') block.life = 2;
                    y++;
                }
                y = 0;
            }
            this.gameState = Puzzle.GameStates.BlocksRemoved;
        }

        /// <summary>
        /// Places blankBlocks blank blocks, tinted to 0.65, in random free columns from row 0 down,
        /// adding each as a child at the depth GetDepth gives.
        /// </summary>
        private void AddBlanks()
        {
            ColorTransform ct = new ColorTransform(new Vector4(0.65f, 0.65f, 0.65f, 1.0f), Vector4.Zero);
            int count = blankBlocks;
            int y = 0;

            //do the math
            List<int> availXList = new List<int>();
            int[] dropCount = new int[MAX_PX];

            // Columns are chosen the same way as in DoDropLetters, with the same rules about the
            // random bound and full columns.
            for (int i = 0; i < MAX_PX; i++)
            {
                if (GetBlock(i, 0) == null)
                    availXList.Add(i);
            }
            for(int i = 0; i < count && availXList.Count > 0; i++)
            {
                int index = Game1.Random.Next(availXList.Count);
                int column = availXList[index];

                dropCount[column] += 1;
                if (dropCount[column] == MAX_PY || GetBlock(column, dropCount[column]) != null)
                    availXList.Remove(column);
            }

            //do the drop
            for (int col = 0; col < dropCount.Length; col++)
            {
                for (int i = 0; i < dropCount[col]; i++)
                {
                    Block block = new Block(' ');
                    SetBlock(col, y, block);
                    int depth = GetDepth(block);
                    base.addChildAt(block, depth);
                    block.colorTransform = ct;
                    y++;
                }
                y = 0;
            }
            this.gameState = Puzzle.GameStates.BlocksRemoved;
        }

        /// <summary>
        /// Pushes every column up by permaBlocks rows and fills the bottom, from row 13 upward,
        /// with blank blocks of life 2 tinted to 0.5. A count of 2 makes each block rise two rows
        /// and fills rows 13 and 12 of every column.
        /// </summary>
        private void AddPermas()
        {
            ColorTransform ct = new ColorTransform(new Vector4(0.5f, 0.5f, 0.5f, 1.0f), Vector4.Zero);
            int count = permaBlocks;
            int y = 13;

            //do the math
            int[] dropCount = new int[MAX_PX];

            for (int i = 0; i < MAX_PX; i++)
            {
                dropCount[i] += count;
            }

            //do the drop
            for (int x = 0; x < dropCount.Length; x++)
            {
                if (dropCount[x] > 0)
                {
                    for (int co = 0; co < dropCount[x]; co++)
                    {
                        // Scans from row -1 downward, so each block moves into the row above only
                        // after that row's own block has already moved up out of it.
                        for (y = -1; y < MAX_PY; y++)
                        {
                            Block block = GetBlock(x, y);
                            if (block != null)
                            {
                                MoveBlock(x,y-1, block);
                            }
                        }
                    }
                    y = 13;
                    for (int i = 0; i < dropCount[x]; i++)
                    {
                        Block block = new Block(' ');
                        SetBlock(x, y, block);
                        block.life = 2;
                        int depth = GetDepth(block);
                        base.addChildAt(block, depth);
                        block.colorTransform = ct;
                        y--;
                    }
                    y = 13;
                }
            }
            this.gameState = Puzzle.GameStates.BlocksRemoved;
        }

        /// <summary>
        /// Uses the same scan as the arcade version, but logs each word without points and skips
        /// lastWord. It counts each word in wordsMade, tracks bestWord and keeps the word for
        /// PostComboCheck, returning the summed score that is also added to comboScore.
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
                        foreach (string word in wordsFound)
                        {
                            int wScore = Puzzle.CalculateScore(word);
                            switch (word.Length)
                            {
                                case 5:
                                    this.recentWords.InsertText("<color><FFAA00>" + word + "\n");
                                    wordsMade[2]++;
                                    break;
                                case 4:
                                    this.recentWords.InsertText("<color><FF0000>" + word + "\n");
                                    wordsMade[1]++;
                                    break;
                                default:
                                    wordsMade[0]++;
                                    this.recentWords.InsertText(word + "\n");
                                    break;
                            }
                            if (wScore > Puzzle.CalculateScore(bestWord) || bestWord == "")
                            {
                                bestWord = word;
                            }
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
        /// Turns the combo into blank letters sent to the other side through the manager: one per
        /// 25 points, comboCount - 1 for chains of two or more, 5 per 4-letter word and 10 per
        /// 5-letter word. Explosion points are already in comboScore here, so 60 points, comboCount
        /// 3 and one 5-letter word send 2 + 2 + 10 = 14 blanks.
        /// </summary>
        protected override void PostComboCheck()
        {
            int count = 0;
            if (comboScore > 24)
            {
                count += comboScore/25;
            }
            if (comboCount >= 2)
            {
                count += comboCount - 1;
            }
            foreach (string word in comboWords)
            {
                if (word.Length == 4)
                {
                    count += 5;
                }
                else if (word.Length == 5)
                {
                    count += 10;
                }
            }
            levelWords = 0;
            if (count > 0)
            {
                List<char> sendLetters = new List<char>();
                for (int i = 0; i < count; i++)
                {
                    sendLetters.Add(' ');
                }
                manager.SendLetters(this, sendLetters);
            }
            base.PostComboCheck();
            comboWords.Clear();
        }

        /// <summary>
        /// Draws this side's frame shifted by the offset of Position from startPosition. Only the
        /// left side draws the shared UI, and the score is centred at x 560 or 720.
        /// </summary>
        public override void DrawUI(Vector2 offs)
        {
            Vector2 offSet = this.Position - startPosition;

            if (leftSide)
            {
                this.SpriteBatch.Draw(frame_bmp, offs+offSet, new Rectangle(0, 0, frame_bmp.Width, frame_bmp.Height), GetFrameClr(), 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.1f);
                this.SpriteBatch.Draw(frame_bmp_ovl, offs+offSet, new Rectangle(0, 0, frame_bmp.Width, frame_bmp.Height), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.1f);
                this.SpriteBatch.Draw(UI_bmp, offs, new Rectangle(0, 0, UI_bmp.Width, UI_bmp.Height), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.1f);
                // The origin is half the string's measured width, so the score is centred on x
                // 560.
                this.SpriteBatch.DrawString(this.Font, score.ToString(), new Vector2(560f, 285), Color.Yellow, 0, new Vector2(this.Font.MeasureString(score.ToString()).X, 0) / 2, new Vector2(0.7f, 0.8f), SpriteEffects.None, 0.1f);
            }
            else
            {
                this.SpriteBatch.Draw(frame_bmp, offs+offSet, new Rectangle(0, 0, frame_bmp.Width, frame_bmp.Height), GetFrameClr(), 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.1f);
                this.SpriteBatch.Draw(frame_bmp_ovl, offs+offSet, new Rectangle(0, 0, frame_bmp.Width, frame_bmp.Height), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.1f);
                this.SpriteBatch.DrawString(this.Font, score.ToString(), new Vector2(720, 285), Color.Yellow, 0, new Vector2(this.Font.MeasureString(score.ToString()).X, 0) / 2, new Vector2(0.7f, 0.8f), SpriteEffects.None, 0.1f);
            }
            this.recentWords.Render();
        }

        /// <summary>
        /// Losing greys one row per call, from the row gameOverTimer points at up to row -2, and
        /// sets each block's value to 1. The game-over sound plays when the timer reads 13, and
        /// once past row -2 the VersusOver menu is shown.
        /// </summary>
        protected override void StateProcess()
        {
            switch (gameState)
            {
                case Puzzle.GameStates.GameOvering:
                    ColorTransform cTransform = new ColorTransform(new Vector4(0.35f, 0.35f, 0.35f, 1f), Vector4.Zero);
                    if (gameOverTimer == 13) Sound.Play(Sounds.GameOver);
                    if (gameOverTimer >= -2)
                    {
                        for (int x = 0; x < MAX_PX; x++)
                        {
                            Block block = this.GetBlock(x, gameOverTimer);
                            if (block != null)
                            {
                                block.colorTransform = cTransform;
                                block.value = 1;
                            }
                        }
                        gameOverTimer--;
                        return;
                    }
                    else
                    {
                        AddMenu(MenuType.VersusOver);
                        gameState = Puzzle.GameStates.GameOver;
                        return;
                    }
                default: base.StateProcess();
                    break;
            }
        }

        /// <summary>
        /// Left empty, so the base version does not run for this mode.
        /// </summary>
        public override void UpdatePlayerStats()
        {
            
        }

        public override void Update()
        {
            // Letters are handed over only in the Normal state, so letters gathered during a combo
            // wait until play returns to Normal. The inner if applies only under this outer one.
            if(this.GameState == GameStates.Normal)
            if (lettersToSend.Count > 0)
            {
                manager.SendLetters(this, lettersToSend);
                lettersToSend.Clear();
            }
            base.Update();
        }
    }
}
