/*
 * A falling gold fragment. The constructor places it at one of six fixed offsets from a point and
 * gives it a random spin and velocity; Update applies motion and gravity each frame; Render draws
 * the matching texture rotated about its centre. The six textures load once and all fragments
 * share them.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Puzzwords
{
    public class GoldDebris : MovieClip
    {
        private static Texture2D[] bitmaps;
        public float vx;
        public float vy;
        public int gIndex;
        
        private float rotspeed;

        public GoldDebris(int index, Vector2 position)
        {
            this.gIndex = index;
            // Indexes 0–5 each pick a fixed offset; any other index keeps the position unchanged,
            // but Render still needs gIndex to be within 0–5.
            switch(index)
            {
                case 0: position += new Vector2(-12, -10); break;
                case 1: position += new Vector2(1, -5); break;
                case 2: position += new Vector2(-10, 4); break;
                case 3: position += new Vector2(9, -4); break;
                case 4: position += new Vector2(-1, 11); break;
                case 5: position += new Vector2(7, 10); break;
            }
            Position = position;
            // The divisor is in -15..14, with 0 replaced by 1, so rotspeed ranges from about 0.21
            // to 3.14 radians per update in either direction.
            float spinDivisor = Game1.Random.Next(30) - 15;
            if (spinDivisor == 0f)
            {
                spinDivisor = 1f;
            }
            rotspeed = 3.14f / spinDivisor;
            // vx falls in -15..14 and vy in -24..0, so a fragment starts moving level or upward.
            vx = Game1.Random.Next(30) - 15;
            vy = -Game1.Random.Next(25);

            if (bitmaps == null)
            {
                bitmaps = new Texture2D[6];
                bitmaps[0] = Game1.Instance.Content.Load<Texture2D>("graphics/goldDebris_1");
                bitmaps[1] = Game1.Instance.Content.Load<Texture2D>("graphics/goldDebris_2");
                bitmaps[2] = Game1.Instance.Content.Load<Texture2D>("graphics/goldDebris_3");
                bitmaps[3] = Game1.Instance.Content.Load<Texture2D>("graphics/goldDebris_4");
                bitmaps[4] = Game1.Instance.Content.Load<Texture2D>("graphics/goldDebris_5");
                bitmaps[5] = Game1.Instance.Content.Load<Texture2D>("graphics/goldDebris_6");
            }
        }

        public override void Update()
        {
            rotation += rotspeed;
            Position = new Vector2(Position.X + vx, Position.Y + vy);
            // Gravity is added after the move, so the first step uses the starting vy unchanged.
            vy += 1.25f;
            base.Update();
        }

        public override void Render(Vector2 offs)
        {
            var origin = new Vector2(bitmaps[gIndex].Width, bitmaps[gIndex].Height) / 2f;
            SpriteBatch.Draw(bitmaps[gIndex], Position + offs + origin,
                        new Rectangle(0, 0, bitmaps[gIndex].Width, bitmaps[gIndex].Height), Color.White, rotation, origin, 1f, SpriteEffects.None, 0.1f);
        }
    }
}
