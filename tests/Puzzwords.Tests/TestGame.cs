using System;
using System.IO;
using System.Linq;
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
        /// <summary>
        /// The pad that claimed player one on the title screen.
        /// </summary>
        public static Pad Pad1;
        public static bool SawIntro;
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
            // One update a frame, even when the machine is slow, so that a press held for some
            // frames is seen by the game for that many updates.
            Game.MaxElapsedTime = Game.TargetElapsedTime;
            platform = typeof(Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);
            pollEvents = platform.GetType().GetMethod("SdlRunLoop", BindingFlags.NonPublic | BindingFlags.Instance);
            Pad1 = new Pad();
            Until(() => { SawIntro |= Game.scene.Count > 0 && Game.scene[0] is Intro; return TopMenu is StartMenu; }, 400, "the title screen");
            return Game;
        }

        /// <summary>
        /// The menu on top: the last one in Game1.menus that is not being deleted.
        /// </summary>
        public static Menu TopMenu
        {
            get { return Game.menus.OfType<Menu>().LastOrDefault(m => !m.delete); }
        }

        /// <summary>
        /// Brings the game to its main menu: through the title screen the first time, as a player
        /// does, and afterwards the way the game itself returns there after a game.
        /// </summary>
        public static MainMenu ToMainMenu()
        {
            Start();
            if (TopMenu is StartMenu)
            {
                WaitForInput();
                Pad1.Press(Pad.Start);
                Until(() => TopMenu is MainMenu, 200, "the main menu");
            }
            else
            {
                Game.scene.Clear();
                Game.menus.Clear();
                Game.menus.Add(new MainMenu(Players.Instance[0].input.playerIndex));
                Game.GameState = GameState.Begin;
            }
            return (MainMenu)WaitForInput();
        }

        /// <summary>
        /// Waits until the top menu has slid in far enough to take input.
        /// </summary>
        public static Menu WaitForInput()
        {
            Until(() => TopMenu != null && (!TopMenu.fadeIn || TopMenu.fadeTimer > TimeSpan.FromSeconds(0.8)), 100, "a menu to take input");
            Frames(8);
            return TopMenu;
        }

        /// <summary>
        /// Moves the top menu's selection down to the item whose text holds the given text, and
        /// presses A on it.
        /// </summary>
        public static void Select(string text)
        {
            Menu menu = WaitForInput();
            for (int i = 0; !menu.SelectedItem.text.Contains(text); i++)
            {
                Assert.True(i < menu.Count, "no item \"" + text + "\" in " + menu.GetType().Name);
                Pad1.Press(Pad.Down);
            }
            Pad1.Press(Pad.A);
            Frames(25);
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
