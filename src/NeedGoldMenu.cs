/*
 * Tells the player that online features need a profile signed into Xbox Live Gold, drawn over the
 * title screen, with one Return item.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Puzzwords
{
	public class NeedGoldMenu : Menu
	{
		public NeedGoldMenu()
		{
			back_Func = delegate()
			{
				Game1.Instance.menus.Clear();
				Game1.Instance.menus.Add(new MainMenu());
			};
			// The Return item reuses back_Func, so choosing it and pressing back both rebuild
			// MainMenu; back_Func must be assigned before this line.
			base.Add(new MenuItem(new Vector2(640, 450), "- Return -", back_Func, this, FontAlignment.CenterWidth));
		}

		public override void Render(Vector2 offs)
		{
			SpriteBatch.Draw(Menu.titleScreen, Vector2.Zero, Color.White);
			MovieClip.MyDrawString(bigFont, "XBOX LIVE", new Vector2(640, 240), FontAlignment.CenterWidth, Color.White);
			MovieClip.MyDrawString(font, "Active player must be signed into a profile", new Vector2(640, 330), FontAlignment.CenterWidth, Color.White);
			MovieClip.MyDrawString(font, "with XBOX LIVE Gold Membership", new Vector2(640, 360), FontAlignment.CenterWidth, Color.White);
			MovieClip.MyDrawString(font, "to access online features", new Vector2(640, 390), FontAlignment.CenterWidth, Color.White);
			base.Render(offs);
		}
	}
}
