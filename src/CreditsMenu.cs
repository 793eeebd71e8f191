/*
 * Scrolls a credits image through a fixed window drawn over the title screen, then returns to the
 * options menu. Update advances the scroll and calls back_Func once the image has passed, and
 * Render crops the texture at the current scroll position.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Storage;

namespace Puzzwords
{
    public class CreditsMenu : Menu
    {
        Texture2D credits;
        Vector2 offset;

        public CreditsMenu()
        {
            // Starting at -287, one window height above the image, the credits enter from the
            // bottom of the window instead of appearing already in view.
            offset = new Vector2(0, -287);
            font = Game1.MenuFont;
            bigFont = Game1.MenuBigFont;
            credits = Game1.Instance.Content.Load<Texture2D>("graphics/credits");

            back_Func = delegate
            {
                Game1.Instance.menus.Clear();
                Menu optionsMenu = new OptionsMenu();
                Game1.Instance.menus.addChild(optionsMenu);
                // Index 5 returns the selection to the options entry that opened the credits.
                optionsMenu.selectedIndex = 5;
            };
        }

        public override void Update()
        {
            // At 0.85 pixels a frame, a 1000-pixel image takes about (1000 + 287) / 0.85, roughly
            // 1514 frames, before back_Func fires.
            offset.Y += 0.85f;

            if (offset.Y > credits.Height)
            {
                back_Func();
            }

            base.Update();
        }

        public override void Render(Vector2 offs)
        {
            Rectangle dest = new Rectangle(379, 236, 525, 287);
            // The cast drops the fraction, so the source row moves in whole pixels even though
            // offset.Y grows by 0.85 each frame.
            Rectangle src = new Rectangle(0, (int)offset.Y, 525, 287);
            SpriteBatch.Draw(Menu.TitleScreen, Vector2.Zero, Color.White);
            SpriteBatch.Draw(credits, dest, src, Color.White);
        }
    }
}
