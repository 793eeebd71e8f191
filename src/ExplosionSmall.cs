/*
 * Sets an explosion's scale per frame: it pops to 0.35 and then 0.6 on frames 1 and 2, then
 * shrinks from 0.75 toward 0.15.
 */
using Microsoft.Xna.Framework;

namespace Puzzwords
{
    public class ExplosionSmall : Explosion
    {
        public ExplosionSmall(Vector2 position)
        {
            x = position.X;
            y = position.Y;
        }

        public override void Update()
        {
            if (currentFrame == 1)
            {
                scale = new Vector2(.35f, .35f);
            }
            else if (currentFrame == 2)
            {
                scale = new Vector2(.6f, .6f);
            }
            else
            {
                float maxScale = 0.75f;
                float minScale = 0.15f;
                // Unclamped: frame 3 gives 0.75, frame 9 about 0.47 and frame 16 gives 0.15.
                float lerped = MathHelper.Lerp(maxScale, minScale, ((float)currentFrame - 3f) / (16f - 3f));
                scale = new Vector2(lerped, lerped);
            }
            base.Update();
        }
    }
}
