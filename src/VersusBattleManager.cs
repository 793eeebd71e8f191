/*
 * Pairs two VersusBattle boards, passes letters from one to the other and ends the match when
 * either board reaches GameOver. Each Update first handles the finished state, restarting both
 * boards once both have asked for a rematch. It then checks for a loser, marks the opponent as
 * winner and opens the opponent's VersusOver menu. Finally it updates the boards.
 */
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;

namespace Puzzwords
{
    public class VersusBattleManager : MovieClip
    {
        private enum GameStates { Normal, GameOver }
        GameStates gameState;

        VersusBattle p1_puzzle, p2_puzzle;
        public VersusBattleManager(VersusBattle p1, VersusBattle p2)
        {
            p1.manager = this;
            p1_puzzle = p1;
            p2.manager = this;
            p2_puzzle = p2;
            gameState = GameStates.Normal;
        }

        /// <summary>
        /// Appends the letters to the opposite board's DropLetters; a sender that is neither board
        /// changes nothing.
        /// </summary>
        public void SendLetters(VersusBattle from, List<char> letters)
        {
            if (from == p1_puzzle)
            {
                p2_puzzle.DropLetters.AddRange(letters);
            }
            if (from == p2_puzzle)
            {
                p1_puzzle.DropLetters.AddRange(letters);
            }
        }

        public override void Render(Vector2 offs)
        {
            p1_puzzle.Render(offs);
            p2_puzzle.Render(offs);
            base.Render(offs);
        }
        public override void Update()
        {
            if (gameState == GameStates.GameOver)
            {
                if (p1_puzzle.rematch && p2_puzzle.rematch)
                {
                    p1_puzzle.RestartGame();
                    p2_puzzle.RestartGame();

                    gameState = GameStates.Normal;
                    return;
                }

                // Until both rematch flags are set, both boards keep updating and no game-over
                // check runs.
                p1_puzzle.Update();
                p2_puzzle.Update();
                return;
            }
 
            // Check for gameOver
            if (p1_puzzle.GameState == Puzzle.GameStates.GameOver)
            {
                // p1 is checked first, so if both boards end in the same update, only p2 is marked
                // winner.
                p2_puzzle.winner = true;
                p2_puzzle.AddMenu(MenuType.VersusOver);
                gameState = GameStates.GameOver;
            }
            else
            {
                if (p2_puzzle.GameState == Puzzle.GameStates.GameOver)
                {
                    p1_puzzle.winner = true;
                    p1_puzzle.AddMenu(MenuType.VersusOver);
                    gameState = GameStates.GameOver;
                }
            }

            // When exactly one board is paused, only that board updates and the other is frozen.
            // With both or neither paused, both update along with the base clip.
            if (p1_puzzle.gamePaused ^ p2_puzzle.gamePaused)
            {
                if (p1_puzzle.gamePaused)
                {
                    p1_puzzle.Update();
                }
                if (p2_puzzle.gamePaused)
                {
                    p2_puzzle.Update();
                }
            }
            else
            {
                p1_puzzle.Update();
                p2_puzzle.Update();
                base.Update();
            }
        }
    }
}
