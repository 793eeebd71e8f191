/*
 * Menu item that carries a NetworkGamer alongside the usual text, action and parent menu.
 */
using Microsoft.Xna.Framework.Net;

namespace Puzzwords
{
	public class ChallengeMenuItem : MenuItem
	{
		private NetworkGamer gamer;

		public ChallengeMenuItem(string tex, EXEC_FUNC exec, Menu par, NetworkGamer gamer)
			: base(tex, exec, par)
		{
			this.gamer = gamer;
		}
	}
}
