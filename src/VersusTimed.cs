/*
 * Adapts the timed mode to one half of a two-player split screen. The leftSide flag picks the
 * board position, frame textures and recent-words box. Only the left board loads the shared
 * two-player UI bitmap and moves its next-piece preview. Word checking lists each found word
 * colored by length, counts words by length, tracks the best word and adds the pass total to
 * comboScore. At the end of a match, the VersusOver menu shows win or lose from the winner flag
 * and raises rematch when chosen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Puzzwords
{
    public class VersusTimed : TimedMode
    {
        bool leftSide;
        public bool rematch;
        public bool winner;

        public VersusTimed(PlayerIndex player, bool leftSide) : base(Vector2.Zero, player)
        {
            textBox.visible = false;

            SetLevel(5);

            // Assigned through the Puzzle type, so this fall delay is not limited to this
            // instance.
            Puzzle.INIT_FALLDELAY = 8;
            this.leftSide = leftSide;
            if (leftSide)
            {
                Position = new Vector2(150, 113);
                recentWords = new TextField(525, 347, 280, 105, FontAlignment.Center);
                frame_bmp = Game1.Instance.Content.Load<Texture2D>("graphics/ui_puzzFrame_left");
                frame_bmp_ovl = Game1.Instance.Content.Load<Texture2D>("graphics/ui_puzzFrame_left_ovl");
                UI_bmp = Game1.Instance.Content.Load<Texture2D>("graphics/ui_2players_battle");
            }
            else
            {
                Position = new Vector2(800, 113);
                recentWords = new TextField(650, 347, 280, 105, FontAlignment.Center);
                frame_bmp = Game1.Instance.Content.Load<Texture2D>("graphics/ui_puzzFrame_right");
                frame_bmp_ovl = Game1.Instance.Content.Load<Texture2D>("graphics/ui_puzzFrame_right_ovl");
                // Only the left board holds the shared UI bitmap, and DrawUI draws it only in the
                // left branch, so it appears once per screen.
                UI_bmp = null;
            }
            // Saved so DrawUI can shift the frames by how far Position later moves from here.
            startPosition = Position;
        }

        protected override void AddPieceDelay()
        {
            base.AddPieceDelay();
            if (leftSide)
            {
                // Set after the base call so these coordinates replace wherever the base placed
                // the preview.
                nextPiece.x = 346;
                nextPiece.y = 0;
            }
        }
        public override void AddMenu(MenuType mType)
        {
            switch (mType)
            {
                case MenuType.VersusOver:
                    VersusOverMenu vm = new VersusOverMenu(this);
                    vm.x = 165;
                    vm.y = 75;
                    vm.text1 = "YOU";
                    // winner picks the second line, giving YOU WIN! or YOU LOSE.
                    if (winner)
                        vm.text2 = "WIN!";
                    else
                        vm.text2 = "LOSE";

                    // Rematch only sets the flag; nothing in this class restarts the board.
                    vm.Add(new MenuItem("- R e m a t c h -", delegate() { rematch = true; }, vm));
                    vm.Add(new MenuItem("- Q u i t -", delegate() { EndGame(); }, vm));

                    menus.Clear();
                    menus.Add(vm);
                    break;
                default:
                    base.AddMenu(mType);
                    break;
            }
        }
        protected override int CheckForWords()
        {
            int totalScore = 0;
            for (int x = 0; x < MAX_PX; x++)
            {
                for (int y = 0; y < MAX_PY; y++)
                {
                    int id = Puzzle.GetID(x, y);
                    if (blocks[id] != null)
                    {
                        string[] words = CheckForWord(x, y);
                        wordCount += words.Length;

                        foreach (string w in words)
                        {
                            int wordScore = Puzzle.CalculateScore(w);
                            // Five-letter words are tagged orange and counted in wordsMade[2], and
                            // four-letter words red in wordsMade[1]. Any other length is shown
                            // plain and counted in wordsMade[0]. For example, CAT and BEAR add one
                            // each to wordsMade[0] and wordsMade[1].
                            switch (w.Length)
                            {
                                case 5:
                                    recentWords.InsertText("<color><FFAA00>" + w + "\n");
                                    wordsMade[2]++;
                                    break;
                                case 4:
                                    recentWords.InsertText("<color><FF0000>" + w + "\n");
                                    wordsMade[1]++;
                                    break;
                                default:
                                    recentWords.InsertText(w + "\n");
                                    wordsMade[0]++;
                                    break;
                            }

                            lastWord = w;
                            Puzzle.lookupDef = true;
                            // An empty bestWord is always replaced; otherwise a word must score
                            // strictly more, so a tie keeps the earlier word.
                            if (wordScore > Puzzle.CalculateScore(bestWord) || bestWord == "")
                            {
                                bestWord = w;
                            }
                            totalScore += wordScore;
                        }
                    }
                }
            }

            // The summed score of every word found in this pass goes into comboScore and is also
            // returned to the caller.
            comboScore += totalScore;
            return totalScore;
        }

        public override void DrawUI(Vector2 offs)
        {
            // Frames follow the board's movement away from startPosition, while the UI bitmap and
            // score text stay at fixed screen positions.
            Vector2 posOff = Position - startPosition;
            Color clr = GetFrameClr();

            if (leftSide)
            {
                SpriteBatch.Draw(frame_bmp, offs + posOff, new Rectangle(0, 0, frame_bmp.Width, frame_bmp.Height), clr, 0, Vector2.Zero, 1, SpriteEffects.None, .1f);
                SpriteBatch.Draw(frame_bmp_ovl, offs + posOff, new Rectangle(0, 0, frame_bmp.Width, frame_bmp.Height), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, .1f);
                SpriteBatch.Draw(UI_bmp, offs, new Rectangle(0, 0, UI_bmp.Width, UI_bmp.Height), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, .1f);
                // The origin is half the measured text width, so the score is centered on x 560
                // here and on x 720 for the right board.
                SpriteBatch.DrawString(Font, score.ToString(), new Vector2(560, 285), Color.Yellow, 0, new Vector2(Font.MeasureString(score.ToString()).X, 0) / 2f, new Vector2(.7f, .8f), SpriteEffects.None, .1f);
            }
            else
            {
                SpriteBatch.Draw(frame_bmp, offs + posOff, new Rectangle(0, 0, frame_bmp.Width, frame_bmp.Height), clr, 0, Vector2.Zero, 1, SpriteEffects.None, .1f);
                SpriteBatch.Draw(frame_bmp_ovl, offs + posOff, new Rectangle(0, 0, frame_bmp.Width, frame_bmp.Height), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, .1f);
                SpriteBatch.DrawString(Font, score.ToString(), new Vector2(720, 285), Color.Yellow, 0, new Vector2(Font.MeasureString(score.ToString()).X, 0) / 2f, new Vector2(.7f, .8f), SpriteEffects.None, .1f);
            }
            recentWords.Render();
        }
        /// <summary>
        /// Left empty so the timer and best-word text from the timed mode are not drawn on either
        /// board.
        /// </summary>
        public override void DrawUI2(Vector2 offs)
        {
        }

        public override void UpdatePlayerStats()
        {
            // Don't update player stats
        }
    }
}
