/*
 * Lists the music choices: two track types, or music off.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Puzzwords {
    public enum MusicSetting {
        TYPE1,
        TYPE2,
        OFF
    }
}
