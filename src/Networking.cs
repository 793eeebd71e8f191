/*
 * Wraps one XNA NetworkSession in a singleton that is created on the first use of Instance and
 * moves between the Unconnected, JoinedServer and Playing states. CreateSession and FindSessions
 * only start the asynchronous operation and return its IAsyncResult. JoinSession joins at once,
 * shows the lobby and hooks the session events. While the events are hooked, the host answers each
 * joining gamer by sending the current VersusRace.matchRules, which ProcessPackets on the other
 * machines copies into their own rules. When the game starts, the menus are cleared, a race
 * manager is chosen by session size and the events are unhooked.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using System.Diagnostics;

namespace Puzzwords
{
    public class Networking
    {
        private static Networking instance;
        public static Networking Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Networking();
                }
                return instance;
            }
        }
        /// <summary>
        /// The same writer and reader are reused for every packet sent and received.
        /// </summary>
        public NetworkSession networkSession;
        public PacketWriter packetWriter = new PacketWriter();
        public PacketReader packetReader = new PacketReader();

        public State state;
        public TimeSpan netGameTime;

        /// <summary>
        /// The four handlers are built once in the constructor, so HookSessionEvents and
        /// UnHookSessionEvents add and remove the same delegate instances. Hooking twice without
        /// unhooking would make each handler run twice per event.
        /// </summary>
        private EventHandler<NetworkSessionEndedEventArgs> sessionEndedHandler;
        private EventHandler<GameStartedEventArgs> gameStartedHandler;
        private EventHandler<GamerJoinedEventArgs> gamerJoinedHandler;
        private EventHandler<GamerLeftEventArgs> gamerLeftHandler;
        public Networking()
        {
            state = State.Unconnected;
            gamerJoinedHandler = new EventHandler<GamerJoinedEventArgs>(networkSession_GamerJoined);
            gamerLeftHandler = new EventHandler<GamerLeftEventArgs>(networkSession_GamerLeft);
            sessionEndedHandler = new EventHandler<NetworkSessionEndedEventArgs>(networkSession_SessionEnded);
            gameStartedHandler = new EventHandler<GameStartedEventArgs>(networkSession_GameStarted);
        }




        private void networkSession_SessionEnded(object sender, NetworkSessionEndedEventArgs e)
        {
            // Resets to Unconnected when the session ends while the events are hooked. The
            // reference is dropped here, not disposed.
            networkSession = null;
            state = State.Unconnected;
        }

        private void networkSession_GamerJoined(object sender, GamerJoinedEventArgs e)
        {
            Console.WriteLine(e.Gamer.Gamertag + " joined.");
            // Only the host sends the rules. The write order here must match the reads in
            // ProcessPackets exactly: type, win target, win condition, time limit, bomb attacks,
            // letter set, special word.
            if (networkSession.IsHost)
            {
                LocalNetworkGamer gamer = networkSession.Host as LocalNetworkGamer;
                packetWriter.Write((int)PacketTypes.RaceRules);
                packetWriter.Write(VersusRace.matchRules.winTarget);
                packetWriter.Write((int)VersusRace.matchRules.WinCondition);
                // The time limit is sent as whole minutes, so a limit of 2.5 minutes goes out as
                // 2, and the receiving side sets 2 minutes.
                packetWriter.Write((int)VersusRace.matchRules.timeLimit.TotalMinutes);
                packetWriter.Write(VersusRace.matchRules.bombAttacks);
                packetWriter.Write((int)VersusRace.matchRules.letters);
                packetWriter.Write(VersusRace.matchRules.specialWord);

                // SendData without a recipient goes to every gamer in the session. ReliableInOrder
                // delivers it, and in order after anything sent earlier.
                gamer.SendData(packetWriter, SendDataOptions.ReliableInOrder);
            }
        }
        /// <summary>
        /// These three statics configure CreateSession. With the default of 2 player slots, a
        /// started game gets NetworkRaceManager.
        /// </summary>
        public static NetworkSessionType sessionType = NetworkSessionType.PlayerMatch;
        public static int privateSlots = 0;
        public static int playerSlots = 2;
        private void networkSession_GameStarted(object sender, GameStartedEventArgs e)
        {
            Console.WriteLine("Game stated");
            Game1.Instance.menus.Clear();
            // Picks the manager by the session's MaxGamers: exactly 2 gives NetworkRaceManager,
            // and any other size gives BigNetworkRaceManager.
            if (networkSession.MaxGamers == 2)
            {
                Game1.Instance.scene.Add(new NetworkRaceManager());
            }
            else
            {
                Game1.Instance.scene.Add(new BigNetworkRaceManager());
            }

            Instance.state = State.Playing;
            // Unhooking here also removes the SessionEnded handler, so once play starts, an ending
            // session no longer resets networkSession or state through that handler.
            UnHookSessionEvents();
        }
        private void networkSession_GamerLeft(object sender, GamerLeftEventArgs e)
        {
            Console.WriteLine(e.Gamer.Gamertag + " left.");
        }
        /// <summary>
        /// Both this method and HookSessionEvents read networkSession, so they need it to be set.
        /// </summary>
        public void UnHookSessionEvents()
        {

            networkSession.GamerJoined -= gamerJoinedHandler;
            networkSession.GamerLeft -= gamerLeftHandler;
            networkSession.GameStarted -= gameStartedHandler;
            networkSession.SessionEnded -= sessionEndedHandler;
        }
        public void HookSessionEvents()
        {
            
            networkSession.GamerJoined += gamerJoinedHandler;
            networkSession.GamerLeft += gamerLeftHandler;
            networkSession.GameStarted += gameStartedHandler;
            networkSession.SessionEnded += sessionEndedHandler;
        }
        public IAsyncResult CreateSession()
        {
            IAsyncResult result = null;
            NetworkSessionType sType = sessionType;
            if (networkSession != null)
            {
                networkSession.Dispose();
            }
            NetworkSessionProperties properties = new NetworkSessionProperties();
            // These properties are published with the session. FindSessions and QuickJoinSession
            // filter on GAME_TYPE alone, so the version and win condition travel with the session
            // but are not matched on.
            properties[(int)PROPERTIES.GAME_VERSION] = Game1.VERSION;
            properties[(int)PROPERTIES.GAME_TYPE] = (int)GAMETYPE.RACE;
            properties[(int)PROPERTIES.WIN_CONDITION] = (int)VersusRace.matchRules.WinCondition;
            try
            {
                // Asks for one local gamer, playerSlots gamers in total and privateSlots reserved
                // slots. If the call throws, the failure is logged and null is returned, so
                // callers must check for null before waiting on the result.
                result = NetworkSession.BeginCreate(sType, 1, playerSlots, privateSlots, properties, null, null);
            }
            catch
            {
                Console.WriteLine("Couldn't create");
                return null;
            }
            return result;
        }
        public void CloseSession()
        {
            if (networkSession != null)
            {
                networkSession.Dispose();
                networkSession = null;
            }
            state = State.Unconnected;
        }
        public void QuickJoinSession()
        {
            if (networkSession != null)
            {
                networkSession.Dispose();
            }
            NetworkSessionProperties properties = new NetworkSessionProperties();
            properties[(int)PROPERTIES.GAME_TYPE] = (int)GAMETYPE.RACE;
            try
            {
                // Waits for the find, then joins the first session found.
                AvailableNetworkSessionCollection availableSessions = NetworkSession.EndFind(NetworkSession.BeginFind(sessionType, 1, properties, null, null));
                if (availableSessions.Count > 0)
                {
                    // The empty onFail means a null join result is simply ignored, and JoinSession
                    // handles its own exceptions.
                    JoinSession(availableSessions[0], delegate { });
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("{0}", e.Message));
            }
        }
        /// <summary>
        /// On success, shows the lobby and hooks the session events. A caught exception shows the
        /// network menu with its error message; any other failure calls onFail.
        /// </summary>
        public void JoinSession(AvailableNetworkSession session, EXEC_FUNC onFail)
        {
            try
            {
                // Join blocks until the session is joined or the call throws.
                networkSession = NetworkSession.Join(session);
            }
            catch(Exception e)
            {
                Game1.Instance.menus.ClearAll();
                Game1.Instance.scene.ClearAll();
                Game1.Instance.menus.addChild(new NetworkMenu());
                (Game1.Instance.menus[1] as NetworkMenu).errorMessage = NetworkMenu.GetErrorMessage(e);
                return;
            }
            if (networkSession != null)
            {
                Game1.Instance.menus.ClearAll();
                Game1.Instance.menus.addChild(new LobbyMenu());
                HookSessionEvents();
                // Events are hooked only after the lobby is shown, and the state moves to
                // JoinedServer. The host's rules packet then arrives through ProcessPackets.
                state = State.JoinedServer;
            }
            else
            {
                onFail();
            }
        }
        public IAsyncResult FindSessions()
        {
            if (networkSession != null)
            {
                networkSession.Dispose();
            }

            IAsyncResult result;
            NetworkSessionProperties properties = new NetworkSessionProperties();
            properties[(int)PROPERTIES.GAME_TYPE] = (int)GAMETYPE.RACE;
            try
            {
                // Searches for sessions with one local gamer and a matching GAME_TYPE. Returns
                // null if starting the search throws.
                result = NetworkSession.BeginFind(sessionType, 1, properties, null, null);
            }
            catch
            {
                result = null;
            }
            return result;
        }
        private void ProcessPackets()
        {
            // networkSession.Update in Update can raise SessionEnded, whose handler sets
            // networkSession to null, so this check keeps the read loop off a dropped session.
            if (networkSession == null) return;
            if (networkSession.LocalGamers.Count > 0)
            {
                // Only the first local gamer's queue is read, and it is drained completely each
                // frame. Each ReceiveData call loads the next packet into packetReader.
                while (networkSession.LocalGamers[0].IsDataAvailable)
                {
                    NetworkGamer sender;
                    networkSession.LocalGamers[0].ReceiveData(packetReader, out sender);
                    // Packets whose sender is local are skipped, so only rules from another
                    // machine are applied.
                    if (!sender.IsLocal)
                    {
                        PacketTypes type = (PacketTypes)packetReader.ReadInt32();
                        switch (type)
                        {
                            // Reads the fields in the same order the host writes them in
                            // networkSession_GamerJoined. For any other type, the rest of that
                            // packet is left unread.
                            case PacketTypes.RaceRules:
                                VersusRace.matchRules.winTarget = packetReader.ReadInt32();
                                VersusRace.matchRules.WinCondition = (VersusRace.WinCondition)packetReader.ReadInt32();
                                VersusRace.matchRules.timeLimit = TimeSpan.FromMinutes(packetReader.ReadInt32());
                                VersusRace.matchRules.bombAttacks = packetReader.ReadBoolean();
                                VersusRace.matchRules.letters = (VersusRace.LetterSet)packetReader.ReadInt32();
                                VersusRace.matchRules.specialWord = packetReader.ReadString();
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
        }
        public void Update(TimeSpan elapsedTime)
        {
            // IsDisposed is read on networkSession, so it must be set before this is called. A
            // disposed session stops all updating and packet reading.
            if (Instance.networkSession.IsDisposed)
            {
                return;
            }
            // Update runs before ProcessPackets so that the data and events it pumps are handled
            // in the same frame. netGameTime only grows while the session is live.
            networkSession.Update();
            netGameTime += elapsedTime;
            ProcessPackets();
        }

    }
}
