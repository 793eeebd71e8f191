using System;
using System.Collections.Generic;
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
            platform = Get<object>(Game, "Platform");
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
                // As EndGame does: ends the definition lookup of a game dropped here without it.
                Puzzle.StopBackgroundThread();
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
        /// Holds a button of Pad1 until the game has taken it and then lets it go, so that a press
        /// is neither missed nor seen again by the menu that comes next.
        /// </summary>
        public static void Tap(int button, Func<bool> taken, string what)
        {
            Pad1.Hold(button, true);
            try
            {
                Until(taken, 60, what);
            }
            finally
            {
                Pad1.Hold(button, false);
                Frames(1);
            }
        }

        /// <summary>
        /// Waits until the top menu takes input and moves its selection down to the item whose
        /// text holds the given text.
        /// </summary>
        public static Menu MoveTo(string text)
        {
            return MoveTo(WaitForInput(), text);
        }

        /// <summary>
        /// Moves a menu's selection down to the item whose text holds the given text; Down is
        /// held, and the menu repeats it, until the item is selected.
        /// </summary>
        public static Menu MoveTo(Menu menu, string text)
        {
            Assert.True(menu.OfType<MenuItem>().Any(item => item.text.Contains(text)), "no item \"" + text + "\" in " + menu.GetType().Name);
            if (!menu.SelectedItem.text.Contains(text))
            {
                Tap(Pad.Down, () => menu.SelectedItem.text.Contains(text), "\"" + text + "\" in " + menu.GetType().Name);
            }
            return menu;
        }

        /// <summary>
        /// Moves a menu's selection to the item and presses A on it, until the menu has taken the
        /// choice; the item acts some frames later.
        /// </summary>
        public static void Choose(Menu menu, string text)
        {
            MoveTo(menu, text);
            Tap(Pad.A, () => menu.selectionMade, "the choice of \"" + text + "\"");
        }

        /// <summary>
        /// Chooses the item of the top menu whose text holds the given text, once the menu takes
        /// input, and waits for the item to act.
        /// </summary>
        public static void Select(string text)
        {
            Choose(WaitForInput(), text);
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
            Until(condition, maxFrames, what, () => Frames(1));
        }

        /// <summary>
        /// Runs frames, each by the given step, until the condition holds; fails the test after
        /// maxFrames.
        /// </summary>
        public static void Until(Func<bool> condition, int maxFrames, string what, Action frame)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                    return;
                frame();
            }
            Assert.True(condition(), "timed out waiting for " + what);
        }

        public static string SavedFile(string name)
        {
            return Path.Combine(SaveFolder, "Puzzwords", name);
        }

        /// <summary>
        /// The menus a board shows over itself (tutorial, pause, game over, level up, a race's
        /// result), which are not in Game1.menus.
        /// </summary>
        public static IEnumerable<Menu> BoardMenus(Puzzle board)
        {
            return Get<MovieClip>(board, "menus").OfType<Menu>();
        }

        /// <summary>
        /// The menu the board shows over itself, or null.
        /// </summary>
        public static Menu MenuOf(Puzzle board)
        {
            return BoardMenus(board).LastOrDefault();
        }

        /// <summary>
        /// Lays letter blocks on a board from left to right, from column px of row py.
        /// </summary>
        public static void Place(Puzzle board, int px, int py, string letters)
        {
            foreach (char letter in letters)
            {
                Block block = new Block(letter);
                block.px = px++;
                block.py = py;
                block.parent = board;
                board.blocks[block.ID] = block;
            }
        }

        /// <summary>
        /// A field of the type or of a type it derives from, public or not, instance or static.
        /// </summary>
        static FieldInfo Field(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (field != null)
                    return field;
            }
            throw new MissingFieldException(name);
        }

        public static T Get<T>(object obj, string name)
        {
            return (T)Field(obj.GetType(), name).GetValue(obj);
        }

        public static T GetStatic<T>(Type type, string name)
        {
            return (T)Field(type, name).GetValue(null);
        }

        public static void Set(object obj, string name, object value)
        {
            Field(obj.GetType(), name).SetValue(obj, value);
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
                IntPtr sdl = TestGame.GetStatic<IntPtr>(typeof(Game).Assembly.GetType("Sdl"), "NativeLibrary");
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
