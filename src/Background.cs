/*
 * Draws a three-layer backdrop through one lazily created shared instance: a tinted gradient, a
 * tinted checker pattern that slides diagonally while scrolling is enabled, and an untinted
 * overlay on top. Update advances the scroll frame and Render draws the layers. Render must
 * therefore run inside an active SpriteBatch pass, and the first access must come after the game's
 * content manager is ready for the constructor's texture loads.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Puzzwords
{
    public class Background
    {
        /// <summary>
        /// Length of one scroll cycle in update calls; frame runs from 0 to MAXFRAME - 1 and then
        /// wraps back to 0.
        /// </summary>
        const int MAXFRAME = 400;
        Texture2D checkers, overlay, gradient;
        int frame;

        /// <summary>
        /// Selects the colour pair in Render: values 1 to 9 have their own pair, and any other
        /// value uses the default case.
        /// </summary>
        public int index;
        private static Background instance;
        public bool moving { get { return Game1.bgScroll; } }
        public static Background Instance { get { if (instance == null) { instance = new Background(); } return instance; } }

        public Background()
        {
            index = 1;
            checkers = Game1.Instance.Content.Load<Texture2D>("graphics/bg_checker");
            overlay = Game1.Instance.Content.Load<Texture2D>("graphics/bg_shadyoverlay");
            gradient = Game1.Instance.Content.Load<Texture2D>("graphics/bg_gradient");
        }

        public void Update()
        {
            // When scrolling is off the frame keeps its value, so the checkers freeze where they
            // are instead of snapping back.
            if (moving)
            {
                frame = (frame + 1) % MAXFRAME;
            }
        }

        public void Render()
        {
            SpriteBatch sb = Game1.Instance.SpriteBatch;

            Color gradientTint = Color.White;
            Color checkerTint = Color.White;
            switch (index)
            {
                case 1: gradientTint = new Color(177, 226, 170); checkerTint = new Color(000, 000, 255, 80); break;
                case 2: gradientTint = new Color(123, 176, 202); checkerTint = new Color(000, 000, 255, 80); break;
                case 3: gradientTint = new Color(177, 109, 161); checkerTint = new Color(000, 162, 255, 80); break;
                case 4: gradientTint = new Color(218, 157, 169); checkerTint = new Color(255, 000, 255, 80); break;
                case 5: gradientTint = new Color(123, 176, 202); checkerTint = new Color(000, 000, 255, 80); break;
                case 6: gradientTint = new Color(163, 155, 195); checkerTint = new Color(255, 000, 255, 80); break;
                case 7: gradientTint = new Color(118, 124, 063); checkerTint = new Color(255, 000, 000, 80); break;
                case 8: gradientTint = new Color(000, 125, 202); checkerTint = new Color(102, 000, 000, 80); break;
                case 9: gradientTint = new Color(177, 089, 098); checkerTint = new Color(032, 000, 000, 80); break;
                default: gradientTint = new Color(075, 089, 086); checkerTint = new Color(000, 000, 000, 80); break;
            }

            // Layers are drawn back to front, so the checkers land over the gradient and the
            // overlay lands over both.
            sb.Draw(gradient, Vector2.Zero, gradientTint);
            // The offset is frame / MAXFRAME of 100 pixels up and to the left, so frame 200 draws
            // at (-50, -50) and frame 399 at (-99.75, -99.75) before wrapping to 0.
            sb.Draw(checkers, new Vector2(((float)frame / MAXFRAME * -100f), ((float)frame / MAXFRAME * -100f)), checkerTint);
            Game1.Instance.SpriteBatch.Draw(overlay, Vector2.Zero, Color.White);
        }
    }
    
}
