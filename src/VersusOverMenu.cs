/*
 * Draws a versus-game result panel for one puzzle: word counts for lengths 3, 4 and 5 with their
 * total, and the best word with its points, all shifted by offs. The player is taken from the
 * puzzle, and the base Menu renders last.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Storage;

namespace Puzzwords
{
    public class VersusOverMenu : Menu
    {
        Puzzle puzzle;

        public VersusOverMenu(Puzzle puzz)
        {
            font = Game1.ArialFont;
            bigFont = Game1.BigArialFont;

            puzzle = puzz;
            player = puzz.player;
        }

        public override void Render(Vector2 offs)
        {
            MovieClip.MyDrawString(font, "Length", new Vector2(98,238) + offs, FontAlignment.Left, Color.White, new Vector2(0.7f, 0.8f), new Vector2(2, 2));
            MovieClip.MyDrawString(font, "    3\n    4\n    5\n Total:\n", new Vector2(98, 280) + offs, FontAlignment.Left, Color.White, new Vector2(0.8f, 1f), new Vector2(2, 2));

            MovieClip.MyDrawString(font, "Words Made", new Vector2(175,238) + offs, FontAlignment.Left, Color.White, new Vector2(0.7f, 0.8f), new Vector2(2, 2));
            // The counts come from wordsMade[0] to [2], paired with the length labels at x 98; the
            // last line is their sum, for example 2 + 3 + 0 = 5.
            MovieClip.MyDrawString(font, puzzle.wordsMade[0] + "\n" +  puzzle.wordsMade[1] + "\n" + puzzle.wordsMade[2] + "\n" + (puzzle.wordsMade[0] + puzzle.wordsMade[1] + puzzle.wordsMade[2]), new Vector2(210,280) + offs, FontAlignment.Left, Color.White, new Vector2(0.8f, 1f), new Vector2(2, 2));

            MovieClip.MyDrawString(font, "Best Word:", new Vector2(130, 400) + offs, FontAlignment.Left, Color.White, new Vector2(0.8f, 1f), new Vector2(2, 2));
            float width = font.MeasureString(puzzle.bestWord).X;
            // The centre x is 130 + 40 = 170 plus offs, the same as the points line beneath it at
            // y 465, so both lines are aligned.
            MovieClip.MyDrawString(font, puzzle.bestWord, new Vector2(130 + (80/2), 440) + offs, FontAlignment.Center, Color.Yellow, new Vector2(1f, 1f), new Vector2(2, 2));
            MovieClip.MyDrawString(font, Puzzle.CalculateScore(puzzle.bestWord) + " pts", new Vector2(130 + (80/2), 465) + offs, FontAlignment.Center, Color.Yellow);

            base.Render(offs);
        }
    }
}
