/*
 * Animates a looping "Level Up" caption that grows, rises and fades while it spawns star sprites.
 * Update runs a 44-frame cycle on currentFrame, adds a LevelUpStar child at frames 1, 10 and 16,
 * and advances every child. Render calls the base class first and then draws the shadowed caption
 * on top.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Puzzwords {
    public class mcLevelUp : MovieClip
    {
        private static SpriteFont font;
        /// <summary>
        /// Loaded on first access and kept in a static field shared by all instances.
        /// </summary>
        public SpriteFont Font { get { if (font == null)
                { font = Game1.Instance.Content.Load<SpriteFont>("fonts/Pericles"); } return font; } }
        private float offset_y, scale;
        private Color color;

        public mcLevelUp(Vector2 pos)
        {
            x = pos.X;
            y = pos.Y;
            play();
            offset_y = 16.9f;
        }

        public override void Update()
        {
            float offset_y_Up = -2.5f;
            float offset_y_Down = 0;

            switch (currentFrame)
            {
                case 1:
                    // Frame 1 resets the rise. The per-frame step then blends from -2.5 to 0 over
                    // 32 frames, lifting the caption 41.25 px, so offset_y reaches -31.25 by frame
                    // 32.
                    offset_y = 10;
                    addChild(new LevelUpStar(-5, 42, new Color(255, 128, 0)));
                    break;
                case 10:
                    addChild(new LevelUpStar(12, 29, Color.Yellow));
                    break;
                case 16:
                    addChild(new LevelUpStar(-13, 24, new Color(255, 192, 0)));
                    break;
            }

            scale = MathHelper.Lerp(0.35f, 0.65f, MathHelper.Clamp((float)(currentFrame - 1) / 32f, 0f, 1f));
            offset_y += MathHelper.Lerp(offset_y_Up, offset_y_Down, MathHelper.Clamp((float)(currentFrame - 1) / 32f, 0f, 1f));
            // Frames 1..31 blend from orange to yellow; from frame 32 every channel, including
            // alpha, blends toward transparent yellow, reaching it at frame 44.
            if (currentFrame < 32)
            {
                Color start = Color.Orange;
                Color end = Color.Yellow; // 255, 255, 0
                float amt = MathHelper.Clamp((float)(currentFrame - 1) / 32f, 0f, 1f);
                color = Color.Lerp(start, end, amt);
            }
            else
            {
                Color start = Color.Yellow; // 255, 255, 0
                Color end = new Color(255, 255, 0, 0);
                float amt = MathHelper.Clamp((currentFrame - 32f) / 12f, 0f, 1f);
                color = Color.Lerp(start, end, amt);
            }

            for (int j = 0; j < Count; j++)
            {
                this[j].Update();
            }

            // Wraps 44 back to 1, so the rise restarts and stars are added again on each cycle.
            currentFrame = currentFrame % 44 + 1;
        }

        public override void Render(Vector2 offset)
        {
            base.Render(offset);

            // Half the measured size times scale centres the caption on its position; the shadow,
            // 2 px down and right, takes the caption's alpha, so both fade together.
            Vector2 fontOffset = Font.MeasureString("Level Up") / 2f * scale;
            Game1.Instance.SpriteBatch.DrawString(Font, "Level Up", new Vector2(x + 2, y + 2 + offset_y) + offset - fontOffset, new Color(0, 0, 0, (int)color.A), 0f, Vector2.Zero, scale, SpriteEffects.None, 0.1f);
            Game1.Instance.SpriteBatch.DrawString(Font, "Level Up", new Vector2(x, y + offset_y) + offset - fontOffset, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0.1f);
        }

        /// <summary>
        /// Used for the various golden stars that fly across the screen upon Level Up.
        /// </summary>
        public class LevelUpStar : MovieClip
        {
            public override int MaxFrame { get { return 44; } }
            public float vx, vy;
            private static Texture2D texture;
            public Texture2D Texture { get { if (texture == null) { texture = Game1.Instance.Content.Load<Texture2D>("graphics/levelUp_Star"); } return texture; } }
            private float scale;
            private Color color;

            public LevelUpStar(int x, int y, Color clr)
            {
                this.x = x;
                this.y = y;

                // vx is set to Random.Next(3) and is negated when a second draw returns 0.
                vx = Random.Next(3);
                if (Random.Next(3) == 0)
                {
                    vx *= -1;
                }

                vy = -10;
                scale = 0.033f;
                color = clr;
            }

            /// <summary>
            /// Moves as a projectile: vy starts at -10 and gains 0.5 per update, so it exceeds -2
            /// from the 17th update. From then on the star lightens by 2 per channel and loses 8
            /// alpha per update, clamped so the bytes cannot wrap; from 255 the alpha reaches 0
            /// after 32 such updates.
            /// </summary>
            public override void Update()
            {
                x += vx;
                y += vy;
                rotation += MathHelper.ToRadians(30);
                vy += 0.5f;
                scale += 0.004f;

                if (vy > -2)
                {
                    color.R = (byte)MathHelper.Clamp(color.R + 2, 0, 255);
                    color.G = (byte)MathHelper.Clamp(color.G + 2, 0, 255);
                    color.B = (byte)MathHelper.Clamp(color.B + 2, 0, 255);
                    color.A = (byte)MathHelper.Clamp(color.A - 8, 0, 255);
                }
            }

            public override void Render(Vector2 offset)
            {
                // The origin at the texture centre makes the rotation spin the star in place.
                Game1.Instance.SpriteBatch.Draw(Texture, Position + offset, new Rectangle(0, 0, Texture.Width, Texture.Height), color, rotation, new Vector2(Texture.Width, Texture.Height) / 2, scale, SpriteEffects.None, 0.1f);
            }
        }
    }
}
