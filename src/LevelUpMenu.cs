/*
 * Shows the level-cleared tally: four bonus values set by the caller, their net sum coloured by
 * its sign, one random tip and a pulsing Continue prompt. Update polls the owning player's input,
 * runs back_Func on A or START, and advances the flash counter that Render uses for the pulse. The
 * public bonus fields are only read in Render, so they must be set before the menu is drawn, or
 * they show as 0.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;

namespace Puzzwords
{
    public class LevelUpMenu : Menu
    {
        public LevelUpMenu(PlayerIndex plyr)
            : base(plyr)
        {
            font = Game1.ArialFont;
            bigFont = Game1.BigArialFont;

            // Next(tips.Length) returns 0 to 3, which covers every index of the four tips.
            tipIdx = Game1.Random.Next(tips.Length);
        }

        int tipIdx;
        /// <summary>
        /// These three fields and piecesUsed feed the Net Performance line as timeBonus +
        /// scoreBonus + goldBombs - piecesUsed.
        /// </summary>
        public int timeBonus;
        public int scoreBonus;
        public int goldBombs;
        public int piecesUsed;

        static string[] tips = new string[]
        {
            "Tip: Each successive step in a combo\n earns an additional 25% bonus",
            "Tip: Form a 5 letter word to\n earn a Red Bomb",
            "Tip: In Arcade Mode, bombs and gold\n blocks give bonus pieces",
            "Tip: Piece bonuses are given to\n longer/higher scoring words"
        };

        public override void Update()
        {
            // With no players registered there is no input to read, so the menu neither advances
            // nor pulses.
            if (Players.Instance.Count == 0)
            {
                return;
            }

            Input input = Players.Instance.GetPlayer(player).input;
            input.Update();

            if (input.buttons[Input.A] || input.buttons[Input.START])
            {
                // back_Func is not assigned in this class. The press does not end Update early, so
                // flashFrame still advances on this frame.
                back_Func();
            }

            flashFrame++;

            // The counter runs from 0 to 30 and then wraps, which gives a 31-frame cycle for the
            // Continue pulse.
            if (flashFrame > 30)
            {
                flashFrame = 0;
            }
        }


        public override void Render(Vector2 offs)
        {
            SpriteBatch.DrawString(bigFont, "LEVEL", new Vector2(95, 60) + offs, Color.White, 0, Vector2.Zero, new Vector2(1, 1), SpriteEffects.None, 0.1f);
            SpriteBatch.DrawString(bigFont, "CLEARED!", new Vector2(45, 100) + offs, Color.White, 0, Vector2.Zero, new Vector2(1, 1), SpriteEffects.None, 0.1f);

            MovieClip.MyDrawString(font, "Time Bonus:", new Vector2(70, 200) + offs, FontAlignment.Left, Color.White, new Vector2(0.9f, 1f), Vector2.One * 2);
            MovieClip.MyDrawString(font, timeBonus.ToString(), new Vector2(260, 200) + offs, FontAlignment.CenterWidth, Color.White, new Vector2(0.9f, 1f), Vector2.One * 2);

            MovieClip.MyDrawString(font, "Score Bonuses:", new Vector2(59, 225) + offs, FontAlignment.Left, Color.White, new Vector2(0.9f, 1f), Vector2.One * 2);
            MovieClip.MyDrawString(font, scoreBonus.ToString(), new Vector2(260, 225) + offs, FontAlignment.CenterWidth, Color.White, new Vector2(0.9f, 1f), Vector2.One * 2);

            MovieClip.MyDrawString(font, "Gold/Bombs:", new Vector2(69, 275) + offs, FontAlignment.Left, Color.White, new Vector2(0.9f, 1f), Vector2.One * 2);
            MovieClip.MyDrawString(font, goldBombs.ToString(), new Vector2(260, 275) + offs, FontAlignment.CenterWidth, Color.White, new Vector2(0.9f, 1f), Vector2.One * 2);

            MovieClip.MyDrawString(font, "Pieces Used:", new Vector2(67, 300) + offs, FontAlignment.Left, Color.White, new Vector2(0.9f, 1f), Vector2.One * 2);
            MovieClip.MyDrawString(font, piecesUsed.ToString(), new Vector2(260, 300) + offs, FontAlignment.CenterWidth, Color.White, new Vector2(0.9f, 1f), Vector2.One * 2);

            MovieClip.MyDrawString(font, "Net Performance:", new Vector2(52, 325) + offs, FontAlignment.Left, Color.White, new Vector2(0.9f, 1f), Vector2.One * 2);
            Color netColor = Color.White;
            // For example, time 50, score 20, gold 10 and pieces 90 give -10, which is drawn red;
            // a net of exactly 0 stays white.
            if (timeBonus + scoreBonus + goldBombs - piecesUsed > 0)
            {
                netColor = new Color(0,255,0);
            }
            if (timeBonus + scoreBonus + goldBombs - piecesUsed < 0)
            {
                netColor = Color.Red;
            }

            MovieClip.MyDrawString(font, (timeBonus + scoreBonus + goldBombs - piecesUsed).ToString(), new Vector2(260, 325) + offs, FontAlignment.CenterWidth, netColor, new Vector2(0.9f, 1f), Vector2.One * 2);

            // tipIdx is fixed in the constructor, so the same tip stays on screen for the life of
            // this menu.
            MovieClip.MyDrawString(font, tips[tipIdx], new Vector2(170, 425) + offs, FontAlignment.CenterWidth, Color.White, new Vector2(0.8f, 0.9f), Vector2.One * 2);

            Color dimColor = new Color(0.5f, 0.5f, 0.75f, 1.0f);
            Color c;
            // Fades toward white over frames 0 to 14 and back over frames 15 to 30. At frame 30
            // the lerp amount is 15/15 = 1, which gives dimColor exactly.
            if (flashFrame < 15)
            {
                c = Color.Lerp(dimColor, Color.White, flashFrame / 15.0f);
            }
            else
            {
                // For example, frame 20 gives (20 - 15) / 15, about 0.33, one third of the way
                // back from white to dimColor.
                c = Color.Lerp(Color.White, dimColor, (flashFrame - 15) / 15.0f);
            }

            MovieClip.MyDrawString(font, "- C o n t i n u e -", new Vector2(100, 375) + offs, FontAlignment.Left, c, new Vector2(0.9f, 1f), Vector2.One * 2);

        }
    }
}
