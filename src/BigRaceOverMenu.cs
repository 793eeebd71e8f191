/*
 * Draws the end-of-race results: the gamer names from up to three RaceScore entries beside fixed
 * 1st, 2nd and 3rd labels, then the puzzle's best word and its points from Puzzle.CalculateScore.
 * The constructor stores the puzzle and the three scores and picks the Arial fonts. Render draws
 * this summary and then calls the base Menu render.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;

namespace Puzzwords
{
    public class BigRaceOverMenu : Menu
    {
        /// <summary>
        /// Any of the three may be null, and Render then draws only the place label for that row.
        /// </summary>
        RaceScore first, second, third;
        Puzzle puzzle;

        public BigRaceOverMenu(Puzzle puzzle, RaceScore first, RaceScore second, RaceScore third)
        {
            this.puzzle = puzzle;
            font = Game1.ArialFont;
            bigFont = Game1.BigArialFont;

            this.first = first;
            this.second = second;
            this.third = third;
        }

        public override void Render(Vector2 offs)
        {
            MovieClip.MyDrawString(font, "1st", new Vector2(220, 320), FontAlignment.Left, Color.White);
            if (first != null)
            {
                // The name rows sit at fixed screen positions without offs, so only the best-word
                // block moves with the menu offset.
                MovieClip.MyDrawString(font, first.Gamer, new Vector2(287, 320), FontAlignment.Left, Color.White);
            }
            MovieClip.MyDrawString(font, "2nd", new Vector2(220, 350), FontAlignment.Left, Color.White);
            if (second != null)
            {
                MovieClip.MyDrawString(font, second.Gamer, new Vector2(287, 350), FontAlignment.Left, Color.White);
            }

            MovieClip.MyDrawString(font, "3rd", new Vector2(220, 380), FontAlignment.Left, Color.White);
            if (third != null)
            {
                MovieClip.MyDrawString(font, third.Gamer, new Vector2(287, 380), FontAlignment.Left, Color.White);
            }

            MovieClip.MyDrawString(font, "Best Word:", new Vector2(130, 310) + offs, FontAlignment.Left, Color.White, new Vector2(0.8f, 1f), Vector2.One * 2);
            float width = font.MeasureString(puzzle.bestWord).X;
            // The centre x is 130 + 40 = 170, and the points line below uses the same centre so
            // both lines are aligned.
            MovieClip.MyDrawString(font, puzzle.bestWord, new Vector2(130 + (80 / 2), 350) + offs, FontAlignment.Center, Color.Yellow, Vector2.One, Vector2.One * 2);
            MovieClip.MyDrawString(font, Puzzle.CalculateScore(puzzle.bestWord) + " pts", new Vector2(130 + (80 / 2), 375) + offs, FontAlignment.Center, Color.Yellow);

            base.Render(offs);
        }
    }
}
