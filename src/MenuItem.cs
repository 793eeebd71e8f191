/*
 * A selectable menu line that is also an animated clip. Its action runs when the clip reaches
 * frame 20, and frames 2–3, 6–7 and so on are not drawn, so the text blinks until then. With a
 * non-zero Position it draws there using its chosen alignment; otherwise it draws centred at the
 * offset its menu passes in, scaled by the shared static scale.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Puzzwords
{
	public class MenuItem : MovieClip
	{
		public static float scale = 1f;
		public Color color;
		public EXEC_FUNC execFunc;

		public string text;

		private string description;
		public EXEC_FUNC specialRenderFunc;

		private FontAlignment specialAlignment;

		private SpriteFont Font
		{
			// Assumes the parent is a Menu; any other parent type gives a null reference here.
			get { return (parent as Menu).font; }
		}

		private Menu ParentMenu
		{
			get { if(parent is Menu) { return ((Menu) parent); } else { return null; }}
		}

		public override int MaxFrame
		{
			get
			{
				return 21;
			}
		}

		public MenuItem(Vector2 pos, string tex, EXEC_FUNC exec, Menu par, FontAlignment align)
		{
			Position = pos;
			specialAlignment = align;
			execFunc = exec;
			text = tex;
			parent = par;
			color = Color.White;
		}

		public MenuItem(string tex, EXEC_FUNC exec, Menu par)
		{
			execFunc = exec;
			text = tex;
			parent = par;
			color = Color.White;
		}

		public MenuItem(string tex, string desc, EXEC_FUNC exec, Menu par)
			: this(tex, exec, par)
		{
			description = desc;
		}

		public override void Update()
		{
			// With MaxFrame 21, frame 20 is the last step before the clip ends, so the action
			// fires once the blink finishes.
			if(currentFrame == 20)
			{
				execFunc();
			}
			base.Update();
		}

		public void Render(Vector2 offs, Color color)
		{
			if(!visible)
			{
				return;
			}
			// Only the currently selected item shows its description, in yellow at a fixed spot
			// near the bottom of the screen.
			if(description != null && description != "" && ParentMenu[ParentMenu.selectedIndex] == this)
			{
				Vector2 mes = Font.MeasureString(description);

				SpriteBatch.DrawString(Font, description, new Vector2(636,554), Color.Yellow, 0, mes / 2f, scale * 0.8f, SpriteEffects.None, 0.1f);
			}
			// currentFrame % 4 is 2 or 3 on every other pair of frames, and those frames are
			// skipped to make the text blink.
			if(currentFrame % 4 >= 2)
			{
				return;
			}


			if(specialRenderFunc != null)
			{
				specialRenderFunc();
			}
			else if(Position != Vector2.Zero)
			{
				MyDrawString(Font, text, Position, specialAlignment, color, Vector2.One, Vector2.One * 2f);
			}
			else
			{
				Font.MeasureString(text);
				MyDrawString(Font, text, offs, FontAlignment.Center, color, new Vector2(scale, scale), Vector2.One * 2f);
				base.Render(offs);
			}
		}
	}
}
