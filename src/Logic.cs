/*
 * Declares a parameterless callback type and the kinds of button menu the game can show, from
 * Pause through to TheyQuit.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Puzzwords {
    public delegate void EXEC_FUNC();
    /// <summary>
    /// Type of Button Menu
    /// </summary>
    public enum MenuType {
        Pause,
        LevelUp,
        OutOfPieces,
        Gameover,
        TimesUp,
        BigRaceOver,
        VersusOver,
        Tutorial,
        Disconnect,
        TheyQuit
    }
}
