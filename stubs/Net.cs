// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Net: Xbox LIVE / System Link sessions and the
// peer-to-peer packets sent between their gamers. Everything runs in this process. Each
// NetworkSession object is one machine; the sessions that machines create are kept in one list
// shared by the process, so finding and joining works between NetworkSession objects.
// - The Begin* calls complete at once: IsCompleted is true and the callback has run. Errors are
//   thrown by the matching End* call.
// - A session's host is the first gamer in Gamer.SignedInGamers. Join takes as its local gamer the
//   first signed-in gamer not yet in that session, so a test that joins in the same process signs
//   a second profile in on another pad first (with the GamerServices test hook).
// - Events (GamerJoined, GamerLeft, GameStarted, GameEnded, SessionEnded) are queued and raised
//   from each machine's Update(), in the order they happened; SessionState changes there too.
//   Disposing a machine makes the others see its gamers leave; when it is the host's, the session
//   closes and they then get SessionEnded (there is no host migration). EndGame clears IsReady.
//   A GamerJoined handler added later is called at once for each gamer the machine has already
//   reported (BigNetworkRaceManager hooks it when the game starts and builds its table from it).
// - SendData queues a copy of the packet for every gamer of the session, the sender included, or
//   only for the recipient. Packets are available to ReceiveData at once.
//
// Test hooks:
// - NetworkSession.AcceptInvite(SignedInGamer gamer, NetworkSession session) accepts an invite to
//   the session that `session` (any machine in it) belongs to and raises InviteAccepted;
//   NetworkSession.JoinInvited then joins that session with `gamer` as its local gamer.
// - NetworkSession.ResetSessions() forgets every open session and any accepted invite.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType { Local, SystemLink, PlayerMatch, Ranked }

    public enum NetworkSessionState { Lobby, Playing }

    [Flags]
    public enum SendDataOptions { Reliable = 1, InOrder = 2, ReliableInOrder = Reliable | InOrder }

    public enum NetworkSessionJoinError { SessionNotFound, SessionNotJoinable, SessionFull }

    public class NetworkException : Exception
    {
        public NetworkException(string message) : base(message) { }
    }

    public class NetworkNotAvailableException : NetworkException
    {
        public NetworkNotAvailableException(string message) : base(message) { }
    }

    public class NetworkSessionJoinException : NetworkException
    {
        public NetworkSessionJoinException(string message, NetworkSessionJoinError joinError) : base(message)
        {
            JoinError = joinError;
        }

        public NetworkSessionJoinError JoinError { get; private set; }
    }

    // Eight integer slots that describe a session; a search matches the slots it sets.
    public class NetworkSessionProperties
    {
        private int?[] slots = new int?[8];

        public int? this[int index]
        {
            get { return slots[index]; }
            set { slots[index] = value; }
        }

        internal NetworkSessionProperties Copy()
        {
            NetworkSessionProperties copy = new NetworkSessionProperties();
            slots.CopyTo(copy.slots, 0);
            return copy;
        }

        // True when every slot set in this filter equals the same slot of the session.
        internal bool Matches(NetworkSessionProperties session)
        {
            for (int i = 0; i < slots.Length; i++)
            {
                if (slots[i] != null && slots[i] != session.slots[i]) return false;
            }
            return true;
        }
    }

    public class PacketWriter : BinaryWriter
    {
        public PacketWriter() : base(new MemoryStream()) { }

        // Returns the bytes written so far and empties the writer.
        internal byte[] TakeData()
        {
            Flush();
            MemoryStream stream = (MemoryStream)BaseStream;
            byte[] data = stream.ToArray();
            stream.SetLength(0);
            return data;
        }
    }

    public class PacketReader : BinaryReader
    {
        public PacketReader() : base(new MemoryStream()) { }

        public int Length { get { return (int)BaseStream.Length; } }
        public int Position
        {
            get { return (int)BaseStream.Position; }
            set { BaseStream.Position = value; }
        }

        internal void Load(byte[] data)
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            stream.SetLength(0);
            stream.Write(data, 0, data.Length);
            stream.Position = 0;
        }
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        public GamerJoinedEventArgs(NetworkGamer gamer) { Gamer = gamer; }

        public NetworkGamer Gamer { get; private set; }
    }

    public class GamerLeftEventArgs : EventArgs
    {
        public GamerLeftEventArgs(NetworkGamer gamer) { Gamer = gamer; }

        public NetworkGamer Gamer { get; private set; }
    }

    public class GameStartedEventArgs : EventArgs { }
    public class GameEndedEventArgs : EventArgs { }
    public class NetworkSessionEndedEventArgs : EventArgs { }

    public class InviteAcceptedEventArgs : EventArgs
    {
        public InviteAcceptedEventArgs(SignedInGamer gamer) { Gamer = gamer; }

        public SignedInGamer Gamer { get; private set; }
    }

    // A gamer as one machine sees it. Each machine has its own NetworkGamer objects (and so its
    // own Tag); the state they share (ready flag, packets) lives in the Member behind them.
    public class NetworkGamer : Gamer
    {
        internal readonly NetworkSession.Member member;
        internal readonly NetworkSession session;

        internal NetworkGamer(NetworkSession.Member member, NetworkSession session) : base(member.SignedIn.Gamertag)
        {
            this.member = member;
            this.session = session;
        }

        // True only on the machine that owns this gamer.
        public bool IsLocal { get { return member.Owner == session; } }
        public bool IsReady { get { return member.IsReady; } }
        public bool HasVoice { get { return false; } }
        public bool IsTalking { get { return false; } }
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        internal LocalNetworkGamer(NetworkSession.Member member, NetworkSession session) : base(member, session) { }

        // Set by this machine, seen by every machine in the session.
        public new bool IsReady
        {
            get { return member.IsReady; }
            set { member.IsReady = value; }
        }

        public bool IsDataAvailable { get { return member.Inbox.Count > 0; } }

        // Queues the writer's bytes for every gamer in the session, this one included, and
        // empties the writer.
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            SendData(data, options, null);
        }

        // Queues the writer's bytes for the recipient only (everyone when it is null) and
        // empties the writer.
        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            byte[] bytes = data.TakeData();
            if (session.IsDisposed) return;
            foreach (NetworkSession.Member to in session.shared.Members)
            {
                if (recipient == null || recipient.member == to)
                {
                    to.Inbox.Enqueue(new NetworkSession.Packet { Data = bytes, Sender = member });
                }
            }
        }

        // Loads the next packet into the reader and returns its length. The sender is this
        // machine's own view of the gamer who sent it.
        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            if (member.Inbox.Count == 0) throw new InvalidOperationException("No packet is available.");
            NetworkSession.Packet packet = member.Inbox.Dequeue();
            data.Load(packet.Data);
            sender = session.ViewOf(packet.Sender);
            return packet.Data.Length;
        }
    }

    public class AvailableNetworkSession
    {
        internal readonly NetworkSession.SharedSession shared;

        internal AvailableNetworkSession(NetworkSession.SharedSession shared)
        {
            this.shared = shared;
            HostGamertag = shared.Host.SignedIn.Gamertag;
            CurrentGamerCount = shared.Members.Count;
            OpenPublicGamerSlots = shared.OpenPublicSlots;
        }

        public string HostGamertag { get; private set; }
        public int CurrentGamerCount { get; private set; }
        public int OpenPublicGamerSlots { get; private set; }
        public NetworkSessionProperties SessionProperties { get { return shared.Properties; } }
    }

    public class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> sessions) : base(sessions) { }
    }

    // One machine's place in a session.
    public class NetworkSession : IDisposable
    {
        #region Process-wide state

        // A session as all its machines share it.
        internal class SharedSession
        {
            public NetworkSessionType Type;
            public int MaxGamers;
            public int PrivateSlots;
            public NetworkSessionProperties Properties;
            public NetworkSessionState State = NetworkSessionState.Lobby;
            public bool AllowJoinInProgress;
            public bool AllowHostMigration;
            public Member Host;
            public List<Member> Members = new List<Member>();
            public List<NetworkSession> Machines = new List<NetworkSession>();

            public int OpenPrivateSlots
            {
                get { return Math.Max(0, PrivateSlots - Members.FindAll(m => m.InPrivateSlot).Count); }
            }

            public int OpenPublicSlots
            {
                get { return Math.Max(0, MaxGamers - PrivateSlots - Members.FindAll(m => !m.InPrivateSlot).Count); }
            }
        }

        // A gamer in a session: the signed-in profile, the machine that owns it, its ready flag
        // and the packets waiting for it.
        internal class Member
        {
            public SignedInGamer SignedIn;
            public NetworkSession Owner;
            public bool IsReady;
            public bool InPrivateSlot;
            public Queue<Packet> Inbox = new Queue<Packet>();
        }

        internal class Packet
        {
            public byte[] Data;
            public Member Sender;
        }

        private class AsyncResult : IAsyncResult
        {
            public object Result;
            public Exception Error;

            public AsyncResult(object state) { AsyncState = state; }

            public object AsyncState { get; private set; }
            public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }

        private static List<SharedSession> openSessions = new List<SharedSession>();
        private static SharedSession invitedSession;
        private static SignedInGamer invitedGamer;

        public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted;

        // Test hook: forgets every open session and any accepted invite.
        public static void ResetSessions()
        {
            openSessions.Clear();
            invitedSession = null;
            invitedGamer = null;
        }

        // Test hook: the gamer accepts an invite to the session that the given machine is in;
        // raises InviteAccepted. JoinInvited then joins that session.
        public static void AcceptInvite(SignedInGamer gamer, NetworkSession session)
        {
            invitedSession = session.shared;
            invitedGamer = gamer;
            if (InviteAccepted != null) InviteAccepted(null, new InviteAcceptedEventArgs(gamer));
        }

        private static IAsyncResult Complete(Func<object> work, AsyncCallback callback, object state)
        {
            AsyncResult result = new AsyncResult(state);
            try
            {
                result.Result = work();
            }
            catch (Exception e)
            {
                result.Error = e;
            }
            if (callback != null) callback(result);
            return result;
        }

        private static object End(IAsyncResult result)
        {
            AsyncResult ours = result as AsyncResult;
            if (ours == null) throw new ArgumentException("Not a NetworkSession async result.", "result");
            if (ours.Error != null) throw ours.Error;
            return ours.Result;
        }

        public static IAsyncResult BeginCreate(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties, AsyncCallback callback, object asyncState)
        {
            return Complete(() => Create(sessionType, maxGamers, privateGamerSlots, sessionProperties), callback, asyncState);
        }

        public static NetworkSession EndCreate(IAsyncResult result)
        {
            return (NetworkSession)End(result);
        }

        private static NetworkSession Create(NetworkSessionType sessionType, int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties)
        {
            SignedInGamer host = null;
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                host = gamer;
                break;
            }
            if (host == null) throw new InvalidOperationException("A session needs a signed-in gamer.");
            SharedSession shared = new SharedSession();
            shared.Type = sessionType;
            shared.MaxGamers = maxGamers;
            shared.PrivateSlots = privateGamerSlots;
            shared.Properties = sessionProperties != null ? sessionProperties.Copy() : new NetworkSessionProperties();
            openSessions.Add(shared);
            NetworkSession session = new NetworkSession(shared, host, false);
            shared.Host = session.localGamers[0].member;
            return session;
        }

        public static IAsyncResult BeginFind(NetworkSessionType sessionType, int maxLocalGamers, NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
        {
            return Complete(() =>
            {
                List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
                foreach (SharedSession shared in openSessions)
                {
                    bool matches = searchProperties == null || searchProperties.Matches(shared.Properties);
                    if (shared.Type == sessionType && shared.OpenPublicSlots > 0 && matches)
                    {
                        found.Add(new AvailableNetworkSession(shared));
                    }
                }
                return new AvailableNetworkSessionCollection(found);
            }, callback, asyncState);
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            return (AvailableNetworkSessionCollection)End(result);
        }

        // Joins as a new machine whose local gamer is the first signed-in gamer not yet in the
        // session.
        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            SharedSession shared = availableSession.shared;
            CheckJoinable(shared);
            if (shared.OpenPublicSlots == 0)
            {
                throw new NetworkSessionJoinException("The session is full.", NetworkSessionJoinError.SessionFull);
            }
            SignedInGamer joiner = null;
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if (!shared.Members.Exists(m => m.SignedIn == gamer))
                {
                    joiner = gamer;
                    break;
                }
            }
            if (joiner == null) throw new InvalidOperationException("No signed-in gamer is left to join with.");
            return new NetworkSession(shared, joiner, false);
        }

        // Joins the session of the invite accepted last (see AcceptInvite), with the gamer who
        // accepted it; a private slot is taken if one is open.
        public static NetworkSession JoinInvited(int maxLocalGamers)
        {
            if (invitedSession == null) throw new InvalidOperationException("No invite has been accepted.");
            SharedSession shared = invitedSession;
            SignedInGamer gamer = invitedGamer;
            invitedSession = null;
            invitedGamer = null;
            CheckJoinable(shared);
            if (shared.OpenPrivateSlots > 0) return new NetworkSession(shared, gamer, true);
            if (shared.OpenPublicSlots > 0) return new NetworkSession(shared, gamer, false);
            throw new NetworkSessionJoinException("The session is full.", NetworkSessionJoinError.SessionFull);
        }

        private static void CheckJoinable(SharedSession shared)
        {
            if (!openSessions.Contains(shared))
            {
                throw new NetworkSessionJoinException("The session no longer exists.", NetworkSessionJoinError.SessionNotFound);
            }
            if (shared.State == NetworkSessionState.Playing && !shared.AllowJoinInProgress)
            {
                throw new NetworkSessionJoinException("The game has started.", NetworkSessionJoinError.SessionNotJoinable);
            }
        }

        #endregion

        #region One machine

        private enum Happening { Joined, Left, GameStarted, GameEnded, SessionEnded }

        internal readonly SharedSession shared;
        private Dictionary<Member, NetworkGamer> views = new Dictionary<Member, NetworkGamer>();
        private List<NetworkGamer> allGamers = new List<NetworkGamer>();
        private List<LocalNetworkGamer> localGamers = new List<LocalNetworkGamer>();
        private Queue<KeyValuePair<Happening, Member>> pending = new Queue<KeyValuePair<Happening, Member>>();
        private NetworkSessionState sessionState;

        // Adds the gamer to the shared session as this machine's local gamer. This machine sees
        // the gamers already there at once and gets GamerJoined for each of them and then for
        // itself; the other machines get GamerJoined for the newcomer.
        private NetworkSession(SharedSession shared, SignedInGamer gamer, bool inPrivateSlot)
        {
            this.shared = shared;
            sessionState = shared.State;
            Member member = new Member();
            member.SignedIn = gamer;
            member.Owner = this;
            member.InPrivateSlot = inPrivateSlot;
            foreach (NetworkSession machine in shared.Machines)
            {
                machine.pending.Enqueue(new KeyValuePair<Happening, Member>(Happening.Joined, member));
            }
            shared.Members.Add(member);
            shared.Machines.Add(this);
            foreach (Member m in shared.Members)
            {
                AddView(m);
                pending.Enqueue(new KeyValuePair<Happening, Member>(Happening.Joined, m));
            }
        }

        private EventHandler<GamerJoinedEventArgs> gamerJoined;

        public event EventHandler<GamerJoinedEventArgs> GamerJoined
        {
            add
            {
                gamerJoined += value;
                foreach (NetworkGamer gamer in allGamers.ToArray())
                {
                    if (!pending.Contains(new KeyValuePair<Happening, Member>(Happening.Joined, gamer.member)))
                    {
                        value(this, new GamerJoinedEventArgs(gamer));
                    }
                }
            }
            remove { gamerJoined -= value; }
        }
        public event EventHandler<GamerLeftEventArgs> GamerLeft;
        public event EventHandler<GameStartedEventArgs> GameStarted;
        public event EventHandler<GameEndedEventArgs> GameEnded;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        public ReadOnlyCollection<NetworkGamer> AllGamers { get { return allGamers.AsReadOnly(); } }
        public ReadOnlyCollection<LocalNetworkGamer> LocalGamers { get { return localGamers.AsReadOnly(); } }
        public NetworkGamer Host { get { return ViewOf(shared.Host); } }
        public bool IsHost { get { return shared.Host.Owner == this; } }
        public bool IsEveryoneReady { get { return allGamers.TrueForAll(g => g.IsReady); } }
        public int MaxGamers { get { return shared.MaxGamers; } }
        public NetworkSessionProperties SessionProperties { get { return shared.Properties; } }

        // Changes when this machine's Update raises GameStarted or GameEnded.
        public NetworkSessionState SessionState { get { return sessionState; } }

        public bool AllowJoinInProgress
        {
            get { return shared.AllowJoinInProgress; }
            set { shared.AllowJoinInProgress = value; }
        }

        public bool AllowHostMigration
        {
            get { return shared.AllowHostMigration; }
            set { shared.AllowHostMigration = value; }
        }

        public bool IsDisposed { get; private set; }

        // This machine's view of the member, made on first use.
        internal NetworkGamer ViewOf(Member member)
        {
            NetworkGamer view;
            if (!views.TryGetValue(member, out view))
            {
                view = member.Owner == this ? new LocalNetworkGamer(member, this) : new NetworkGamer(member, this);
                views[member] = view;
            }
            return view;
        }

        private NetworkGamer AddView(Member member)
        {
            NetworkGamer view = ViewOf(member);
            if (!allGamers.Contains(view))
            {
                allGamers.Add(view);
                if (view is LocalNetworkGamer)
                {
                    localGamers.Add((LocalNetworkGamer)view);
                }
            }
            return view;
        }

        private void TellMachines(Happening happening, Member member)
        {
            foreach (NetworkSession machine in shared.Machines)
            {
                machine.pending.Enqueue(new KeyValuePair<Happening, Member>(happening, member));
            }
        }

        // Host only. Every machine's Update then raises GameStarted; a second call before the
        // game ends does nothing.
        public void StartGame()
        {
            if (!IsHost) throw new InvalidOperationException("Only the host can start the game.");
            if (shared.State == NetworkSessionState.Playing) return;
            shared.State = NetworkSessionState.Playing;
            TellMachines(Happening.GameStarted, null);
        }

        // Host only. Clears every gamer's ready flag; every machine's Update then raises
        // GameEnded. A second call before the next game starts does nothing.
        public void EndGame()
        {
            if (!IsHost) throw new InvalidOperationException("Only the host can end the game.");
            if (shared.State == NetworkSessionState.Lobby) return;
            shared.State = NetworkSessionState.Lobby;
            foreach (Member m in shared.Members)
            {
                m.IsReady = false;
            }
            TellMachines(Happening.GameEnded, null);
        }

        // Raises the events queued for this machine, in the order they happened.
        public void Update()
        {
            for (int n = pending.Count; n > 0 && !IsDisposed; n--)
            {
                KeyValuePair<Happening, Member> next = pending.Dequeue();
                switch (next.Key)
                {
                    case Happening.Joined:
                        NetworkGamer joined = AddView(next.Value);
                        if (gamerJoined != null) gamerJoined(this, new GamerJoinedEventArgs(joined));
                        break;
                    case Happening.Left:
                        NetworkGamer left = ViewOf(next.Value);
                        allGamers.Remove(left);
                        localGamers.Remove(left as LocalNetworkGamer);
                        if (GamerLeft != null) GamerLeft(this, new GamerLeftEventArgs(left));
                        break;
                    case Happening.GameStarted:
                        sessionState = NetworkSessionState.Playing;
                        if (GameStarted != null) GameStarted(this, new GameStartedEventArgs());
                        break;
                    case Happening.GameEnded:
                        sessionState = NetworkSessionState.Lobby;
                        if (GameEnded != null) GameEnded(this, new GameEndedEventArgs());
                        break;
                    case Happening.SessionEnded:
                        if (SessionEnded != null) SessionEnded(this, new NetworkSessionEndedEventArgs());
                        break;
                }
            }
        }

        // Leaves the session: the other machines get GamerLeft for this machine's gamers. When
        // this machine is the host, the session closes and they then get SessionEnded.
        public void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
            shared.Machines.Remove(this);
            foreach (LocalNetworkGamer gamer in localGamers)
            {
                shared.Members.Remove(gamer.member);
                TellMachines(Happening.Left, gamer.member);
            }
            if (IsHost && openSessions.Remove(shared)) TellMachines(Happening.SessionEnded, null);
        }

        #endregion
    }
}
