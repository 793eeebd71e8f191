/*
 * Drives one player's board in a networked versus race on top of VersusRace, adding network-aware
 * menus, win counting and a path for boards without a local controller. A board with NoController
 * takes its button presses from currInput, which GameProcess consumes once per call. For such a
 * board, StateProcess holds it in AddPieceDelay instead of running the base step. Update runs once
 * per frame: it sends queued letters through the NetworkRaceManager, ends the game on time-over,
 * declares a win at the rule's score target and opens the result menu. Then it runs the timer,
 * menus, shake effect and either game or state processing.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
#endregion

namespace Puzzwords
{
    public class NetworkRace :  VersusRace
    {
        /// <summary>
        /// True only when a session exists and allows more than two gamers. For example, MaxGamers
        /// 2 counts as a head-to-head race and 4 counts as a big race. This decides both whether
        /// the gamertag is drawn and how Quit behaves.
        /// </summary>
        public bool isBigRace
        {
            get
            {
                if (Networking.Instance.networkSession == null)
                    return false;

                if (Networking.Instance.networkSession.MaxGamers <= 2)
                    return false;

                
                return true;
            }
        }


        
        /// <summary>
        /// The clock is stopped during GetReady, GameOvering and GameOver, and runs in every other
        /// state.
        /// </summary>
        public override bool TimerActiveTest()
        {
            if (gameState == GameStates.GetReady)
                return false;

            if (gameState == GameStates.GameOvering)
                return false;

            if (gameState == GameStates.GameOver)
                return false;
            
            return true;
        }

        /// <summary>
        /// Only player and side go to VersusRace. The NetworkGamer is kept for drawing its gamertag
        /// under the board.
        /// </summary>
        public NetworkRace(PlayerIndex player, bool leftSide, NetworkGamer gmr)
            : base(player, leftSide)
        {
            blocksDropped = new List<Block>();
            currInput = new Input();
            prevInput = new Input();
            gamer = gmr;

            Game1.Instance.SetPresence((GamerPresenceMode)6);

           
        }

        /// <summary>
        /// Exposes the base manager field as a NetworkRaceManager. The `as` cast returns null if
        /// the manager stored there is of another type.
        /// </summary>
        public NetworkRaceManager Manager
        {
            get 
            { 
                return manager as NetworkRaceManager; 
            }
            set
            { 
                manager = value; 
            }
        }
        
        /// <summary>
        /// Set to true by AddPiece and by LayPiece respectively. Of the two, only pieceLaid is
        /// reset here, in RestartGame.
        /// </summary>
        public bool pieceSpawned = false;
        public bool pieceLaid = false;
        public override void LayPiece()
        {
            base.LayPiece();
            pieceLaid = true;
        }

        /// <summary>
        /// In GameProcess, currInput is consumed and replaced by an empty Input on every call for a
        /// board without a controller. RestartGame resets both inputs to empty.
        /// </summary>
        public Input prevInput;
        public Input currInput;
        /// <summary>
        /// Set by a Quit choice in a two-player race in place of ending the session. It is cleared
        /// together with doQuitAck in RestartGame.
        /// </summary>
        public bool quitting = false;
        public bool doQuitAck = false;
        

        NetworkGamer gamer;



        public override void EndGame()
        {
            // The session is closed before the base EndGame runs.
            Networking.Instance.CloseSession();
            base.EndGame();
        }
        

        /// <summary>
        /// Network flags and inputs are cleared before the base restart. Afterwards the manager is
        /// put into Restart.
        /// </summary>
        public override void RestartGame()
        {
            pieceLaid = false;
            prevInput = new Input();
            currInput = new Input();
            quitting = false;
            doQuitAck = false;

            base.RestartGame();

            Manager.gameState = NetworkRaceManager.GameStates.Restart;
        }
        

        public override void DrawUI(Vector2 offs)
        {
            base.DrawUI(offs);

            // Big races skip the gamertag. Otherwise it is drawn in yellow, centred at x 315 for
            // the left board or x 970 for the right, at y 618.
            if (isBigRace)
                return;

            MovieClip.MyDrawString(Font, gamer.Gamertag,
                leftSide ? new Vector2(315, 618) : new Vector2(970, 618),
                FontAlignment.CenterWidth, Color.Yellow);
        }

        public List<Block> blocksDropped = new List<Block>();
        /// <summary>
        /// When letters are waiting in DropLetters, this call drops them, keeps the resulting
        /// blocks in blocksDropped and empties the queue. The base delay runs only when nothing is
        /// queued.
        /// </summary>
        protected override void AddPieceDelay()
        {


            if (DropLetters.Count > 0)
            {
                blocksDropped = DoDropLetters();
                DropLetters.Clear();
            }
            else
            {
                base.AddPieceDelay();
            }
        }

        public void UpdateWins()
        {
            // The log line shows the all-time win count from before this increment.
            Console.WriteLine("NEW WIN: " + Game1.PlayerStats.AllTime.wins.score);
            // All-time, monthly and weekly win counts each go up by one and are stamped with the
            // current time.
            Game1.PlayerStats.AllTime.wins.score++;
            Game1.PlayerStats.AllTime.wins.date = DateTime.Now;

            Game1.PlayerStats.ThisMonth.wins.score++;
            Game1.PlayerStats.ThisMonth.wins.date = DateTime.Now;

            Game1.PlayerStats.ThisWeek.wins.score++;
            Game1.PlayerStats.ThisWeek.wins.date = DateTime.Now;
        }

        /// <summary>
        /// Applies one colour transform to every clip of the current piece and to every block in
        /// all columns, from row -2 up to MAX_PY - 1, so the two negative rows are covered too.
        /// </summary>
        public void TintMCs(ColorTransform trans)
        {
            if (currPiece != null)
                foreach (MovieClip mc in currPiece)
                    mc.colorTransform = trans;

            for (int x = 0; x < MAX_PX; x++)
            {
                for (int y = -2; y < MAX_PY; y++)
                {
                    Block blk = GetBlock(x, y);
                    if (blk != null)
                        blk.colorTransform = trans;
                }
            }
        }

        public override void AddMenu(MenuType mType)
        {
            ColorTransform darkTrans = new ColorTransform(new Vector4(.35f, .35f, .35f, 1f), Vector4.Zero);
            ColorTransform normalTrans = new ColorTransform(new Vector4(1f, 1f, 1f, 1f), Vector4.Zero);

            switch (mType)
            {
                case MenuType.VersusOver:
                    {
                        Menu menu = new VersusOverMenu(this);
                        menu.x = 165;
                        menu.y = 75;

                        // A draw shows only "DRAW". Otherwise the menu reads "YOU WIN!" or "YOU
                        // LOSE", and a win is added to the stats only when this board has a local
                        // controller.
                        if (raceState == RaceState.Draw)
                        {
                            menu.text1 = "DRAW";
                        }
                        else
                        {
                            menu.text1 = "YOU";
                            if (raceState == RaceState.Win)
                            {
                                if(!NoController)
                                    UpdateWins();
                                
                                menu.text2 = "WIN!";
                            }
                            else
                            {
                                menu.text2 = "LOSE";
                            }
                        }

                        // Menu items are added only for a board with a local controller.
                        if (!NoController)
                        {                           
                            menu.Add(new MenuItem("- R e m a t c h -", delegate
                            {
                                // Rematch sets the flag and clears selectionMade, so the menu can
                                // still take another choice while the rematch is arranged.
                                this.rematch = true;
                                menu.selectionMade = false;                             
                            }, menu));

                            menu.Add(new MenuItem("- Q u i t -", delegate
                            {
                                // In a two-player race, Quit only sets quitting and leaves the
                                // session open. A big race ends the game straight away.
                                if (!isBigRace)
                                {
                                    quitting = true;
                                    return;
                                }

                                EndGame();
                            }, menu));
                        }

                        menus.Clear();
                        menus.Add(menu);
                        gameState = GameStates.GameOver;

                        TintMCs(darkTrans);
                        break;
                    }
               
                case MenuType.Pause:
                    {
                        PauseGame(true);

                        Menu menu = new Menu();
                        menu.font = Game1.ArialFont;
                        menu.bigFont = Game1.BigArialFont;
                        menu.x = 175;
                        menu.y = 200;
                        menu.text1 = "PAUSED";
                        // Resuming unpauses, restores normal tint and closes the menu. It also
                        // resets key repeat: currDelay gets INIT_REPEATDELAY and repeatDelay then
                        // drops by one.
                        menu.back_Func = delegate
                        {
                            PauseGame(false);
                            TintMCs(normalTrans);
                            menus.Clear();
                            repeatDelay = INIT_REPEATDELAY;
                            currDelay = repeatDelay--;
                        };
                        // The start button, the back action and the Resume item all share this one
                        // handler.
                        menu.start_Func = menu.back_Func;

                        menu.Add(new MenuItem("- R e s u m e -", menu.back_Func, menu));
                        menu.Add(new MenuItem("- Q u i t -", delegate
                        {
                            TintMCs(darkTrans);

                            if (!isBigRace)
                            {
                                quitting = true;
                                return;
                            }

                            EndGame();
                        }, menu));

                        menus.Clear();
                        menus.Add(menu);

                        TintMCs(darkTrans);
                        break;
                    }

                // A disconnect or a player quitting pauses the board and ends its game. Without a
                // local controller, the menu has no item to choose.
                case MenuType.Disconnect:
                    {
                        PauseGame(true);

                        Menu menu = new DisconnectMenu(this);
                        
                        gameState = GameStates.GameOver;
                        menu.font = Game1.ArialFont;
                        menu.bigFont = Game1.BigArialFont;
                        menu.x = 165;
                        menu.y = 200;                       

                        if (!NoController)
                        {
                            menu.Add(new MenuItem("- Q u i t -", delegate
                            {
                                EndGame();
                                
                            }, menu));
                        }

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

                        if (!NoController)
                        {
                            menu.Add(new MenuItem("- Q u i t -", delegate
                            {
                                EndGame();
                                
                            }, menu));
                        }

                        menus.Clear();
                        menus.Add(menu);


                        TintMCs(darkTrans);
                        break;
                    }

                // Game over offers Quit only. Retry is left out here.
                case MenuType.Gameover:
                    {
                        Menu menu = new VersusOverMenu(this);
                        menu.x = 165;
                        menu.y = 75;

                        menu.text1 = "GAME";
                        menu.text2 = "OVER";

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

        /// <summary>
        /// A board with no local controller is driven from currInput. Each call reads that Input
        /// once and replaces it with an empty one, so each press acts once. fallDelay is held at
        /// INIT_FALLDELAY on each call. Boards with a controller use VersusRace's processing.
        /// </summary>
        protected override void GameProcess()
        {
            if (NoController)
            {

                fallDelay = INIT_FALLDELAY;
                Input pInput = currInput;
                currInput = new Input();

                // B cycles with CyclePieces2. Otherwise A or UP cycles with CyclePieces. Only one
                // kind of cycle happens per call.
                if (pInput.buttons[Input.B])
                {
                    currPiece.CyclePieces2(this);
                } 
                else if (pInput.buttons[Input.A] || pInput.buttons[Input.UP])
                {
                    currPiece.CyclePieces(this);
                }

                float lastPos;
                int maxDist;
                bool success;
                int j;
                int i;

                //piece rotation
                if (pInput.buttons[Input.RTRIGGER] || pInput.buttons[Input.LTRIGGER])
                {
                    lastPos = currPiece.x;

                    // The left trigger is checked first, so it wins if both triggers are pressed.
                    if (pInput.buttons[Input.LTRIGGER])
                    {
                        currPiece.SpinPiece(this);
                    }
                    else if (pInput.buttons[Input.RTRIGGER])
                    {
                        currPiece.SpinPiece2(this);
                    }

                    Sound.Play(Sounds.PieceRotate);
                    success = true;

                    // A horizontal piece checks columns px - 1, px and px + 1. If its row py is at
                    // or below CheckMaxPY of any of these, the rotation fails.
                    if (!currPiece.Vertical)
                    {
                        for (i = -1; i < 2; i++)
                        {
                            maxDist = CheckMaxPY(i + currPiece.px);

                            if (currPiece.py >= maxDist)
                            {
                                success = false;
                            }
                        }
                    }

                    if (!success)
                    {

                        // A failed rotation is undone by spinning the other way and putting x back
                        // to where it was before the spin.
                        if (pInput.buttons[Input.LTRIGGER]) currPiece.SpinPiece2(this);
                        else currPiece.SpinPiece(this);
                        currPiece.x = lastPos;
                    }
                }

                // moveDist ends up as the smallest CheckMaxPY over the piece's column and, for a
                // horizontal piece, its two neighbours. For example, values 9, 7 and 8 give 7.
                int moveDist = CheckMaxPY(currPiece.px);


                if (!currPiece.Vertical)
                {

                    for (j = -1; j < 2; j++)
                    {
                        int tempD = CheckMaxPY(currPiece.px + j);
                        if (tempD < moveDist)
                        {
                            moveDist = tempD;
                        }
                    }
                }

            }
            else
            {
                base.GameProcess();
            }
        }

        public override void AddPiece()
        {
            // gameState is set to Normal before the base spawn runs.
            pieceSpawned = true;
            gameState = GameStates.Normal;
            base.AddPiece();
        }
        
        protected override void StateProcess()
        {
            switch (gameState)
            {
                case GameStates.AddPieceDelay:

                    // For a board without a controller, addPieceDelay is reset to ADD_PIECE_DELAY
                    // on each call instead of running the base step, so this method never moves
                    // such a board out of AddPieceDelay.
                    if (NoController)
                    {
                        addPieceDelay = ADD_PIECE_DELAY;
                    }
                    else
                    {
                        base.StateProcess();
                    }
                    break;

                default:
                    base.StateProcess();
                    break;
            }
        }
        public override void Update()
        {
            if (gameState == GameStates.GameOver && !savedStats)
            {
                // savedStats makes sure the stats are updated and saved once, not on every frame
                // spent in GameOver.
                UpdatePlayerStats();
                SavePlayerStats();
                savedStats = true;
            }

            // Letter sending, time-over and the win check happen only in Normal. On time-over,
            // both this board and the manager are marked and the frame ends.
            if (gameState == GameStates.Normal)
            {
                if (lettersToSend.Count > 0)
                {
                    Manager.SendLetters(this, lettersToSend);
                    lettersToSend.Clear();
                }

                if (TimeOver())
                {
                    gameState = GameStates.GameOver;
                    Manager.gameState = NetworkRaceManager.GameStates.TimeOver;
                    return;
                }

                // Reaching the score target in matchRules marks this board as the winner.
                if (RaceScore >= VersusRace.matchRules.winTarget)
                {
                    raceState = RaceState.Win;
                }
            }

            // The result menu opens only when no menu is already showing, so it is not rebuilt on
            // every frame.
            if (raceState == RaceState.Win && menus.Count == 0)
            {
               AddMenu(MenuType.VersusOver);
            }

            if (Seconds > TimeSpan.Zero)
            {
                if (TimerActive)
                {
                    // Each Update call removes one thirtieth of a second, so 30 calls take one
                    // second off Seconds.
                    Seconds -= TimeSpan.FromSeconds(1.0 / 30.0);
                }
            }

            if (menus.Count > 0)
            {
                menus.Update();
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
                // Shake amount falls linearly with rumbleTimer. At 35 the amount is 15 and x
                // shifts by -15 to 14. At 7 the amount is 3, giving -3 to 2. Resetting Position
                // first keeps the offsets from adding up.
                int amnt = (int)MathHelper.Lerp(min, max, (float)rumbleTimer / 35f);
                x += Game1.Random.Next(amnt * 2) - amnt;
                amnt = (int)MathHelper.Clamp(MathHelper.Lerp(min, max, (float)rumbleTimer / 35f), 0f, 999f);
                y += Game1.Random.Next(amnt * 2) - amnt;
                rumbleTimer--;
            }

            ProcessMovieClips();


            if (gameState != GameStates.Normal)
            {
                StateProcess();
                return;
            }

            // A paused board gets an all-false button array, so GameProcess sees no presses.
            if (gamePaused)
                keys.buttons = new bool[Input.END];

            GameProcess();
        }
    }
}
