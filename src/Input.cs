/*
 * Turns one gamepad plus the shared keyboard into an array of fourteen on/off buttons, indexed by
 * the static constants from UP to START, with END as the array length. Each Update overwrites the
 * gamepad d-pad, face, shoulder, BACK and START entries, sets the right-stick entries, then ORs in
 * the triggers, the left stick and keyboard keys, so any of these sources can press a button. The
 * counting properties only read the array, so they reflect the most recent Update call.
 */
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace Puzzwords {
    public class Input {
        public static int UP = 0;  // button order doesn't particularly matter.
        public static int DOWN = 1;
        public static int LEFT = 2;
        public static int RIGHT = 3;
        public static int A = 4;
        public static int B = 5;
        public static int X = 6;
        public static int Y = 7;
        public static int LTRIGGER = 8;
        public static int RTRIGGER = 9;
        public static int RUP = 10;  // these two
        public static int RDOWN = 11;	//    are intended for
        //the right thumbstick
        //for rotation rather than as actual buttons.
        public static int BACK = 12;
        public static int START = 13;
        public static int END = 14;

        /// <summary>
        /// Both constructors size this to END, so indices 0 through 13 are valid; any array passed
        /// to GetPresses must be at least that long.
        /// </summary>
        public bool[] buttons = null;

        /// <summary>
        /// A value of -1 cast to PlayerIndex marks an input with no device, which Update skips.
        /// </summary>
        public PlayerIndex playerIndex;
        /// <summary>
        /// Counts every pressed entry, d-pad included; with UP and A held this gives 2.
        /// </summary>
        public int InputPresses {
            get {
                int count = 0;
                for (int i = 0; i < END; i++) {
                    if (buttons[i]) {
                        count++;
                    }
                }
                return count;
            }
        }
        /// <summary>
        /// Starts at A, so it skips the four d-pad entries but counts triggers, right-stick
        /// entries, BACK and START; with UP and A held this gives 1.
        /// </summary>
        public int AnyButton {
            get {
                int count = 0;
                for (int i = A; i < END; i++) {
                    if (buttons[i]) {
                        count++;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// Gives the same count as InputPresses for any array, reading entries 0 through END-1.
        /// </summary>
        public static int GetPresses(bool[] buttons) {
            int count = 0;
            for (int i = 0; i < END; i++) {
                if (buttons[i]) {
                    count++;
                }
            }
            return count;
        }



        public Input(PlayerIndex plyr) {
            playerIndex = plyr;
            buttons = new bool[END];
        }
        /// <summary>
        /// The buttons stay all false here, because Update returns at once for this sentinel
        /// player.
        /// </summary>
        public Input() {
            playerIndex = (PlayerIndex)(-1);
            buttons = new bool[END];
        }

        public void Update() {
            if (playerIndex == (PlayerIndex)(-1)) return;

            GamePadState gs = GamePad.GetState(playerIndex);
            KeyboardState ks = Keyboard.GetState();

            // These lines assign rather than OR, which clears last frame's state; they must run
            // before the checks below, or the extra sources would be overwritten.
            buttons[UP] = gs.DPad.Up == ButtonState.Pressed;
            buttons[DOWN] = gs.DPad.Down == ButtonState.Pressed;
            buttons[LEFT] = gs.DPad.Left == ButtonState.Pressed;
            buttons[RIGHT] = gs.DPad.Right == ButtonState.Pressed;
            buttons[A] = gs.Buttons.A == ButtonState.Pressed;
            buttons[B] = gs.Buttons.B == ButtonState.Pressed;
            buttons[X] = gs.Buttons.X == ButtonState.Pressed;
            buttons[Y] = gs.Buttons.Y == ButtonState.Pressed;
            buttons[LTRIGGER] = gs.Buttons.LeftShoulder == ButtonState.Pressed;
            buttons[RTRIGGER] = gs.Buttons.RightShoulder == ButtonState.Pressed;
            buttons[BACK] = gs.Buttons.Back == ButtonState.Pressed;
            buttons[START] = gs.Buttons.Start == ButtonState.Pressed;
            
            //special case, middle shoulder triggers
            if (gs.Triggers.Left > 0.25f) buttons[LTRIGGER] = true;
            // A trigger pulled past a quarter of its travel also counts as the matching shoulder
            // button.
            if (gs.Triggers.Right > 0.25f) buttons[RTRIGGER] = true;

            /***************************
             * Left thumbstick support *
             ***************************/
            if (gs.ThumbSticks.Left.Y > 0.5f) buttons[UP] = true;
            // A left stick deflected past half adds to the d-pad; a diagonal such as (0.6, 0.6)
            // sets both UP and RIGHT.
            if (gs.ThumbSticks.Left.Y < -0.5f) buttons[DOWN] = true;
            if (gs.ThumbSticks.Left.X < -0.5f) buttons[LEFT] = true;
            if (gs.ThumbSticks.Left.X > 0.5f) buttons[RIGHT] = true;



            /******************************
             * second, rotational support *
             ******************************/
            if (gs.ThumbSticks.Right.Y > 0.5f) buttons[RUP] = true; else buttons[RUP] = false;
            // RUP and RDOWN get no gamepad button assignment above, so this else is what clears
            // them each frame before the keyboard can set them.
            if (gs.ThumbSticks.Right.Y < -0.5f) buttons[RDOWN] = true; else buttons[RDOWN] = false;

            #region keyboard config
            //keyboard mapping
            if (ks.IsKeyDown(Keys.Enter)) buttons[START] = true;
            // The keyboard is read for every Input with a player, so all of them see the same
            // keys; keys only set entries and never clear them.
            if (ks.IsKeyDown(Keys.Space)) buttons[A] = true;
            if (ks.IsKeyDown(Keys.RightShift)) buttons[B] = true;
            if (ks.IsKeyDown(Keys.Y)) buttons[Y] = true;
            if (ks.IsKeyDown(Keys.X)) buttons[X] = true;
            if (ks.IsKeyDown(Keys.L)) buttons[LTRIGGER] = true;
            if (ks.IsKeyDown(Keys.R)) buttons[RTRIGGER] = true;
            if (ks.IsKeyDown(Keys.I)) buttons[RUP] = true;
            if (ks.IsKeyDown(Keys.O)) buttons[RDOWN] = true;
            // Right Control is a second key for B, alongside Right Shift.
            if (ks.IsKeyDown(Keys.RightControl)) buttons[B] = true;
            if (ks.IsKeyDown(Keys.Up)) buttons[UP] = true;
            if (ks.IsKeyDown(Keys.Down)) buttons[DOWN] = true;
            if (ks.IsKeyDown(Keys.Left)) buttons[LEFT] = true;
            if (ks.IsKeyDown(Keys.Right)) buttons[RIGHT] = true;
            #endregion
        }
    }
}
