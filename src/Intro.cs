/*
 * Plays a timed intro. A logo fades in from black, is held, then fades out through a tint, and the
 * title screen then slides down into place. The constructor starts playback, loads both images,
 * builds a one-pixel white texture for the full-screen cover and starts the music. At frame 175
 * the intro clears both trees and shows the start menu.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Puzzwords
{
    // See the MovieClip class for more details on methods you may override
    public class Intro : MovieClip
    {
        private Texture2D logoBMP, titleBMP;
		private Texture2D WhitePixel;
		public Intro() {
			play();
			
			logoBMP = Game1.Instance.Content.Load<Texture2D>("graphics/zalnorelLogo");
			titleBMP = Game1.Instance.Content.Load<Texture2D>("graphics/titleScreen");
			// A single white pixel that is stretched over the whole screen and tinted, used to
			// draw the black cover.
			WhitePixel = new Texture2D(Game1.Instance.GraphicsDevice, 1, 1, false, SurfaceFormat.Color);
			WhitePixel.SetData<Color>(new Color[] { Color.White });
			Sound.PlayMusic(true);

			



		}

		public override int MaxFrame { get { return 175; } }


        /// <summary>
        /// Called after a frame update
        /// </summary>
		public override void Update()
        {
			// Once frame 175 is reached, both trees are cleared, which removes this clip, and
			// StartMenu becomes the only menu.
			if (currentFrame >= 175) {
				Game1.Instance.scene.Clear();
				Game1.Instance.menus.Clear();
				Game1.Instance.menus.addChild(new StartMenu());
			}
            base.Update();
        }

        /// <summary>
        /// Called during rendering.
        /// </summary>
        /// <param name="offset">Offset to apply to all stage positions.</param>
        public override void Render(Vector2 offs)
        {
			if (currentFrame > 100) {
				// ease = (1 - (frame - 100) / 75)². Frame 100 gives 1, an offset of -720 with the
				// title fully above the screen; frame 175 gives 0, fully in place.
				float ease = -(currentFrame-100) / 75f;
				ease++;
				ease *= ease;
				Vector2 titleOffset = Vector2.Zero + new Vector2(0, -720) * ease;
				SpriteBatch.Draw( Menu.TitleScreen, titleOffset, Color.White );
			} else if(currentFrame < 30) {
				// The cover goes from opaque black at frame 0 to half-transparent at frame 15 and
				// transparent by frame 30.
				Color blackCover = Color.Lerp(Color.Black, Color.Transparent, (float)currentFrame / 30);
				SpriteBatch.Draw( logoBMP, new Vector2( 323, 267 ), Color.White );
				SpriteBatch.Draw( WhitePixel, new Rectangle( 0, 0, 1280, 720 ), blackCover );
			} else if (currentFrame <= 70) {
				SpriteBatch.Draw( logoBMP, new Vector2( 323, 267 ), Color.White );
			} else if (currentFrame > 70) {
				// From frame 71 to 100, the logo's tint moves from white towards a blue colour
				// with zero alpha.
				Color whiteFlash = Color.Lerp(Color.White, new Color(0.1f, 0.1f, 1, 0), ((float)currentFrame - 70) / 30);
				SpriteBatch.Draw( logoBMP, new Vector2( 323, 267 ), whiteFlash);
			}
        }
    }
}
