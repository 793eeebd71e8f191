/*
 * Coordinates two VersusRace boards, the second of which may be a VersusRaceAI, passes letters
 * between them and decides the race result. Update acts on the public gameState in order within
 * one call. Restart restarts both boards and returns to Normal. TimeOver settles the winner by
 * score and opens both result menus. GameOver waits for rematch requests, and Normal watches each
 * board for GameOver. While a board is paused, only the paused board updates and the other is
 * hidden.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Puzzwords
{
    public class VersusRaceManager : MovieClip
    {
        public enum GameStates { Normal, TimeOver, GameOver, Restart }
        public GameStates gameState;

        VersusRace p1_puzzle, p2_puzzle;
        public VersusRaceManager(VersusRace p1, VersusRace p2)
        {
            if (p2 is VersusRaceAI)
            {
                Game1.Instance.SetPresence(GamerPresenceMode.VersusComputer);
            }
            else
            {
                Game1.Instance.SetPresence(GamerPresenceMode.Multiplayer);
            }
            
            p1_puzzle = p1;
            p2_puzzle = p2;
            p1_puzzle.Manager = this;
            p2_puzzle.Manager = this;
            gameState = GameStates.Normal;
        }

        /// <summary>
        /// Appends the letters to the opposite board's DropLetters; a sender that is neither board
        /// changes nothing.
        /// </summary>
        public void SendLetters(VersusRace from, List<char> letters)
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
            // The restart falls through to the rest of Update, so the boards also run a normal
            // update in the same call.
            if (gameState == GameStates.Restart)
            {
                p1_puzzle.RestartGame();
                p2_puzzle.RestartGame();
                gameState = GameStates.Normal;
            }

            if (gameState == GameStates.TimeOver)
            {
                // The higher RaceScore wins. On equal RaceScore, the score of each side's best
                // word decides, and only a match there too gives a draw. For example, with
                // RaceScore 3 against 3 and best-word scores 12 against 9, p1 wins.
                if (p1_puzzle.RaceScore > p2_puzzle.RaceScore)
                {
                    p2_puzzle.raceState = VersusRace.RaceState.Lose;
                    p1_puzzle.raceState = VersusRace.RaceState.Win;
                }
                else if (p2_puzzle.RaceScore > p1_puzzle.RaceScore)
                {
                    p1_puzzle.raceState = VersusRace.RaceState.Lose;
                    p2_puzzle.raceState = VersusRace.RaceState.Win;
                }
                else if (p2_puzzle.RaceScore == p1_puzzle.RaceScore)
                {
                    int p1_score = Puzzle.CalculateScore(p1_puzzle.bestWord);
                    int p2_score = Puzzle.CalculateScore(p2_puzzle.bestWord);
                    if (p1_score > p2_score)
                    {
                        p1_puzzle.raceState = VersusRace.RaceState.Win;
                        p2_puzzle.raceState = VersusRace.RaceState.Lose;
                    }
                    else if (p1_score < p2_score)
                    {
                        p1_puzzle.raceState = VersusRace.RaceState.Lose;
                        p2_puzzle.raceState = VersusRace.RaceState.Win;
                    }
                    else
                    {
                        p1_puzzle.raceState = VersusRace.RaceState.Draw;
                        p2_puzzle.raceState = VersusRace.RaceState.Draw;
                    }
                }
                // Both sides get a result menu because the race ended on time rather than on one
                // board. The state then drops into the GameOver branch below in the same call.
                p1_puzzle.AddMenu(MenuType.VersusOver);
                p2_puzzle.AddMenu(MenuType.VersusOver);
                gameState = GameStates.GameOver;
            }

            if (gameState == GameStates.GameOver)
            {
                // Against the AI only the first board's rematch flag is needed; otherwise both
                // flags must be set.
                if (p1_puzzle.rematch && p2_puzzle is VersusRaceAI)
                {
                    p1_puzzle.RestartGame();
                    p2_puzzle.RestartGame();
                    gameState = GameStates.Normal;
                    return;
                }
                if (p1_puzzle.rematch && p2_puzzle.rematch)
                {
                    p1_puzzle.RestartGame();
                    p2_puzzle.RestartGame();
                    gameState = GameStates.Normal;
                    return;
                }

                // Until a rematch, both boards keep updating and no game-over check runs.
                p1_puzzle.Update();
                p2_puzzle.Update();
                return;
            }

            // Check for gameOver
            if (p1_puzzle.GameState == Puzzle.GameStates.GameOver)
            {
                // A board that ended with Win makes the other lose; ending any other way hands the
                // win to the other board. Only the other board's menu is opened here.
                if (p1_puzzle.raceState == VersusRace.RaceState.Win)
                {
                    p2_puzzle.raceState = VersusRace.RaceState.Lose;
                }
                else
                {
                    p2_puzzle.raceState = VersusRace.RaceState.Win;
                }
                p2_puzzle.AddMenu(MenuType.VersusOver);
                gameState = GameStates.GameOver;
            }
            else
            {
                if (p2_puzzle.GameState == Puzzle.GameStates.GameOver)
                {
                    if (p2_puzzle.raceState == VersusRace.RaceState.Win)
                    {
                        p1_puzzle.raceState = VersusRace.RaceState.Lose;
                    }
                    else
                    {
                        p1_puzzle.raceState = VersusRace.RaceState.Win;
                    }
                    p1_puzzle.AddMenu(MenuType.VersusOver);
                    gameState = GameStates.GameOver;
                }
            }
            

            // If either board is paused, the paused one updates and the other is hidden. With both
            // paused, both update and both end up hidden. No base update runs while paused.
            if (p1_puzzle.gamePaused || p2_puzzle.gamePaused)
            {
                if (p1_puzzle.gamePaused)
                {
                    p1_puzzle.Update();
                    p2_puzzle.visible = false;
                }
                if (p2_puzzle.gamePaused)
                {
                    p1_puzzle.visible = false;
                    p2_puzzle.Update();
                }
            }
            else
            {
                // Unhides any board hidden by an earlier pause.
                if (p1_puzzle.visible == false)
                    p1_puzzle.visible = true;
                if (p2_puzzle.visible == false)
                    p2_puzzle.visible = true;
                p1_puzzle.Update();
                p2_puzzle.Update();
                base.Update();
            }
        }
    }
}
