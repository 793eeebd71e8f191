/*
 * Waits for a second gamepad to join before a two-player mode starts. Update polls the other pads
 * directly and adds the first one that presses Start as a new player. The one menu item, once
 * chosen, clears the menus and runs the callback passed in, but only when more than one player
 * exists. Player 0's B or Back returns to the main menu.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

namespace Puzzwords
{
    public class AddPlayerMenu : Menu
    {
        EXEC_FUNC func;
        public AddPlayerMenu(EXEC_FUNC func)
        {
            this.func = func;

            x = 640f;
            y = 400f;
            this.text1 = "";

            MenuItem item = new MenuItem("Press Start on P2 controller", HitStart, this);
            base.Add(item);

            back_Func = delegate
            {
                Game1.Instance.menus.ClearAll();
                Game1.Instance.menus.addChild(new MainMenu());
                (Game1.Instance.menus[1] as Menu).selectedIndex = 1;
            };
        }

        void HitStart()
        {
            // With only player 0 registered, choosing the item does nothing, so the callback never
            // runs without a second player.
            if (Players.Instance.Count > 1)
            {
                Game1.Instance.menus.ClearAll();
                func.Invoke();
            }
        }

        public override void Update()
        {
            if (Players.Instance[0].input.buttons[Input.B] || Players.Instance[0].input.buttons[Input.BACK])
            {
                back_Func.Invoke();
                return;
            }
            // Each of the four pad slots except player 0's is checked; selectionMade keeps a held
            // Start from adding the same pad again on later frames.
            for (int i = 0; i < 4; i++)
                if (i != (int)Players.Instance[0].input.playerIndex)
                {
                    GamePadState state = GamePad.GetState((PlayerIndex)i);
                    if (state.Buttons.Start == ButtonState.Pressed)
                    {
                        if (selectionMade)
                            break;
                        Players.Instance.AddPlayer(new Player((PlayerIndex)i));
                        SelectedItem.play();
                        Sound.Play(Sounds.MenuSelect);
                        selectionMade = true;
                        break;
                    }
                }
            // Player 0's A flag is cleared before base.Update runs, so that pad's A press is not
            // seen there.
            Players.Instance[0].input.buttons[Input.A] = false;
            base.Update();
        }
    }
}
