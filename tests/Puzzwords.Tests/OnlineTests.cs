using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Highscores;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace Puzzwords.Tests
{
    /// <summary>
    /// Xbox LIVE: the trial lock, a two-player and a three-player race between the game and other
    /// machines that the test runs in this process (stubs/Net.cs), an accepted invite, and the
    /// rules and error messages these rest on.
    /// </summary>
    public class OnlineTests : IDisposable
    {
        readonly VersusRace.RaceRules savedRules;
        Peer rival;

        /// <summary>
        /// Dispose puts back everything the tests change: the rules, the sessions, the extra
        /// profiles and the trial.
        /// </summary>
        public OnlineTests()
        {
            TestGame.Start();
            savedRules = VersusRace.matchRules;
        }

        public void Dispose()
        {
            if (rival != null)
                rival.Leave();
            Networking.Instance.CloseSession();
            NetworkSession.ResetSessions();
            Networking.playerSlots = 2;
            GamerServicesStub.SignOut(PlayerIndex.Two);
            GamerServicesStub.SignOut(PlayerIndex.Three);
            GamerServicesStub.SetTrialMode(true);
            VersusRace.matchRules = savedRules;
        }

        [Fact]
        public void TrialXboxLiveOpensTheUnlockScreenAndAnInviteIsRefusedWithItsMessage()
        {
            TestGame.ToMainMenu();
            TestGame.Select("X B O X");
            TestGame.Until(() => TestGame.TopMenu is UnlockGameMenu, 60, "the unlock screen");

            TestGame.ToMainMenu();
            NetworkSession.AcceptInvite(Players.Instance[0].gamer, Host());
            Assert.Equal("Online sessions not available in trial mode.", TestGame.Game.errorPopup);
            TestGame.Until(() => Guide.IsVisible, 5, "the message box");
            TestGame.Until(() => TestGame.Game.errorPopup == null && !Guide.IsVisible, 10, "the message box to close");
            Assert.Null(Networking.Instance.networkSession);
            Assert.IsType<MainMenu>(TestGame.TopMenu);
        }

        [Fact]
        public void TwoPlayerRaceIsCreatedJoinedReadiedStartedAndPlayedWithPacketsMovingTheOtherBoard()
        {
            GamerServicesStub.SetTrialMode(false);
            TestGame.ToMainMenu();
            CreateSession(2);
            Assert.False(HighscoreComponent.Global.Enabled);

            rival = new Peer(PlayerIndex.Two, "Rival");
            Frames(5);
            Assert.Equal(2, Networking.Instance.networkSession.AllGamers.Count);
            rival.Session.LocalGamers[0].IsReady = true;
            TestGame.Pad1.Press(Pad.A);
            Frames(5);
            Assert.Equal("- Start Game -", TestGame.TopMenu.SelectedItem.text);
            TestGame.Pad1.Press(Pad.A);
            Frames(5);
            Assert.IsType<NetworkRaceManager>(TestGame.Game.scene.Single());
            Assert.NotNull(rival.Manager);

            NetworkSession session = Networking.Instance.networkSession;
            NetworkRace mine = (NetworkRace)session.LocalGamers[0].Tag;
            NetworkRace rivalSeen = (NetworkRace)session.AllGamers.Single(g => !g.IsLocal).Tag;
            NetworkRace mineSeen = (NetworkRace)rival.Session.AllGamers.Single(g => !g.IsLocal).Tag;

            // The game's pad moves its piece, and the rival's view of it follows.
            Until(() => mine.GameState == Puzzle.GameStates.Normal && mineSeen.CurrPiece != null, 100, "the race to begin");
            float x = mine.CurrPiece.x;
            TestGame.Pad1.Press(Pad.Left);
            Frames(3);
            Assert.True(mine.CurrPiece.x < x);
            Assert.Equal(mine.CurrPiece.x, mineSeen.CurrPiece.x);

            // A left turn of the rival's piece that a block beside it stops is turned back on
            // the game's view of its board.
            Until(() => rivalSeen.GameState == Puzzle.GameStates.Normal, 100, "the rival's board to play");
            int blockId = Puzzle.GetID(rivalSeen.CurrPiece.px + 1, rivalSeen.CurrPiece.py);
            rivalSeen.blocks[blockId] = new Block('Q');
            rivalSeen.currInput.buttons[Input.LTRIGGER] = true;
            TestGame.Frames(1);
            Assert.Equal(Piece.Orientation.Up, rivalSeen.CurrPiece.orient);
            rivalSeen.blocks[blockId] = null;

            // The rival drops its piece, and the game's view of the rival's board gets it.
            rival.HoldDown = true;
            Until(() => Board(rival.Race).Trim() != "" && Board(rivalSeen) == Board(rival.Race), 120, "the rival's piece on the game's view of its board");

            // The rival quits, and its Quit comes every frame until it hears back: the game shows
            // its menu once and answers with one QuitAck.
            rival.HoldDown = false;
            TestGame.Until(() => TestGame.MenuOf(mine) != null, 100, "the game's menu for the rival's quit", () => { SendPacket(rival.Session, PacketTypes.Quit); TestGame.Frames(1); });
            Menu shown = TestGame.MenuOf(mine);
            for (int i = 0; i < 5; i++)
            {
                SendPacket(rival.Session, PacketTypes.Quit);
                TestGame.Frames(1);
            }
            Assert.Same(shown, TestGame.MenuOf(mine));
            Assert.Equal(1, Received(rival.Session).Count(type => type == PacketTypes.QuitAck));
        }

        [Fact]
        public void ThreePlayerRaceStartsWhenMostAreReadyAndReachesItsResultScreen()
        {
            GamerServicesStub.SetTrialMode(false);
            TestGame.ToMainMenu();
            CreateSession(3);
            NetworkSession second = Join(PlayerIndex.Two, "Second");
            NetworkSession third = Join(PlayerIndex.Three, "Third");
            TestGame.Frames(5);

            // One of three ready is no majority; with two the host starts the race.
            second.LocalGamers[0].IsReady = true;
            TestGame.Frames(5);
            Assert.IsType<LobbyMenu>(TestGame.TopMenu);
            third.LocalGamers[0].IsReady = true;
            TestGame.Until(() => TestGame.Game.scene.OfType<BigNetworkRaceManager>().Any(), 10, "the race to start");
            BigNetworkRace mine = (BigNetworkRace)Networking.Instance.networkSession.LocalGamers[0].Tag;

            // The others report their scores; one of them reaches the target. The game reads
            // their times, written as the game writes them, under another regional format.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                SendRaceData(third, 1);
                SendRaceData(second, VersusRace.matchRules.winTarget);
                TestGame.Until(() => TestGame.MenuOf(mine) is BigRaceOverMenu, 10, "the result screen");
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            Assert.Equal("FINISH", TestGame.MenuOf(mine).text1);
            Assert.Equal("3RD PLACE", TestGame.MenuOf(mine).text2);
        }

        [Fact]
        public void AcceptedInviteJoinsTheSessionAndShowsTheLobby()
        {
            GamerServicesStub.SetTrialMode(false);
            TestGame.ToMainMenu();
            NetworkSession.AcceptInvite(Players.Instance[0].gamer, Host());
            TestGame.Until(() => TestGame.TopMenu is LobbyMenu, 10, "the lobby");
            Assert.False(Networking.Instance.networkSession.IsHost);
            Assert.Equal(2, Networking.Instance.networkSession.AllGamers.Count);
            Assert.Equal(State.JoinedServer, Networking.Instance.state);
            Assert.False(HighscoreComponent.Global.Enabled);
        }

        [Fact]
        public void HostSendsItsRulesToAGamerWhoJoinsAndAgainWhenItChangesThemInTheLobby()
        {
            GamerServicesStub.SetTrialMode(false);
            VersusRace.matchRules.timeLimit = TimeSpan.FromMinutes(5);
            TestGame.ToMainMenu();
            CreateSession(2);
            NetworkSession other = Join(PlayerIndex.Two, "Rival");
            TestGame.Frames(5);
            Assert.Equal(Text(VersusRace.matchRules), Text(ReceiveRules(other)));

            // X opens the rules: one minute less, then Accept (up from the first item).
            TestGame.Pad1.Press(Pad.X);
            TestGame.Pad1.Press(Pad.Left);
            TestGame.Pad1.Press(Pad.Up);
            TestGame.Pad1.Press(Pad.A);
            TestGame.Frames(25);
            Assert.Equal(TimeSpan.FromMinutes(4), VersusRace.matchRules.timeLimit);
            Assert.Equal(Text(VersusRace.matchRules), Text(ReceiveRules(other)));
        }

        [Fact]
        public void SessionPickedFromFindMatchIsJoinedAndTheHostsRulesAreTaken()
        {
            GamerServicesStub.SetTrialMode(false);
            TestGame.ToMainMenu();
            GamerServicesStub.SignIn(PlayerIndex.Two, "Guest");
            NetworkSession host = Host();
            ToNetworkMenu();
            TestGame.Select("F i n d");
            TestGame.Until(() => TestGame.TopMenu is FindServerMenu, 60, "the session list");
            TestGame.Select(host.Host.Gamertag);
            TestGame.Until(() => TestGame.TopMenu is LobbyMenu, 60, "the lobby");
            Assert.False(Networking.Instance.networkSession.IsHost);

            VersusRace.RaceRules rules = new VersusRace.RaceRules(15, VersusRace.WinCondition.TotalWords, TimeSpan.FromMinutes(7));
            rules.bombAttacks = !VersusRace.matchRules.bombAttacks;
            rules.letters = VersusRace.LetterSet.Hard;
            rules.specialWord = "QUIZ";
            SendRules(host, rules);
            TestGame.Frames(2);
            Assert.Equal(Text(rules), Text(VersusRace.matchRules));
        }

        [Fact]
        public void JoinErrorsAreShownOnTheNetworkMenu()
        {
            GamerServicesStub.SetTrialMode(false);
            TestGame.ToMainMenu();
            GamerServicesStub.SignIn(PlayerIndex.Two, "Guest");
            NetworkSession started = Host();
            started.StartGame();
            ToNetworkMenu();
            TestGame.Select("Q u i c k");
            TestGame.Until(() => ((NetworkMenu)TestGame.TopMenu).errorMessage != null, 30, "an error message");
            Assert.Equal("Session Not Joinable", ((NetworkMenu)TestGame.TopMenu).errorMessage);
            started.Dispose();

            // Listed while open, full by the time it is picked.
            NetworkSession host = Host();
            TestGame.Select("F i n d");
            TestGame.Until(() => TestGame.TopMenu is FindServerMenu, 60, "the session list");
            Join(PlayerIndex.Two, "Guest");
            TestGame.Select(host.Host.Gamertag);
            TestGame.Until(() => TestGame.TopMenu is NetworkMenu, 60, "the network menu");
            Assert.Equal("Session Full", ((NetworkMenu)TestGame.TopMenu).errorMessage);
        }

        /// <summary>
        /// From the main menu (built for the full version) through XBOX LIVE to the network menu.
        /// </summary>
        static void ToNetworkMenu()
        {
            TestGame.Select("X B O X");
            TestGame.Until(() => TestGame.TopMenu is NetworkMenu, 60, "the network menu");
        }

        /// <summary>
        /// From the main menu (built for the full version) through XBOX LIVE and Create Session,
        /// with the public slots raised from two, to the lobby.
        /// </summary>
        static void CreateSession(int slots)
        {
            ToNetworkMenu();
            TestGame.Select("C r e a t e");
            TestGame.Until(() => TestGame.TopMenu is NetRaceOptionsMenu, 60, "the race options");
            TestGame.WaitForInput();
            for (int i = 2; i < slots; i++)
                TestGame.Pad1.Press(Pad.Right);
            Assert.Equal(slots, Networking.playerSlots);
            TestGame.Select("Start Game");
            TestGame.Until(() => TestGame.TopMenu is LobbyMenu, 60, "the lobby");
            TestGame.WaitForInput();
            Assert.True(Networking.Instance.networkSession.IsHost);
        }

        /// <summary>
        /// Another machine's race session, made with the game's own Networking.CreateSession. Its
        /// host is the profile on pad one: the stand-in hosts with the first signed-in gamer.
        /// </summary>
        static NetworkSession Host()
        {
            return NetworkSession.EndCreate(new Networking().CreateSession());
        }

        /// <summary>
        /// Another machine: a profile signed in on the pad finds the race session and joins it.
        /// </summary>
        static NetworkSession Join(PlayerIndex pad, string gamertag)
        {
            GamerServicesStub.SignIn(pad, gamertag);
            NetworkSessionProperties filter = new NetworkSessionProperties();
            filter[(int)PROPERTIES.GAME_TYPE] = (int)GAMETYPE.RACE;
            AvailableNetworkSessionCollection found = NetworkSession.EndFind(NetworkSession.BeginFind(NetworkSessionType.PlayerMatch, 1, filter, null, null));
            return NetworkSession.Join(found.Single());
        }

        /// <summary>
        /// A RaceRules packet as the host's lobby writes it.
        /// </summary>
        static void SendRules(NetworkSession machine, VersusRace.RaceRules rules)
        {
            PacketWriter writer = new PacketWriter();
            writer.Write((int)PacketTypes.RaceRules);
            writer.Write(rules.winTarget);
            writer.Write((int)rules.WinCondition);
            writer.Write((int)rules.timeLimit.TotalMinutes);
            writer.Write(rules.bombAttacks);
            writer.Write((int)rules.letters);
            writer.Write(rules.specialWord);
            machine.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder);
        }

        /// <summary>
        /// Reads the machine's packets up to the next one from another machine, which must be a
        /// RaceRules packet.
        /// </summary>
        static VersusRace.RaceRules ReceiveRules(NetworkSession machine)
        {
            PacketReader reader = new PacketReader();
            NetworkGamer sender;
            do
            {
                Assert.True(machine.LocalGamers[0].IsDataAvailable, "no rules came");
                machine.LocalGamers[0].ReceiveData(reader, out sender);
            }
            while (sender.IsLocal);
            Assert.Equal(PacketTypes.RaceRules, (PacketTypes)reader.ReadInt32());
            VersusRace.RaceRules rules = new VersusRace.RaceRules();
            rules.winTarget = reader.ReadInt32();
            rules.WinCondition = (VersusRace.WinCondition)reader.ReadInt32();
            rules.timeLimit = TimeSpan.FromMinutes(reader.ReadInt32());
            rules.bombAttacks = reader.ReadBoolean();
            rules.letters = (VersusRace.LetterSet)reader.ReadInt32();
            rules.specialWord = reader.ReadString();
            return rules;
        }

        static string Text(VersusRace.RaceRules rules)
        {
            return rules.winTarget + " " + rules.WinCondition + " " + rules.timeLimit + " bombs " + rules.bombAttacks + " " + rules.letters + " " + rules.specialWord;
        }

        /// <summary>
        /// A many-player race's score report, as BigNetworkRaceManager writes it.
        /// </summary>
        static void SendRaceData(NetworkSession machine, int score)
        {
            PacketWriter writer = new PacketWriter();
            writer.Write((int)PacketTypes.RaceData);
            writer.Write(true);
            // A time whose day can be read as no month.
            writer.Write(new DateTime(2026, 12, 14, 15, 4, 37).ToString(CultureInfo.InvariantCulture));
            writer.Write(score);
            writer.Write(0);
            machine.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder);
        }

        /// <summary>
        /// A packet of the type alone, as NetworkRaceManager writes Quit and QuitAck.
        /// </summary>
        static void SendPacket(NetworkSession machine, PacketTypes type)
        {
            PacketWriter writer = new PacketWriter();
            writer.Write((int)type);
            machine.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder);
        }

        /// <summary>
        /// The types of the packets waiting for the machine from other machines.
        /// </summary>
        static List<PacketTypes> Received(NetworkSession machine)
        {
            List<PacketTypes> types = new List<PacketTypes>();
            PacketReader reader = new PacketReader();
            NetworkGamer sender;
            while (machine.LocalGamers[0].IsDataAvailable)
            {
                machine.LocalGamers[0].ReceiveData(reader, out sender);
                if (!sender.IsLocal)
                    types.Add((PacketTypes)reader.ReadInt32());
            }
            return types;
        }

        /// <summary>
        /// The board's letters, column by column, with a space for an empty cell.
        /// </summary>
        static string Board(Puzzle race)
        {
            return new string(race.blocks.Select(b => b == null ? ' ' : b.Letter).ToArray());
        }

        /// <summary>
        /// Game frames, each followed by one of the rival machine's.
        /// </summary>
        void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                TestGame.Frames(1);
                rival.Update();
            }
        }

        void Until(Func<bool> condition, int maxFrames, string what)
        {
            TestGame.Until(condition, maxFrames, what, () => Frames(1));
        }

        /// <summary>
        /// A second machine run with the game's own classes: in the lobby a Networking of its own
        /// pumps its session and reads the host's packets; once the game starts, a
        /// NetworkRaceManager plays its side of the race. The game's classes reach the session
        /// through Networking.Instance, so the peer's calls run with that set to the peer's
        /// session. Its board takes its input from a player on pad four, which no pad drives;
        /// the test holds its Down.
        /// </summary>
        class Peer
        {
            public readonly NetworkSession Session;
            public NetworkRaceManager Manager;
            public bool HoldDown;
            readonly Networking lobby = new Networking();
            readonly Player player = new Player(PlayerIndex.Four);

            public Peer(PlayerIndex pad, string gamertag)
            {
                Session = Join(pad, gamertag);
                lobby.networkSession = Session;
                Players.Instance.Add(player);
            }

            public NetworkRace Race
            {
                get { return (NetworkRace)Session.LocalGamers[0].Tag; }
            }

            public void Update()
            {
                NetworkSession own = Networking.Instance.networkSession;
                Networking.Instance.networkSession = Session;
                try
                {
                    if (Manager == null)
                    {
                        lobby.Update(TimeSpan.FromSeconds(1 / 30.0));
                        if (Session.SessionState == NetworkSessionState.Playing)
                        {
                            Manager = new NetworkRaceManager();
                            Race.player = player.input.playerIndex;
                        }
                    }
                    else
                    {
                        player.input.buttons[Input.DOWN] = HoldDown;
                        Manager.Update();
                    }
                }
                finally
                {
                    Networking.Instance.networkSession = own;
                }
            }

            public void Leave()
            {
                Players.Instance.Remove(player);
                Session.Dispose();
            }
        }
    }
}
