// Stand-in for XNA 3.1's Microsoft.Xna.Framework.GamerServices, the console's gamer services: the
// profiles signed in on each controller, their privileges and rich presence, and the Guide (the
// system overlay for sign-in, message boxes, the keyboard, the storage selector and Marketplace).
//
// Here one local profile, named after the OS user (Environment.UserName), is signed in on
// PlayerIndex.One when GamerServicesComponent is created, with online and purchase privileges.
// The game always runs as a trial: Guide.IsTrialMode is true, and the Marketplace sells nothing.
// The Guide is asynchronous like the console's: a Show or Begin call sets Guide.IsVisible, and
// GamerServicesComponent.Update finishes the call one frame later (counted in component updates):
// the result completes, the callback runs, and the Guide hides once no call is left open.
//
// Test hooks (static class GamerServicesStub; no game code calls them):
//   SignIn(PlayerIndex, string gamertag)  signs a profile in on a pad and returns it; if a profile
//                                         with another gamertag is there, it is signed out first.
//   SignOut(PlayerIndex)                  signs the pad's profile out and raises SignedInGamer.SignedOut.
//   SetTrialMode(bool)                    the only way to make Guide.IsTrialMode answer false.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class GamerServicesStub
    {
        internal static bool trialMode = true;
        internal static SignedInGamer[] pads = new SignedInGamer[4];

        public static SignedInGamer SignIn(PlayerIndex index, string gamertag)
        {
            SignedInGamer gamer = pads[(int)index];
            if (gamer != null && gamer.Gamertag == gamertag)
                return gamer;
            if (gamer != null)
                SignOut(index);
            gamer = new SignedInGamer(gamertag, index);
            pads[(int)index] = gamer;
            return gamer;
        }

        public static void SignOut(PlayerIndex index)
        {
            SignedInGamer gamer = pads[(int)index];
            if (gamer == null)
                return;
            pads[(int)index] = null;
            SignedInGamer.RaiseSignedOut(gamer);
        }

        public static void SetTrialMode(bool value)
        {
            trialMode = value;
        }
    }

    public abstract class Gamer
    {
        private static SignedInGamerCollection signedInGamers = new SignedInGamerCollection();

        protected Gamer(string gamertag)
        {
            Gamertag = gamertag;
        }

        public string Gamertag { get; private set; }
        public object Tag { get; set; }

        public static SignedInGamerCollection SignedInGamers { get { return signedInGamers; } }
    }

    public class SignedInGamer : Gamer
    {
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        internal SignedInGamer(string gamertag, PlayerIndex playerIndex)
            : base(gamertag)
        {
            PlayerIndex = playerIndex;
            Privileges = new GamerPrivileges();
            Presence = new GamerPresence();
        }

        public PlayerIndex PlayerIndex { get; private set; }
        public GamerPrivileges Privileges { get; private set; }
        public GamerPresence Presence { get; private set; }

        internal static void RaiseSignedOut(SignedInGamer gamer)
        {
            if (SignedOut != null)
                SignedOut(null, new SignedOutEventArgs(gamer));
        }
    }

    /// <summary>
    /// The gamers signed in now, in pad order.
    /// </summary>
    public class SignedInGamerCollection : IEnumerable<SignedInGamer>
    {
        internal SignedInGamerCollection() { }

        /// <summary>
        /// The gamer signed in on that pad, or null.
        /// </summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get { return GamerServicesStub.pads[(int)index]; }
        }

        public int Count
        {
            get
            {
                int count = 0;
                foreach (SignedInGamer gamer in this)
                    count++;
                return count;
            }
        }

        public IEnumerator<SignedInGamer> GetEnumerator()
        {
            foreach (SignedInGamer gamer in (SignedInGamer[])GamerServicesStub.pads.Clone())
                if (gamer != null)
                    yield return gamer;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class GamerPrivileges
    {
        public bool AllowOnlineSessions { get { return true; } }
        public bool AllowPurchaseContent { get { return true; } }
    }

    public class GamerPresence
    {
        public GamerPresenceMode PresenceMode { get; set; }
        public int PresenceValue { get; set; }
    }

    /// <summary>
    /// Only the names the game uses. The game also casts bare numbers (6, 12, 26, 37, 43) to this
    /// type; the names start at 100 so that those stay apart from them.
    /// </summary>
    public enum GamerPresenceMode
    {
        AtMenu = 100,
        Idling,
        Multiplayer,
        Score,
        TimeAttack,
        TryingForRecord,
        VersusComputer,
    }

    public enum MessageBoxIcon
    {
        Error,
    }

    public class SignedInEventArgs : EventArgs { }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedOutEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }

    public class GamerPrivilegeException : Exception { }

    /// <summary>
    /// Signs the local profile in when created, and finishes the Guide's open calls in Update.
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
            GamerServicesStub.SignIn(PlayerIndex.One, Environment.UserName);
        }

        public override void Update(GameTime gameTime)
        {
            Guide.Update();
            base.Update(gameTime);
        }
    }

    /// <summary>
    /// One open Guide call, and the IAsyncResult its callback and End method receive.
    /// </summary>
    internal class GuideCall : IAsyncResult
    {
        public AsyncCallback callback;
        public object value;
        public Action onFinish;
        public int madeAt;
        private ManualResetEvent done = new ManualResetEvent(false);

        public GuideCall(object value, AsyncCallback callback, object state)
        {
            this.value = value;
            this.callback = callback;
            AsyncState = state;
        }

        public object AsyncState { get; private set; }
        public bool IsCompleted { get; private set; }
        public bool CompletedSynchronously { get { return false; } }
        public WaitHandle AsyncWaitHandle { get { return done; } }

        public void Finish()
        {
            if (onFinish != null)
                onFinish();
            IsCompleted = true;
            done.Set();
            if (callback != null)
                callback(this);
        }
    }

    public static class Guide
    {
        private static List<GuideCall> open = new List<GuideCall>();
        private static int updates;

        public static bool IsTrialMode { get { return GamerServicesStub.trialMode; } }
        public static bool IsVisible { get; private set; }

        private static GuideCall Show(GuideCall call)
        {
            call.madeAt = updates;
            open.Add(call);
            IsVisible = true;
            return call;
        }

        /// <summary>
        /// Called by GamerServicesComponent.Update. A call made before update n is finished by
        /// update n + 1, so the menus, which run before the components, see the Guide open for a
        /// frame first.
        /// </summary>
        internal static void Update()
        {
            updates++;
            List<GuideCall> ready = open.FindAll(delegate(GuideCall c) { return updates > c.madeAt + 1; });
            foreach (GuideCall call in ready)
            {
                open.Remove(call);
                call.Finish();
            }
            IsVisible = open.Count > 0;
        }

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            GuideCall call = new GuideCall(null, null, null);
            call.onFinish = delegate
            {
                if (Gamer.SignedInGamers[PlayerIndex.One] == null)
                    GamerServicesStub.SignIn(PlayerIndex.One, Environment.UserName);
            };
            Show(call);
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            Show(new GuideCall(null, null, null));
        }

        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine(title + ": " + text);
            return Show(new GuideCall((int?)0, callback, state));
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            return Show(new GuideCall(new StorageDevice(), callback, state));
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return ((GuideCall)result).value as StorageDevice;
        }

        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description, string defaultText, AsyncCallback callback, object state)
        {
            return Show(new GuideCall(defaultText, callback, state));
        }

        public static string EndShowKeyboardInput(IAsyncResult result)
        {
            return ((GuideCall)result).value as string;
        }
    }
}
