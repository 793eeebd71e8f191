/*
 * Lists the versus options: a local race and an online entry that opens the network menu. The
 * local race first waits for a second pad, then shows race options, then starts two human races
 * managed together. Back returns to the main menu.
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
    public class VersusMenu : Menu
    {
        public VersusMenu()
        {
            this.text1 = "VERSUS MENU";
            Position = new Vector2(640f, 300f);

            // vrfunc reads Players.Instance[1]; AddPlayerMenu invokes it only once more than one
            // player is registered.
            EXEC_FUNC vrfunc = delegate
            {
                Game1.Instance.menus.ClearAll();
                Game1.Instance.scene.ClearAll();
                Game1.Instance.menus.Add(new RaceOptionsMenu(
                    delegate
                    {
                        Game1.Instance.menus.ClearAll();
                        Game1.Instance.scene.ClearAll();
                        // Player 0's race gets the true flag and player 1's the false one,
                        // matching the flag the CPU race gives player 0.
                        Game1.Instance.scene.addChild(new VersusRaceManager(
            new VersusRace(Players.Instance[0].input.playerIndex, true)
            , new VersusRace(Players.Instance[1].input.playerIndex, false)));
                        Game1.Instance.GameState = GameState.GameStarted;
                    }));
            };

            MenuItem item;
            item = new MenuItem("- R a c e   M o d e -", delegate
            {
                Game1.Instance.menus.ClearAll();
                Game1.Instance.scene.ClearAll();
                // The race is not started here; AddPlayerMenu runs vrfunc after a second pad
                // joins.
                Game1.Instance.menus.Add(new AddPlayerMenu(vrfunc));
            }, this);
            base.Add(item);

            item = new MenuItem("- X B O X   L I V E -", delegate
            {
                Game1.Instance.menus.ClearAll();
                Game1.Instance.scene.ClearAll();
                Game1.Instance.menus.Add(new NetworkMenu());
            }, this);
            base.Add(item);

            back_Func = delegate
            {
                Game1.Instance.menus.ClearAll();
                Game1.Instance.menus.addChild(new MainMenu());
            };
        }
    }
}
