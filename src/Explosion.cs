/*
 * Animates a spinning, tinted explosion sprite over a fixed frame count. Update works out a colour
 * multiplier and offset for the current frame and a rotation of 10 degrees per frame. Render then
 * draws the shared texture through the game's tint effect, combining those values with the clip's
 * own colour transform. ExplosionBig places the sprite at a given position and applies its own
 * scale curve before running the base Update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Puzzwords
{
    public abstract class Explosion : MovieClip
    {
		protected Vector2 scale;
        /// <summary>
        /// Tint values for the effect's Multiplier and Offset parameters. They start as identity,
        /// multiplying by one and adding zero, until Update replaces them.
        /// </summary>
        Vector4 mult = Vector4.One;
        Vector4 offs = Vector4.Zero;

		#region bitmap property
		/// <summary>
		/// One texture is shared by every explosion and is loaded on the first read of Bitmap.
		/// </summary>
		private static Texture2D bitmap;
		public Texture2D Bitmap
		{
			get { 
				if( bitmap == null )
					bitmap = Game1.Instance.Content.Load<Texture2D>("graphics/explosion");
				return bitmap;
			}
		}
		#endregion

		public override int MaxFrame { get { return 16; } }

		public Explosion()
		{
			rotation = 0;
			scale = Vector2.One;
			play();
		}
		public override void Update()
		{
			// Frame 1 adds 1 to each colour channel's offset while leaving alpha's offset at 0.
			if( currentFrame == 1)
			{
				mult = Vector4.One;
				offs = new Vector4(1, 1, 1, 0);
			}
			else if( currentFrame < 16 )
			{
				Vector4 startMult = new Vector4(1,1,1, 1);
				Vector4 startOffs = new Vector4(0.5f, 0.5f, 0.5f, 0);
				Vector4 endMult = new Vector4(1, 0.25f, 0.25f, 1);
				Vector4 endOffs = new Vector4(0, 0,0,0);
				// For frames 2 to 15, t = (frame - 2) / 14. At frame 9, t = 0.5, which gives mult
				// (1, 0.625, 0.625, 1) and offs (0.25, 0.25, 0.25, 0).
				mult = Vector4.Lerp( startMult, endMult, ((float)currentFrame-2) / 14 );
				offs = Vector4.Lerp( startOffs, endOffs, ((float)currentFrame-2) / 14 );
			}
			this.rotation = MathHelper.ToRadians((float)(currentFrame*10));
			base.Update();
		}
		public override void Render(Vector2 offset)
        {
            Effect effect = Game1.Instance.tintEffect;

            // The open batch is ended so this sprite can be drawn with the tint effect. A plain
            // batch is begun again afterwards so later drawing continues as before.
            SpriteBatch.End();
            effect.Parameters["Multiplier"].SetValue(mult * colorTransform.multiplier);
            effect.Parameters["Offset"].SetValue(offs + colorTransform.offset);
            SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, effect);
			// The origin is the texture centre, so rotation and scale pivot there; the centre is
			// drawn 14 pixels right of and below Position.
			Vector2 origin = new Vector2((float)Bitmap.Width, (float)Bitmap.Height) / 2;
			SpriteBatch.Draw(Bitmap, Position+new Vector2(14,14)+offset, new Rectangle(0,0,Bitmap.Width, Bitmap.Height), Color.White, rotation, origin, scale, SpriteEffects.None, 0.1f);

            SpriteBatch.End();
            SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
			base.Render(offset);
        }
    }
	public class ExplosionBig : Explosion
	{
		public ExplosionBig( Vector2 position ) : base()
		{
			x = position.X;
			y = position.Y;
		}

		public override void Update()
		{
			// The scale jumps from 0.35 to 0.9, then shrinks from 1.10 at frame 3 to 0.15 at frame
			// 16. Frame 9 gives 1.10 - 0.95 × 6/13, about 0.66.
			if( currentFrame == 1 ) {
				scale = new Vector2( 0.35f, 0.35f );
			}
			else if( currentFrame == 2 ) {
				this.scale = new Vector2( 0.9f, 0.9f );
			} else {
				float start = 1.10f;
				float end = 0.15f;
				float lerped = MathHelper.Lerp( start, end, ((float)this.currentFrame - 3) / 13 );
				this.scale = new Vector2( lerped, lerped );
			}
			base.Update();
		}
	}
}
