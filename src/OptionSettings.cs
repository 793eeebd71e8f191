/*
 * Bundles the option choices into one value; the constructor takes the background-scroll flag
 * before the big-letters flag, the reverse of the field order.
 */
namespace Puzzwords
{
    public struct OptionSettings
    {
        public MusicSetting musicSetting;
        public bool sfxEnabled;
        public bool vibrationEnabled;
        public bool bigLetters;
        public bool bgScroll;
        public OptionSettings(MusicSetting mus, bool sfx, bool vib, bool bgs, bool bgl)
        {
            musicSetting = mus;
            sfxEnabled = sfx;
            vibrationEnabled = vib;
            bgScroll = bgs;
            bigLetters = bgl;
        }
    }
}
