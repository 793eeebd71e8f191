/*
 * Shows a connection-lost screen for a network race, with the race's word counts by length and its
 * best word. It reads wordsMade and bestWord from the NetworkRace passed in, draws every element
 * shifted by offs, and then lets the base Menu render.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;

namespace Puzzwords
{
    public class DisconnectMenu : Menu
    {
        NetworkRace puzzle;

        public DisconnectMenu(NetworkRace puzz)
        {
            font = Game1.ArialFont;
            bigFont = Game1.BigArialFont;

            puzzle = puzz;
        }

        public override void Render(Vector2 offs)
        {
            MovieClip.MyDrawString(bigFont, "CONNECTION", new Vector2(170, 90) + offs, FontAlignment.CenterWidth, Color.White, new Vector2(0.7f, 0.8f), Vector2.One * 2);
            MovieClip.MyDrawString(bigFont, "LOST", new Vector2(170, 125) + offs, FontAlignment.CenterWidth, Color.White, new Vector2(0.7f, 0.8f), Vector2.One * 2);

            MovieClip.MyDrawString(font, "Length", new Vector2(68, 238) + offs, FontAlignment.Left, Color.White, new Vector2(0.7f, 0.8f), Vector2.One * 2);
            // These labels line up row by row with the counts drawn at x 220: wordsMade[0] appears
            // beside 3, [1] beside 4 and [2] beside 5.
            MovieClip.MyDrawString(font, "    3\n    4\n    5\n Total:\n", new Vector2(68, 280) + offs, FontAlignment.Left, Color.White, new Vector2(0.8f, 1f), Vector2.One * 2);

            MovieClip.MyDrawString(font, "Words Made", new Vector2(181,238) + offs, FontAlignment.Left, Color.White, new Vector2(0.7f, 0.8f), Vector2.One * 2);
            // The fourth line is the sum of the three counts; for example, 4, 2 and 1 give a total
            // of 7. wordsMade needs at least three entries here.
            MovieClip.MyDrawString(font, puzzle.wordsMade[0] + "\n" +  puzzle.wordsMade[1] + "\n" + puzzle.wordsMade[2] + "\n" + (puzzle.wordsMade[0] + puzzle.wordsMade[1] + puzzle.wordsMade[2]), new Vector2(220,280) + offs, FontAlignment.Left, Color.White, new Vector2(0.8f, 1f), Vector2.One * 2);

            MovieClip.MyDrawString(font, "Best Word:", new Vector2(130, 400) + offs, FontAlignment.Left, Color.White, new Vector2(0.8f, 1f), Vector2.One * 2);
            float width = font.MeasureString(puzzle.bestWord).X;
            // The centre x is 130 + 40 = 170 plus offs, shared with the points line at y 465, so
            // the word and its score are centred together.
            MovieClip.MyDrawString(font, puzzle.bestWord, new Vector2(130 + (80/2), 440) + offs, FontAlignment.Center, Color.Yellow, Vector2.One, Vector2.One * 2);
            MovieClip.MyDrawString(font, Puzzle.CalculateScore(puzzle.bestWord) + " pts", new Vector2(130 + (80/2), 465) + offs, FontAlignment.Center, Color.Yellow);

            base.Render(offs);
        }
    }
}
