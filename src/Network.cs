using System;
using Microsoft.Xna.Framework;

namespace Puzzwords
{
    /// <summary>
    /// Nothing is value 0, so a default or zeroed field reads as Nothing and is never sent.
    /// </summary>
    public enum PacketTypes
    {
        // WE DEFINE NEVER BEING SENT!
        Nothing,
        // actually send something!
        RaceRules,
        RaceData,
        PuzzleData,
        PieceData,
        PlayerInput,
        PieceSpawn,
        PieceLaid,
        DropLetters,
        Quit,
        /// <summary>
        /// A QuitAck is expected after Quit; not getting one is treated as an error.
        /// </summary>
        QuitAck,    // no response should be considered error
        Rematch
    }
    public struct NetPacket
    {
        public double sequence;
        public Vector2 position;
    }

    /// <summary>
    /// Backed by int so members can serve as numeric session property keys.
    /// </summary>
    internal enum SessionProperty : int {
        TradeScores,
        PlayerRace,
        RaceRule,
        Version
    }
    /// <summary>
    /// Slots of a race session's properties.
    /// </summary>
    public enum PROPERTIES : int {
        GAME_VERSION,
        GAME_TYPE,
        WIN_CONDITION
    }
    public enum GAMETYPE : int {
        RACE = 1
    }
    /// <summary>
    /// Marks highscore trading sessions; not 1, which race sessions hold in slots 0 and 1.
    /// </summary>
    public enum SessionType : int {
        HighscoreTrading = 2
    }
    /// <summary>
    /// Tracks connection progress from Unconnected through to Playing.
    /// </summary>
    public enum State : int {
        Unconnected,
        BeganServer,
        ChallengeSent,
        ChallengeRecieved,
        JoinedServer,
        Playing
    }
}
