/*
 * Controls a versus-race opponent by filling in its own Input object instead of reading a pad, and
 * the base class consumes that Input as if a player had pressed the buttons. Whenever the base
 * class adds a piece, AI_Think picks a target column by difficulty. Update then presses left or
 * right until the piece reaches that column, and presses down under rules that also depend on
 * difficulty.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Puzzwords
{
    public class VersusRaceAI : VersusRace
    {
        public enum AISetting
        {
            Easy,
            Normal,
            Hard,
        }
        public static AISetting difficulty = AISetting.Normal;

        int targetPX;
        Input AIKeys;

        protected override Input keys
        {
            get
            {
                return AIKeys;
            }
        }
        /// <summary>
        /// textBox is hidden and the base class reads keys through the keys override, which returns
        /// AIKeys.
        /// </summary>
        public VersusRaceAI()
            : base((PlayerIndex)(-1), false)
        {
            textBox.visible = false;
            AIKeys = new Input();
        }
        protected override void AddPieceDelay()
        {
            AI_Think();
            base.AddPieceDelay();
        }
        /// <summary>
        /// Easy picks a random column. Normal rerolls once if it lands on column 4. Hard keeps a
        /// random column one time in ten unless it is 4; otherwise it scans every column and takes
        /// the highest CheckMaxPY. Because the test is strict, ties go to the lowest column index.
        /// </summary>
        public void AI_Think()
        {
            switch (difficulty)
            {
                case AISetting.Easy:
                    targetPX = Game1.Random.Next(MAX_PX);
                    break;
                case AISetting.Normal:
                    targetPX = Game1.Random.Next(MAX_PX);
                    if (targetPX == 4)
                        targetPX = Game1.Random.Next(MAX_PX);
                    break;
                case AISetting.Hard:
                    {
                        int best = -2;
                        if (Game1.Random.Next(10) == 0)
                        {
                            targetPX = Game1.Random.Next(MAX_PX);
                            if (targetPX != 4) return;
                        }

                        for (int i = 0; i < MAX_PX; i++)
                        {
                            int newVal = CheckMaxPY(i);
                            if (newVal > best)
                            {
                                best = newVal;
                                targetPX = i;
                            }
                        }
                        break;
                    }
            }
        }
        /// <summary>
        /// The direction buttons are cleared every frame, so presses from the previous frame do not
        /// carry over. Sideways movement comes before dropping, and Hard drops only when CheckMaxPY
        /// of the current column is at least 7.
        /// </summary>
        public override void Update()
        {
            AIKeys.buttons[Input.UP] = false;
            AIKeys.buttons[Input.DOWN] = false;
            AIKeys.buttons[Input.LEFT] = false;
            AIKeys.buttons[Input.RIGHT] = false;
            if (currPiece != null)
            {
                if (currPiece.px > targetPX)
                    AIKeys.buttons[Input.LEFT] = true;
                else if (currPiece.px < targetPX)
                    AIKeys.buttons[Input.RIGHT] = true;
                else
                {
                    if (currPiece.py > 5 && difficulty == AISetting.Easy)
                        AIKeys.buttons[Input.DOWN] = true;
                    if (currPiece.py > 2 && difficulty == AISetting.Normal)
                        AIKeys.buttons[Input.DOWN] = true;
                    if (currPiece.py >= 0 && difficulty == AISetting.Hard)
                    {
                        if (CheckMaxPY(currPiece.px) >= 7)
                            AIKeys.buttons[Input.DOWN] = true;
                    }
                }
            }
            base.Update();
        }
    }
}
