/*
 * Draws the single-player game-over summary: word counts for lengths 3, 4 and 5 with their total,
 * and the best word with its points. The constructor takes the player from the puzzle and picks
 * the Arial fonts. Render draws at fixed screen positions, and offs is passed only to base.Render.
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
    public class GameOverMenu : Menu
    {
        Puzzle puzzle;

        public GameOverMenu(Puzzle puzz)
        {
            // The menu's player comes from the puzzle, the same way VersusOverMenu sets it.
            player = puzz.player;
            font = Game1.ArialFont;
            bigFont = Game1.BigArialFont;

            puzzle = puzz;
        }

        public override void Render(Vector2 offs)
        {
            MovieClip.MyDrawString(font, "Length", new Vector2(558,338), FontAlignment.Left, Color.White, new Vector2(0.7f, 0.8f), Vector2.One * 2);
            MovieClip.MyDrawString(font, "    3\n    4\n    5\n Total:\n", new Vector2(558, 380), FontAlignment.Left, Color.White, new Vector2(0.8f, 1f), Vector2.One * 2);

            MovieClip.MyDrawString(font, "Words Made", new Vector2(641,338), FontAlignment.Left, Color.White, new Vector2(0.7f, 0.8f), Vector2.One * 2);
            // The counts are wordsMade[0] to [2] followed by their sum; for example, 5, 3 and 1
            // show a total of 9.
            MovieClip.MyDrawString(font, puzzle.wordsMade[0] + "\n" +  puzzle.wordsMade[1] + "\n" + puzzle.wordsMade[2] + "\n" + (puzzle.wordsMade[0] + puzzle.wordsMade[1] + puzzle.wordsMade[2]), new Vector2(670,380), FontAlignment.Left, Color.White, new Vector2(0.8f, 1f), Vector2.One * 2);

            MovieClip.MyDrawString(font, "Best Word:", new Vector2(600, 500), FontAlignment.Left, Color.White, new Vector2(0.8f, 1f), Vector2.One * 2);
            float width = font.MeasureString(puzzle.bestWord).X;
            // The centre x is 600 + 40 = 640, the same as the points line at y 565.
            MovieClip.MyDrawString(font, puzzle.bestWord, new Vector2(600 + (80/2), 540), FontAlignment.Center, Color.Yellow, Vector2.One, Vector2.One * 2);
            MovieClip.MyDrawString(font, Puzzle.CalculateScore(puzzle.bestWord) + " pts", new Vector2(600 + (80/2), 565), FontAlignment.Center, Color.Yellow);

            base.Render(offs);
        }
    }
}
