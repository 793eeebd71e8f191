/*
 * Runs one player's board in a networked race for more than two players, extending NetworkRace
 * with a shared race clock and a placing screen. StartGame sets gameInProgress, and that flag
 * alone decides TimerActiveTest. FinishRace clears the flag, builds the finishing menu, dims the
 * board and returns the BigNetworkRaceManager to CountDown. Update runs once per frame. It saves
 * stats once after game over, passes queued letters to the manager, reports time-over, counts the
 * clock down, and then hands off to menus, state processing or GameProcess. RestartGame keeps the
 * remaining time across a restart.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
#endregion

namespace Puzzwords
{


    public class BigNetworkRace : NetworkRace
    {

        /// <summary>
        /// Ignores gameState completely: the answer is true from StartGame until FinishRace, so the
        /// clock can keep running even while this board is in GameOver.
        /// </summary>
        public override bool TimerActiveTest()
        {
            if (!gameInProgress)
                return false;

            return true;
        }
        
        public BigNetworkRace(PlayerIndex player, bool leftSide, NetworkGamer gmr)
            : base(player, leftSide, gmr)
        {

        }

        /// <summary>
        /// The only input to TimerActiveTest. StartGame sets it to true and FinishRace sets it back
        /// to false.
        /// </summary>
        bool gameInProgress = false;

        public override void StartGame()
        {
            gameInProgress = true;
            base.StartGame();
        }

        /// <summary>
        /// Hides the base Manager with a BigNetworkRaceManager view of the same manager field. The
        /// `as` cast yields null if the stored manager is of another type.
        /// </summary>
        public BigNetworkRaceManager Manager
        {
            get
            {
                return manager as BigNetworkRaceManager;
            }
            set
            {
                manager = value;
            }
        }

        public override void RestartGame()
        {
            // Seconds is read before base.RestartGame and written back afterwards, so the
            // remaining race time carries over whatever the base restart does to it.
            TimeSpan time = Seconds;
            base.RestartGame();

            // Put the shared manager back into Normal so that Update's time-over check applies
            // again.
            Manager.gameState = BigNetworkRaceManager.GameStates.Normal;
            Seconds = time;
        }

        /// <summary>
        /// Called with this board's finishing place and the top three scores. It replaces any open
        /// menu with the result menu and ends play for this board only, leaving the manager in
        /// CountDown.
        /// </summary>
        public void FinishRace(int place, RaceScore first, RaceScore second, RaceScore third)
        {
            ColorTransform darkTrans = new ColorTransform(new Vector4(.35f, .35f, .35f, 1f), Vector4.Zero);

            

            menus.Clear();
            Menu menu = new BigRaceOverMenu(this, first, second, third);
            menu.x = 165;
            menu.y = 75;
            menu.text1 = "FINISH";
            string str = place.ToString();
            // The suffix is chosen from the last decimal digit of place. For example, 2 gives "2ND
            // PLACE", 23 gives "23RD PLACE" and 4 gives "4TH PLACE".
            switch (str[str.Length - 1])
            {
                case '1':

                    // A win is counted only for first place, and only while a session exists with
                    // more than one gamer in it.
                    if (place == 1 && Networking.Instance.networkSession != null && Networking.Instance.networkSession.AllGamers.Count > 1)
                        UpdateWins();

                    menu.text2 = place + "ST PLACE";
                    break;

                case '2':
                    menu.text2 = place + "ND PLACE";
                    break;

                case '3':
                    menu.text2 = place + "RD PLACE";
                    break;

                default:
                    menu.text2 = place + "TH PLACE";
                    break;
            }
            
            menus.Add(menu);

            this.gameState = GameStates.GameOver;
            // Setting the manager's state here, together with clearing gameInProgress below, stops
            // the race clock for this board.
            Manager.gameState = BigNetworkRaceManager.GameStates.CountDown;
            gameInProgress = false;
            
            // Multiplies every colour channel except alpha by 0.35 to dim the board behind the
            // result menu.
            TintMCs(darkTrans);

            MenuItem item = new MenuItem(new Vector2(320, 575), "- Q u i t -", delegate
            {
                EndGame();

            }, menu, FontAlignment.CenterWidth);

            menu.Add(item);
        }

        
        /// <summary>
        /// The larger race handles only disconnect, player-quit and game-over menus itself. Here
        /// the Quit button always calls EndGame, because this override has no quitting path, and
        /// Retry appears only on game over. Every other menu type goes to NetworkRace.
        /// </summary>
        public override void AddMenu(MenuType mType)
        {
            ColorTransform darkTrans = new ColorTransform(new Vector4(.35f, .35f, .35f, 1f), Vector4.Zero);
            ColorTransform normalTrans = new ColorTransform(new Vector4(1f, 1f, 1f, 1f), Vector4.Zero);
            
            switch(mType)
            {
                case MenuType.Disconnect:
                    {
                        PauseGame(true);

                        Menu menu = new DisconnectMenu(this);
                        
                        gameState = GameStates.GameOver;
                        menu.font = Game1.ArialFont;
                        menu.bigFont = Game1.BigArialFont;
                        menu.x = 165;
                        menu.y = 200;

                        menu.Add(new MenuItem("- Q u i t -", delegate
                        {
                            EndGame();
                            
                        }, menu));

                        menus.Clear();
                        menus.Add(menu);

                        TintMCs(darkTrans);
                        break;
                    }

                case MenuType.TheyQuit:
                    {
                        PauseGame(true);

                        Menu menu = new Menu();
                        
                        gameState = GameStates.GameOver;
                        menu.text1 = "PLAYER";
                        menu.text2 = "QUIT";
                        menu.font = Game1.ArialFont;
                        menu.bigFont = Game1.BigArialFont;
                        menu.x = 165;
                        menu.y = 175;
                        
                        menu.Add(new MenuItem("- Q u i t -", delegate
                        {
                            EndGame();
                            
                        }, menu));

                        menus.Clear();
                        menus.Add(menu);
                        
                        TintMCs(darkTrans);
                        break;
                    }

                // Gameover and VersusOver share one menu. Retry restores normal tint before
                // RestartGame so the board is no longer dimmed.
                case MenuType.Gameover:
                case MenuType.VersusOver:
                    {
                        Menu menu = new VersusOverMenu(this);
                        menu.x = 165;
                        menu.y = 75;

                        menu.text1 = "GAME";
                        menu.text2 = "OVER";

                        menu.Add(new MenuItem("- R e t r y -", delegate
                        {
                            TintMCs(normalTrans);
                            RestartGame();
                            
                        }, menu));

                        menu.Add(new MenuItem("- Q u i t -", delegate
                        {
                            EndGame();
                            
                        }, menu));

                        menus.Clear();
                        menus.Add(menu);

                        gameState = GameStates.GameOver;
                        TintMCs(darkTrans);
                        break;
                    }

                default:
                    base.AddMenu(mType);
                    break;
            }
        }


        public override void Update()
        {
            // savedStats lets the stats be updated and saved only once per game over, however many
            // frames stay in GameOver.
            if (gameState == GameStates.GameOver && !savedStats)
            {
                UpdatePlayerStats();
                SavePlayerStats();
                savedStats = true;
            }

            // Unlike NetworkRace, the time-over check also runs in GameOver, so a finished board
            // can still report the end of race time.
            if (gameState == GameStates.Normal || gameState == GameStates.GameOver)
            {
                if (lettersToSend.Count > 0 && gameState == GameStates.Normal)
                {
                    Manager.SendLetters(this, lettersToSend);
                    lettersToSend.Clear();
                }

                // Time-over is acted on only while the manager is in Normal. Setting the manager
                // to TimeOver stops the same board from reporting it again on later frames.
                if (TimeOver() && Manager.gameState == BigNetworkRaceManager.GameStates.Normal)
                {
                    gameState = GameStates.GameOver;
                    Manager.gameState = BigNetworkRaceManager.GameStates.TimeOver;
                    return;
                }
                
            }

            if (Seconds > TimeSpan.Zero )
            {
                if (TimerActive)
                {
                    // Each Update call takes one thirtieth of a second off Seconds, so 30 calls
                    // remove one second.
                    Seconds -= TimeSpan.FromSeconds(1.0 / 30.0);
                }
            }
            

            if (menus.Count > 0)
            {
                menus.Update();
                // While a menu is open in GameOver, the frame ends here, after the menu has had
                // its input.
                if (GameState == GameStates.GameOver)
                    return;
            }
            
            if (Guide.IsVisible && !gamePaused && !NoController)
            {
                AddMenu(MenuType.Pause);
            }
            
            BlockGold.goldFrame++;
            frame++;
            
            if (rumbleTimer > 0)
            {
                Position = startPosition;
                int max = 15;
                int min = 0;
                // Shake amount falls linearly with rumbleTimer. At 35 the amount is 15, so x moves
                // by -15 to 14. At 7 the amount is 3, giving -3 to 2. Position is reset to
                // startPosition first so offsets never add up across frames.
                int amnt = (int)MathHelper.Lerp(min, max, (float)rumbleTimer / 35f);
                x += Game1.Random.Next(amnt * 2) - amnt;
                amnt = (int)MathHelper.Clamp( MathHelper.Lerp(min, max, (float)rumbleTimer / 35f), 0f, 999f);
                y += Game1.Random.Next(amnt * 2) - amnt;
                rumbleTimer--;
            }

            ProcessMovieClips();


            if (gameState != GameStates.Normal)
            {
                StateProcess();
                return;
            }

            // Replacing the buttons with an all-false array means a paused board takes no input
            // during GameProcess.
            if (gamePaused)
                keys.buttons = new bool[Input.END];
                
            GameProcess();
        }
    }
}
