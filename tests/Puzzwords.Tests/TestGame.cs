using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Puzzwords.Tests
{
    /// <summary>
    /// The test process's one Game1, started with its real content under Xvfb and run frame by
    /// frame, as MonoGame's own loop does: SDL's events first, then Game.Tick.
    /// </summary>
    public static class TestGame
    {
        public static Game1 Game;
        public static string SaveFolder;
        static object platform;
        static MethodInfo pollEvents;

        public static Game1 Start()
        {
            if (Game != null)
                return Game;
            SaveFolder = Path.Combine(Path.GetTempPath(), "puzzwords-tests-" + Environment.ProcessId);
            if (Directory.Exists(SaveFolder))
                Directory.Delete(SaveFolder, true);
            StorageDevice.RootFolder = SaveFolder;
            Game = new Game1();
            Game.RunOneFrame();
            platform = typeof(Game).GetProperty("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);
            pollEvents = platform.GetType().GetMethod("SdlRunLoop", BindingFlags.NonPublic | BindingFlags.Instance);
            return Game;
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                pollEvents.Invoke(platform, null);
                Game.Tick();
            }
        }

        /// <summary>
        /// Runs frames until the condition holds; fails the test after maxFrames.
        /// </summary>
        public static void Until(Func<bool> condition, int maxFrames, string what)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                    return;
                Frames(1);
            }
            Assert.True(condition(), "timed out waiting for " + what);
        }

        public static string SavedFile(string name)
        {
            return Path.Combine(SaveFolder, "Puzzwords", name);
        }
    }

    /// <summary>
    /// A game controller attached through SDL's virtual joystick, inside the SDL that MonoGame has
    /// loaded, so GamePad.GetState reads its buttons.
    /// </summary>
    public class Pad
    {
        public const int A = 0, B = 1, X = 2, Y = 3, Back = 4, Start = 6, LB = 9, RB = 10, Up = 11, Down = 12, Left = 13, Right = 14;

        delegate int AttachVirtual(int type, int axes, int buttons, int hats);
        delegate IntPtr Open(int index);
        delegate int SetButton(IntPtr joystick, int button, byte value);

        static AttachVirtual attach;
        static Open open;
        static SetButton setButton;

        readonly IntPtr joystick;

        public Pad()
        {
            if (attach == null)
            {
                IntPtr sdl = (IntPtr)typeof(Game).Assembly.GetType("Sdl").GetField("NativeLibrary").GetValue(null);
                attach = Marshal.GetDelegateForFunctionPointer<AttachVirtual>(NativeLibrary.GetExport(sdl, "SDL_JoystickAttachVirtual"));
                open = Marshal.GetDelegateForFunctionPointer<Open>(NativeLibrary.GetExport(sdl, "SDL_JoystickOpen"));
                setButton = Marshal.GetDelegateForFunctionPointer<SetButton>(NativeLibrary.GetExport(sdl, "SDL_JoystickSetVirtualButton"));
            }
            joystick = open(attach(1, 6, 15, 0));
            TestGame.Frames(3);
        }

        public void Hold(int button, bool down)
        {
            setButton(joystick, button, (byte)(down ? 1 : 0));
        }

        /// <summary>
        /// Presses and releases a button, a few frames each, as a player taps it.
        /// </summary>
        public void Press(int button)
        {
            Hold(button, true);
            TestGame.Frames(3);
            Hold(button, false);
            TestGame.Frames(3);
        }
    }
}
