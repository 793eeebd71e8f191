/*
 * Plays the tutorial clip full-screen and leaves through back_Func once the clip stops, or on any
 * button after frame 40, so early presses can't skip it.
 */
using Microsoft.Xna.Framework;

namespace Puzzwords
{
	public class TutorialMenu : Menu
	{
		private MovieClip tut;

		public TutorialMenu(PlayerIndex player)
			: base(player)
		{
			tut = new Tutorial();
		}

		public override void Update()
		{
			Input input = Players.Instance.GetPlayer(player).input;
			if((input.AnyButton > 0 && tut.currentFrame > 40) || tut.stopped)
			{
				back_Func();
			}
			tut.Update();
		}

		public override void Render(Vector2 offs)
		{
			tut.Render(offs);
		}
	}
}
