using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Puzzwords
{
    public class Background
    {
        /// <summary>
        /// The checker layer slides 100 pixels up and left over 400 frames, then jumps back to its
        /// start.
        /// </summary>
        const int MAXFRAME = 400;
        Texture2D checkers, overlay, gradient;
        int frame;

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
            if (moving)
            {
                frame = (frame + 1) % MAXFRAME;
            }
        }

        public void Render()
        {
            SpriteBatch sb = Game1.Instance.SpriteBatch;

            Color ca = Color.White;
            Color cb = Color.White;
            // Index 1 to 9 picks a gradient tint and checker tint; any other value uses the dark
            // default.
            switch (index)
            {
                case 1: ca = new Color(177, 226, 170); cb = new Color(000, 000, 255, 80); break;
                case 2: ca = new Color(123, 176, 202); cb = new Color(000, 000, 255, 80); break;
                case 3: ca = new Color(177, 109, 161); cb = new Color(000, 162, 255, 80); break;
                case 4: ca = new Color(218, 157, 169); cb = new Color(255, 000, 255, 80); break;
                case 5: ca = new Color(123, 176, 202); cb = new Color(000, 000, 255, 80); break;
                case 6: ca = new Color(163, 155, 195); cb = new Color(255, 000, 255, 80); break;
                case 7: ca = new Color(118, 124, 063); cb = new Color(255, 000, 000, 80); break;
                case 8: ca = new Color(000, 125, 202); cb = new Color(102, 000, 000, 80); break;
                case 9: ca = new Color(177, 089, 098); cb = new Color(032, 000, 000, 80); break;
                default: ca = new Color(075, 089, 086); cb = new Color(000, 000, 000, 80); break;
            }

            sb.Draw(gradient, Vector2.Zero, ca);
            // At frame 200 the checkers sit at (-50, -50); when scrolling is off the frame stays
            // where it stopped.
            sb.Draw(checkers, new Vector2(((float)frame / MAXFRAME * -100f), ((float)frame / MAXFRAME * -100f)), cb);
            Game1.Instance.SpriteBatch.Draw(overlay, Vector2.Zero, Color.White);
        }
    }
    
}
