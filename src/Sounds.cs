/*
 * Enumerates the game's sound effects and two music tracks, including four word-highlight sounds
 * and two piece-cycle sounds, so that callers can pick sounds by name.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Puzzwords
{
    public enum Sounds
    {
        BlockDrop,
        Explode,
        WordHighlight1,
        WordHighlight2,
        WordHighlight3,
        WordHighlight4,
        LevelUp,
        GameOver,
        MenuSelect,
        GoldDebris,
        ReadySound,
        Music_Sheep,
        Music_Fairy,
        PieceRotate,
        PieceCycleB,
        PieceCycleF,
        WordShrink,
    }
}
