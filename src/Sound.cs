/*
 * Wraps an audio engine with one wave bank and one sound bank, and plays named cues picked by a
 * Sounds value. Initialize must run before any other call, Update keeps the engine running each
 * frame, and Shutdown disposes the banks and then the engine. Sound effects played through Play
 * respect the game's effects flag, while music is switched on and off separately.
 */
using System;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Puzzwords
{
    public static class Sound
    {
        private static AudioEngine engine;
        private static WaveBank wavebank;
        private static SoundBank soundbank;
        /// <summary>
        /// Indexed by the Sounds value cast to int, so this order must match that enum's numbering.
        /// </summary>
        private static String[] cueNames = { "drop", "explode", "wordHighlight1", "wordHighlight2", "wordHighlight3", "wordHighlight4", "levelUp", "gameOver", "menuSelect", "goldDebris", "bellding", "music_sheep", "music_sugarplum", "rotate", "cycle", "cycle2", "wordShrink" };

        /// <summary>
        /// Turning music on starts a fresh cue for the current background song only when none is
        /// playing; turning it off stops the current cue at once.
        /// </summary>
        public static void PlayMusic(bool state)
        {
            if(state)
            {
                if(Game1.music != null && Game1.music.IsPlaying)
                {
                    return;
                }
                else
                {
                    Game1.music = Sound.GetCue(Game1.bgSong);
                    Game1.music.Play();
                }
            }
            else
            {
                if (Game1.music != null)
                {
                    Game1.music.Stop(AudioStopOptions.Immediate);
                }
            }
        }

        public static Cue GetCue(Sounds sound)
        {
            return soundbank.GetCue(cueNames[(Int32)sound]);
        }

        /// <summary>
        /// Returns null when effects are disabled, so callers must check before using the cue.
        /// </summary>
        public static Cue Play(Sounds sound)
        {
            if (!Game1.sfxEnabled)
            {
                return null;
            }
            Cue cue = null;
            cue = soundbank.GetCue(cueNames[(Int32)sound]);
            cue.Play();
            return cue;
        }

        public static Cue Play(Sounds sound, Vector2 pos)
        {
            // The listener stays at its default position and the emitter sits at pos with zero
            // depth, so placement is relative to that default.
            AudioListener listener = new AudioListener();
            AudioEmitter emitter = new AudioEmitter();
            if (!Game1.sfxEnabled)
            {
                return null;
            }
            Cue cue = null;
            cue = soundbank.GetCue(cueNames[(Int32)sound]);
            emitter.Position = new Vector3(pos, 0);
            cue.Apply3D(listener, emitter);
            cue.Play();
            return cue;
        }

        /// <summary>
        /// Plays without checking the effects flag, unlike Play.
        /// </summary>
        public static void PlayCue(Sounds sound)
        {
            soundbank.PlayCue(cueNames[(Int32)sound]);
        }

        public static void Update()
        {
            engine.Update();
        }

        public static void Play(Cue cue)
        {
            cue.Play();
        }

        public static void Initialize()
        {
            engine = new AudioEngine("Content/Audio/sound.xgs");
            wavebank = new WaveBank(engine, "Content/Audio/Wave Bank.xwb");
            soundbank = new SoundBank(engine, "Content/Audio/Sound Bank.xsb");
        }

        public static void Shutdown()
        {
            soundbank.Dispose();
            wavebank.Dispose();
            engine.Dispose();
        }

    }
}
