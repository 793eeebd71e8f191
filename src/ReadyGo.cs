/*
 * Shows a READY then GO banner over 60 frames. READY slides down from 180 pixels above Position
 * during frames 16 to 26 and stays until frame 41. GO shows steadily for frames 42 to 51 and then
 * blinks. Both words are centred on their measured size and drawn at 0.5 by 0.7 scale.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Puzzwords
{
    // See the MovieClip class for more details on methods you may override
    public class ReadyGo : MovieClip
    {
		/// <summary>
		/// The field is shared by all instances and reassigned by each constructor call.
		/// </summary>
		static SpriteFont font;
		int offs_y;

        public override int MaxFrame{ get { return 60; } }

        public ReadyGo()
        {
			font = Game1.BigArialFont;
			offs_y = -180;
            play();
        }

        /// <summary>
        /// Called after a frame update
        /// </summary>
        public override void Update()
        {
			if (currentFrame >= 16 && currentFrame <= 26) {
				
				float start = -180f;
				float end = 0f;
				// Frame 21 gives -90. The int cast truncates each step toward zero.
				offs_y = (int)MathHelper.Lerp( start, end, ((float)currentFrame - 16) / 10);
			}

            base.Update();
        }

        /// <summary>
        /// Called during rendering.
        /// </summary>
        /// <param name="offset">Offset to apply to all stage positions.</param>
        public override void Render(Vector2 offs)
        {
			Vector2 goSize = font.MeasureString( "GO" );
			Vector2 readySize = font.MeasureString( "READY" );
			goSize /= 2;
			readySize /= 2;
			if (currentFrame >= 52) {
				// From frame 52, GO is drawn only on frames 53 and 57, leaving three blank frames
				// between flashes.
				if (currentFrame % 4 == 1)
					SpriteBatch.DrawString( font, "GO", new Vector2( 0, offs_y ) + Position + offs, Color.White, 0, goSize, new Vector2( 0.5f, 0.7f ), SpriteEffects.None, 0.1f );
			} else if (currentFrame >= 42) {
				SpriteBatch.DrawString( font, "GO", new Vector2(0, offs_y)+Position+offs, Color.White, 0,goSize, new Vector2( 0.5f, 0.7f ), SpriteEffects.None, 0.1f );
			} else if (currentFrame >= 16) {
				SpriteBatch.DrawString( font, "READY", new Vector2( 0, offs_y ) + Position + offs, Color.White, 0, readySize, new Vector2( 0.5f, 0.7f ), SpriteEffects.None, 0.1f );
			}
        }
    }
}
