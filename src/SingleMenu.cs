/*
 * Builds the single-player mode list, where each item tears down the current menus and scene and
 * starts a game for player 0's controller at the same board position. When the game runs as a
 * trial, the timed and marathon items are drawn in a muted color and open an unlock screen
 * instead. That screen's accept callback starts the mode, and its back callback reopens this menu.
 * The CPU race item first shows an AI options menu and starts the race from that menu's callback.
 * Back returns to the main menu.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

namespace Puzzwords
{
    public class SingleMenu : Menu
    {
        bool isTrial = false;

        public SingleMenu()
        {
            Color menuItemOffColor = new Color(155, 99, 44);

            this.text1 = "SINGLE PLAYER";
            Position = new Vector2(640f, 300f);

            // Arcade mode starts directly in both trial and full builds, and its game object goes
            // into the scene.
            MenuItem item = new MenuItem("- A r c a d e   M o d e -", "Reach the next level before running out of pieces!", delegate
            {
                Game1.Instance.menus.ClearAll();
                Game1.Instance.scene.ClearAll();
                Game1.Instance.scene.addChild(new ArcadePuzzle(new Vector2(476, 111), Players.Instance[0].input.playerIndex));
                Game1.Instance.GameState = GameState.GameStarted;
            }, this);
            base.Add(item);

            // Trial status is read once here, so the item set is fixed for the life of this menu;
            // a purchase made later shows up only when a new SingleMenu is built, as the unlock
            // screen's back callback does.
            if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
            {
                item = new MenuItem("- T i m e d   M o d e -", "Get the highest score within 5 minutes!", delegate
                {
                    Game1.Instance.scene.ClearAll();
                    Game1.Instance.menus.ClearAll();
                    // The two false flags select the plain locked background with a Back item on
                    // the unlock screen; the first callback runs once that screen sees the full
                    // version, the second on Back.
                    Game1.Instance.menus.Add(new UnlockGameMenu(false, false, delegate {
                        Game1.Instance.menus.ClearAll();
                        Game1.Instance.scene.ClearAll();
                        Game1.Instance.menus.Add(new TimedMode(new Vector2(476, 111), Players.Instance[0].input.playerIndex));
                        Game1.Instance.GameState = GameState.GameStarted;
                    }, delegate
                    {
                        Game1.Instance.menus.Clear();
                        Game1.Instance.menus.Add(new SingleMenu());
                    }));
                }, this);
                // The muted brown marks the modes that are locked in the trial.
                item.color = menuItemOffColor;
                base.Add(item);

                item = new MenuItem("- M a r a t h o n   M o d e -", "Play without time/piece limits!", delegate
                {
                    Game1.Instance.menus.ClearAll();
                    Game1.Instance.scene.ClearAll();
                    Game1.Instance.menus.Add(new UnlockGameMenu(false, false, delegate
                    {
                        Game1.Instance.scene.ClearAll();
                        Game1.Instance.menus.ClearAll();
                        Game1.Instance.menus.Add(new Puzzle(new Vector2(476, 111), Players.Instance[0].input.playerIndex));
                        Game1.Instance.GameState = GameState.GameStarted;
                    }, delegate
                    {
                        Game1.Instance.menus.Clear();
                        Game1.Instance.menus.Add(new SingleMenu());
                    }));
                }, this);
                item.color = menuItemOffColor;
                base.Add(item);
            }
            else
            {
                // In the full version both modes start at once, with no unlock step.
                item = new MenuItem("- T i m e d   M o d e -", "Get the highest score within 5 minutes!", delegate
                {
                    Game1.Instance.menus.ClearAll();
                    Game1.Instance.scene.ClearAll();
                    Game1.Instance.scene.addChild(new TimedMode(new Vector2(476, 111), Players.Instance[0].input.playerIndex));
                    Game1.Instance.GameState = GameState.GameStarted;
                }, this);
                base.Add(item);

                item = new MenuItem("- M a r a t h o n   M o d e -", "Play without time/piece limits!", delegate
                {
                    Game1.Instance.menus.ClearAll();
                    Game1.Instance.scene.ClearAll();
                    Game1.Instance.scene.addChild(new Puzzle(new Vector2(476, 111), Players.Instance[0].input.playerIndex));
                    Game1.Instance.GameState = GameState.GameStarted;
                }, this);
                base.Add(item);
            }
            
            item = new MenuItem("- C P U   R a c e   M o d e -", "Compete against the AI in a versus match!", delegate
            {
                Game1.Instance.menus.ClearAll();
                Game1.Instance.scene.ClearAll();
                // More than two players only produces a console message; the race still pairs
                // player 0 with the AI.
                if (Players.Instance.Count > 2)
                    System.Console.WriteLine("Why so many players??");
                Game1.Instance.menus.Add(new RaceAIOptionsMenu(delegate
                    {
                        Game1.Instance.menus.ClearAll();
                        Game1.Instance.scene.ClearAll();
                        // Player 0's race gets the true flag and is paired with an AI opponent in
                        // place of a second human.
                        Game1.Instance.scene.addChild(new VersusRaceManager(new VersusRace(Players.Instance[0].input.playerIndex, true),
                            new VersusRaceAI()));
                        Game1.Instance.GameState = GameState.GameStarted;
                    }));
            }, this);
            base.Add(item);


            back_Func = delegate
            {
                Game1.Instance.menus.ClearAll();
                Game1.Instance.menus.addChild(new MainMenu());
            };

            isTrial = Guide.IsTrialMode;
        }
    }
}
