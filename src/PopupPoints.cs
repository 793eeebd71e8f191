/*
 * Floating score text. PopupPoints drifts "+value" upward from 15 pixels below its point over a
 * 26-frame clip and draws it with a black drop shadow; PopupPoints2 differs only in its green text
 * at full scale.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Puzzwords
{
    public class PopupPoints : MovieClip
    {
        protected int value;
        protected static SpriteFont font;
        public SpriteFont Font
        {
            get
            {
                if (font == null)
                {
                    font = Game1.Instance.Content.Load<SpriteFont>("fonts/Pericles");
                }
                return font;
            }
        }


        public override int MaxFrame
        {
            get
            {
                return 13 * 2;
            }
        }

        public PopupPoints(int val, Vector2 position)
        {
            x = position.X;
            y = position.Y;

            value = val;
            play();
            offset_y = 15f;
        }

        protected float offset_y;
        /// <summary>
        /// Each update moves the text up by Lerp(-3, -1, (frame - 1) / 18): 3 pixels at frame 1, 2
        /// at frame 10, 1 at frame 19, and, being unclamped, about 0.2 at frame 26.
        /// </summary>
        public override void Update()
        {
            // Resets the height at frame 1 so a replay starts from the same place.
            if (currentFrame == 1)
            {
                offset_y = 15f;
            }

            float maxOffset_Y = -3.0f;
            float minOffset_Y = -1f;
            offset_y += MathHelper.Lerp(maxOffset_Y, minOffset_Y, (((float)currentFrame - 1f) / 18f));
            base.Update();
        }

        public override void Render(Vector2 offset)
        {
            // Using half the measured size as the origin centres the text on (x, y + offset_y)
            // plus (18,18); the shadow sits 2 pixels right of and 2 pixels below the yellow text.
            Vector2 origin = Font.MeasureString("+" + value) / 2f;
            Vector2 v = new Vector2(18, 18);
            Game1.Instance.SpriteBatch.DrawString(Font, "+" + value.ToString(), new Vector2(x + 2f, y + offset_y) + offset + v, Color.Black, 0f, origin, 0.9f, SpriteEffects.None, 0.1f);
            Game1.Instance.SpriteBatch.DrawString(Font, "+" + value.ToString(), new Vector2(x, y - 2f + offset_y) + offset + v, Color.Yellow, 0f, origin, 0.9f, SpriteEffects.None, 0.1f);
        }
    }

    public class PopupPoints2 : PopupPoints
    {
        public PopupPoints2(int val, Vector2 position) : base(val, position) { }

        public override void Render(Vector2 offset)
        {
            Vector2 origin = Font.MeasureString("+" + value) / 2f;
            Vector2 v = new Vector2(18, 18);
            Game1.Instance.SpriteBatch.DrawString(Font, "+" + value.ToString(), new Vector2(x + 2f, y + offset_y) + offset + v, Color.Black, 0f, origin, 1.0f, SpriteEffects.None, 0.1f);
            Game1.Instance.SpriteBatch.DrawString(Font, "+" + value.ToString(), new Vector2(x, y - 2f + offset_y) + offset + v, new Color(64, 255, 32), 0f, origin, 1.0f, SpriteEffects.None, 0.1f);
        }
    }
}
