/*
 * Draws bomb tiles. BombSmall and BombBig each load their own texture into a static field on first
 * render and pass it to Bomb.Render. Bomb.Render brightens the sprite through the tint effect as
 * currentFrame advances and draws nothing after frame 13. The shared SpriteBatch must be begun on
 * entry and is left begun without the effect.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Puzzwords
{
    public class BombSmall
    {

        public static Texture2D bitmap;

        public static void Render(Block parent, Vector2 position)
        {
            if (bitmap == null)
            {
                bitmap = Game1.Instance.Content.Load<Texture2D>("graphics/bomb_sml");
            }
            Bomb.Render(bitmap, parent, position);
        }
    }

    public class BombBig
    {

        public static Texture2D bitmap;

        public static void Render(Block parent, Vector2 position)
        {
            if (BombBig.bitmap == null)
            {
                bitmap = Game1.Instance.Content.Load<Texture2D>("graphics/bomb_big");
            }
            Bomb.Render(bitmap, parent, position);
        }
    }

    public abstract class Bomb
    {

        public static void Render(Texture2D bitmap, Block parent, Vector2 position)
        {
            var sb = Game1.Instance.SpriteBatch;
            var Letter = parent.Letter;
            var value = parent.value;
            var updateFrame = parent.currentFrame;

            Vector2 scale = Vector2.One;

            Vector4 m = Vector4.One;
            Vector4 o = Vector4.Zero;
            // From frame 14 on it returns before touching the batch, so the caller's batch stays
            // as it was.
            if (updateFrame > 13)
            {
                return;
            }
            // From frame 2 the added offset climbs from (0.25,0.125,0,0) to (1,0.75,0,0) at frame
            // 12; frame 7 gives (0.625,0.4375,0,0). Frames 0 and 1 add no offset of their own.
            if (updateFrame >= 2)
            {
                Vector4 a = new Vector4(0.25f, 0.125f, 0f, 0f);
                Vector4 b = new Vector4(1f, 0.75f, 0f, 0f);
                float u = (MathHelper.Clamp((((float)updateFrame) - 2f) / 10f, 0f, 1f));
                o = Vector4.Lerp(a, b, u);
            }
            sb.End();
            var effect = Game1.Instance.tintEffect;
            effect.Parameters["Multiplier"].SetValue(m * parent.colorTransform.multiplier);
            effect.Parameters["Offset"].SetValue(o + parent.colorTransform.offset);
            sb.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, effect);


            Vector2 origin = new Vector2(bitmap.Width, bitmap.Height) / 2f;
            sb.Draw(bitmap, position + origin,
                        new Rectangle(0, 0, bitmap.Width, bitmap.Height), Color.White, 0f, origin, scale, SpriteEffects.None, 0.1f);

            Game1.Instance.SpriteBatch.End();
            Game1.Instance.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
        }
    }
}
