/*
 * Runs a single-player round against a countdown that starts at STARTTIME seconds. Each Update
 * call removes about a thirtieth of a second while TimerActive holds. Once the clock reaches zero
 * during normal play, Update switches to GameOver and opens the TimesUp menu. That menu greys out
 * the falling piece, the board and the clip itself with one shared color transform. Its Retry item
 * calls RestartGame, which refills the clock before the base restart.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace Puzzwords
{
    public class TimedMode : Puzzle
    {
        /// <summary>
        /// Clock length in seconds, used at construction and on every restart.
        /// </summary>
        private int STARTTIME = 300;
        private TimeSpan Seconds;
        private ColorTransform darkenColorTransform;

        public TimedMode(Vector2 pos, PlayerIndex player)
            : base(pos, player)
        {
            Game1.Instance.SetPresence(GamerPresenceMode.TimeAttack);
            Seconds = TimeSpan.FromSeconds(STARTTIME);
            UI_bmp = Game1.Instance.Content.Load<Texture2D>("graphics/ui_1players_timed");

            // Fixed starting level; DoLevelUp is emptied below, so the level is not raised from
            // there.
            Piece.SetLevel(5);
        }
        protected override void DoLevelUp()
        {
            // Don't level up
        }
        private bool TimeOver()
        {
            return Seconds <= TimeSpan.Zero;
        }
        protected override void StateProcess()
        {
            base.StateProcess();
        }
        public override void RestartGame()
        {
            Seconds = TimeSpan.FromSeconds(STARTTIME);
            base.RestartGame();
        }

        /// <summary>
        /// Gates the clock tick in Update, so time stands still during the get-ready countdown, the
        /// game-over transition and screen, and any pause.
        /// </summary>
        public bool TimerActive
        {
            get
            {
                if (gameState == GameStates.GetReady)
                    return false;
                if (gameState == GameStates.GameOvering)
                    return false;
                if (gameState == GameStates.GameOver)
                    return false;
                if (gamePaused)
                    return false;
                return true;
            }
        }
        public override void DrawUI2(Vector2 offs)
        {
            MyDrawString(ScoreFont, bestWord, new Vector2(1050, 213), FontAlignment.Right, Color.Yellow, Vector2.One, Vector2.One * 3f);

            // Builds m:ss from the whole-minute and whole-second parts, dropping fractions. For
            // example, 65.9 s shows as 1:05 and the full 300 s as 5:00.
            string strSeconds = Seconds.Minutes + ":";
            if (Seconds.Seconds > 9)
            {
                strSeconds += Seconds.Seconds.ToString();
            }
            else
            {
                strSeconds += "0" + Seconds.Seconds.ToString();
            }
            MyDrawString(ScoreFont, strSeconds, new Vector2(1010, 128), FontAlignment.CenterWidth, Color.Yellow, Vector2.One, Vector2.One * 3f);
        }
        public override void Render(Vector2 offs)
        {
            base.Render(offs);
        }
        public override void AddMenu(MenuType mType)
        {
            switch (mType)
            {
                case MenuType.TimesUp:
                    GameOverMenu gm = new GameOverMenu(this);
                    gm.x = 165;
                    gm.y = 75;
                    gm.text1 = "TIME";
                    gm.text2 = "OVER";
                    gm.Add(new MenuItem("- R e t r y -", delegate() { RestartGame(); }, gm));
                    gm.Add(new MenuItem("- Q u i t -", delegate() { EndGame(); }, gm));

                    // Removes any open menu so Time Over is the only one shown.
                    menus.Clear();
                    menus.Add(gm);

                    // Scales red, green and blue by 0.35 and keeps alpha, so everything using it
                    // shows at about a third of its brightness.
                    darkenColorTransform = new ColorTransform(new Vector4(0.35f, 0.35f, 0.35f, 1), Vector4.Zero);
                    foreach (MovieClip m in currPiece)
                        m.colorTransform = darkenColorTransform;
                    // Rows start at -2 so blocks above row 0 are darkened too.
                    for (int y = -2; y < MAX_PY; y++)
                        for (int x = 0; x < MAX_PX; x++)
                        {
                            Block t = GetBlock(x, y);
                            if (t != null)
                                t.colorTransform = darkenColorTransform;
                        }
                    colorTransform = darkenColorTransform;
                    break;
                default:
                    base.AddMenu(mType);
                    break;
            }
        }
        public override void Update()
        {
            // The timeout is checked before ticking, so on the call that ends the game neither the
            // clock nor base.Update runs.
            if (gameState == GameStates.Normal && TimeOver())
            {
                gameState = GameStates.GameOver;
                AddMenu(MenuType.TimesUp);
            }
            else
            {
                // Checking for time left before subtracting stops the clock from moving further
                // once it is at or below zero.
                if (Seconds > TimeSpan.Zero && TimerActive)
                    Seconds -= TimeSpan.FromSeconds(1 / 30.0);
                base.Update();
            }
        }
    }
}
