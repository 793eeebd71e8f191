/*
 * Combo announcement. Init sets a score and a combo size, and the clip then shows "+score" sliding
 * in, then "Nx Combo", then a praise word sliding out. Update steers the timeline, and
 * RenderTextBox picks the text for the current frame. During the slide-in and slide-out, Render
 * draws into a 200×35 render target and then draws that target, which clips the sliding text to
 * the box.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Puzzwords
{
    public class TextBox : MovieClip
    {
        private static SpriteFont font;
        private static SpriteFont bigFont;
        private int comboScore;
        private int comboSize;
        private string praiseTxt;
        RenderTarget2D rtarg;

        public override int MaxFrame
        {
            get
            {
                return 110;
            }
        }

        public SpriteFont Font
        {
            get
            {
                if (Game1.bigLetters)
                {
                    if (bigFont == null)
                    {
                        bigFont = Game1.Instance.Content.Load<SpriteFont>("fonts/biggerPericles");
                    }
                    return bigFont;
                }
                if (font == null)
                {
                    font = Game1.Instance.Content.Load<SpriteFont>("fonts/Pericles");
                }
                return font;
            }
        }

        public TextBox(Vector2 position)
        {
            this.Position = position;
            loop = false;
            // PreserveContents keeps the target's pixels between uses, which is why Render clears
            // it each time.
            rtarg = new RenderTarget2D(Game1.Instance.GraphicsDevice, 200, 35, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);
        }

        public void Init(int score, int combo)
        {
            currentFrame = 1;
            play();
            comboScore = score;
            comboSize = combo;
            // Later checks overwrite earlier ones, so the highest threshold reached wins: 80 gives
            // "Great!" and 100 gives "Wow!". A score of 0 or below leaves praiseTxt as it was, and
            // Render shows nothing when comboScore is 0.
            if (comboScore > 0)
            {
                praiseTxt = "Good!";
            }
            if (comboScore > 49)
            {
                praiseTxt = "Nice!";
            }
            if (comboScore > 74)
            {
                praiseTxt = "Great!";
            }
            if (comboScore > 99)
            {
                praiseTxt = "Wow!";
            }
        }

        public override void Update()
        {
            // The checks below run after base.Update, so they see the frame just reached.
            base.Update();
            if (currentFrame == 35)
            {
                stop();
            }
            // A comboSize of 1 jumps from frame 41 straight to 71, skipping the "Nx Combo" phase
            // (frames 41–70).
            if (comboSize == 1 && currentFrame == 41)
            {
                currentFrame = 71;
            }
        }

        public void RenderTextBox(Vector2 offs)
        {
            Color color = Color.White;
            Vector2 position = Vector2.Zero;

            // Slides from y -50 to 3 over frames 0–12; frame 6 gives y -23.5.
            if (currentFrame <= 40)
            {
                position = Vector2.Lerp(new Vector2(0, -50), new Vector2(0, 3),
                    MathHelper.Clamp(((float)currentFrame / 12f), 0f, 1f));
                position += offs;

                color = new Color(255, 0, 255);

                MyDrawString(Font, "+" + comboScore.ToString(), position, FontAlignment.Left, color);
            }
            else if (currentFrame <= 70)
            {
                color = new Color(0, 255, 0);
                MyDrawString(Font, comboSize.ToString() + "x Combo", new Vector2(0, 3) + offs, FontAlignment.Left, color, Vector2.One, Vector2.One * 2);
            }
            else if (currentFrame <= 120)
            {
                color = Color.Yellow;
                // Stays at y 3 until frame 96, then slides down to 50 by frame 108.
                position = Vector2.Lerp(new Vector2(0, 3), new Vector2(0, 50),
                    MathHelper.Clamp((((float)currentFrame - 96f) / 12f), 0f, 1f));
                position += offs;
                MyDrawString(Font, praiseTxt, position, FontAlignment.Left, color);
            }
        }

        public override void Render(Vector2 offs)
        {
            if (!visible)
            {
                return;
            }
            if (parent.fadeOut || parent.fadeIn)
            {
                return;
            }
            if (comboScore == 0)
            {
                return;
            }
            // Frames 13–95 have no sliding text, so the text is drawn straight into the current
            // batch at Position.
            if (currentFrame > 12 && currentFrame < 96)
            {
                RenderTextBox(Position);
                return;
            }
            // The batch must end before the render target changes. The target is cleared to
            // transparent and the text is drawn at zero offset; then the back buffer is restored
            // and a plain batch is left begun for the caller.
            SpriteBatch.End();

            Game1.Instance.GraphicsDevice.SetRenderTarget(rtarg);
            Game1.Instance.GraphicsDevice.Clear(Color.Transparent);
            SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            RenderTextBox(Vector2.Zero);
            SpriteBatch.End();

            Game1.Instance.GraphicsDevice.SetRenderTarget(null);
            SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            SpriteBatch.Draw(rtarg, Position, Color.White);
        }
    }
}
