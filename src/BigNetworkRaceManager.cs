/*
 * Runs the online "big race" mode, where every player solves a local puzzle and the scoreboard
 * gathers the scores of everyone in the network session. Each Update applies the race rules and
 * the end-of-race countdown, then pushes local changes (dropped letters, alive state, score) out
 * as packets. It then pumps the session, reads incoming packets into allGamerScores, and re-sorts
 * that list into sortedGamerScores while the state is Normal. The sorted list drives both the
 * scrolling scoreboard drawn in Render and the choice of AbovePlayer, the only gamer who receives
 * this player's dropped letters. Session events add score rows as gamers join, and return everyone
 * to the lobby when the game ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace Puzzwords
{
    public class BigNetworkRaceManager : NetworkRaceManager
    {
        #region Variables

        Texture2D speaker_on;

        private static int INIT_REPEATDELAY = 6;
        /// <summary>
        /// Scroll auto-repeat: repeatDelay is the wait before the next repeat and shrinks while a
        /// button is held; currDelay counts down the frames left of the current wait.
        /// </summary>
        protected int repeatDelay;
        protected int currDelay;

        public enum GameStates
        {
            Normal,
            TimeOver,
            StartCountDown,
            CountDown,
            GameOver,
            GoLobby,
        }
        /// <summary>
        /// Set to 10 seconds on entering CountDown and shown in Render as the seconds left before
        /// the lobby.
        /// </summary>
        public TimeSpan countDownTimer;
        public GameStates gameState = GameStates.Normal;

        Texture2D rightPane;

        /// <summary>
        /// Index of the first scoreboard row drawn; Update keeps it between 0 and Count - 16, so at
        /// most 16 rows are shown at once.
        /// </summary>
        int scoreStart;
        /// <summary>
        /// Set to sortedGamerScores.Count on each Update and used by Render as the end of the drawn
        /// range.
        /// </summary>
        int scoreEnd;

        NetworkGamer localPlayer;
        /// <summary>
        /// Position of the local gamer's row in allGamerScores. It is set in
        /// networkSession_GamerJoined before that row is added, so it points at the new row.
        /// </summary>
        int localScoreIdx = 0;

        /// <summary>
        /// Races owned by this machine. Index 0 is treated as the local player's race in
        /// FinishRace, RaceRules and Update, so at least one local gamer must exist.
        /// </summary>
        List<BigNetworkRace> localRaceBackup = new List<BigNetworkRace>();
        /// <summary>
        /// One row per gamertag, in join order; rows are never removed, only flagged disconnected.
        /// </summary>
        List<RaceScore> allGamerScores = new List<RaceScore>();
        /// <summary>
        /// A sorted copy of allGamerScores that is rebuilt only while gameState is Normal, so the
        /// standings freeze once the race ends.
        /// </summary>
        List<RaceScore> sortedGamerScores = new List<RaceScore>();

        /// <summary>
        /// The handlers are kept in fields so networkSession_GameEnded can unsubscribe the same
        /// delegate instances.
        /// </summary>
        EventHandler<GamerJoinedEventArgs> gamerJoinHandler;
        EventHandler<GamerLeftEventArgs> gamerLeftHandler;
        EventHandler<GameEndedEventArgs> gameEndedHandler;

        int PlayersAlive
        {
            get
            {
                int alive = 0;
                foreach (RaceScore r in allGamerScores)
                    if (r.isAlive)
                        alive++;
                return alive;
            }
        }

        Texture2D downArrow;
        Texture2D upArrow;
        /// <summary>
        /// The nearest alive gamer ranked above the local player, or null when there is none;
        /// DropLetters packets go only to this gamer.
        /// </summary>
        NetworkGamer AbovePlayer;

        #endregion

        #region NetworkVariables

        NetworkSession NetworkSession
        {
            get
            {
                return Networking.Instance.networkSession;
            }
        }
        PacketWriter packetWriter
        {
            get
            {
                return Networking.Instance.packetWriter;
            }
        }
        PacketReader packetReader
        {
            get
            {
                return Networking.Instance.packetReader;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Loads the scoreboard textures and attaches a BigNetworkRace to the Tag of each local
        /// gamer. All of these races read input from Players.Instance[0], and localPlayer ends up
        /// as the last local gamer found. The hooks are installed last, so joins that fire later
        /// get score rows.
        /// </summary>
        public BigNetworkRaceManager()
        {
            speaker_on = Game1.Instance.Content.Load<Texture2D>("graphics/speaker_on");
            downArrow = Game1.Instance.Content.Load<Texture2D>("graphics/ui_arrow_down");
            upArrow = Game1.Instance.Content.Load<Texture2D>("graphics/ui_arrow_up");
            rightPane = Game1.Instance.Content.Load<Texture2D>("graphics/ui_puzzFrame_right_bigRace");
            localRaceBackup = new List<BigNetworkRace>();
            sortedGamerScores = new List<RaceScore>();
            allGamerScores = new List<RaceScore>();

            foreach (NetworkGamer gamer in NetworkSession.AllGamers)
            {
                if (gamer.IsLocal)
                {
                    localPlayer = gamer;
                    gamer.Tag = new BigNetworkRace(Players.Instance[0].input.playerIndex, true, gamer);
                    localRaceBackup.Add(gamer.Tag as BigNetworkRace);
                    (gamer.Tag as BigNetworkRace).Manager = this;
                }
            }

            HookEvents();
        }
        #endregion

        #region Hooks
        public override void HookEvents()
        {
            gamerJoinHandler = new EventHandler<GamerJoinedEventArgs>(networkSession_GamerJoined);
            gamerLeftHandler = new EventHandler<GamerLeftEventArgs>(networkSession_GamerLeft);
            gameEndedHandler = new EventHandler<GameEndedEventArgs>(networkSession_GameEnded);
            NetworkSession.GameEnded += gameEndedHandler;
            NetworkSession.GamerLeft += gamerLeftHandler;
            NetworkSession.GamerJoined += gamerJoinHandler;
        }

        /// <summary>
        /// The host sends the match rules to each new remote gamer. Because SendData with no
        /// recipient broadcasts, everyone gets them again. A repeated gamertag returns before a
        /// second row can be added. When a remote gamer joins and more than one row already exists,
        /// the local score is broadcast so the newcomer can fill in this machine's row.
        /// </summary>
        void networkSession_GamerJoined(Object sender, GamerJoinedEventArgs e)
        {
            System.Console.WriteLine(e.Gamer.Gamertag + " joined. ");

            if (NetworkSession.IsHost)
                if (e.Gamer != NetworkSession.Host)
                    sendData(PacketTypes.RaceRules, NetworkSession.LocalGamers[0]);

            foreach (RaceScore r in allGamerScores)
                if (r.Gamer == e.Gamer.Gamertag)
                    return;

            if (e.Gamer.IsLocal)
            {
                localScoreIdx = allGamerScores.Count;
            }
            else if (allGamerScores.Count > 1)
                sendData(PacketTypes.RaceData, NetworkSession.LocalGamers[0]);

            allGamerScores.Add(new RaceScore(DateTime.Now, e.Gamer.Gamertag, 0, 0));
        }

        /// <summary>
        /// Fires on every machine when the host ends the game. The handler unsubscribes this
        /// manager, gives event handling back to Networking, and picks the lobby state by role:
        /// host or joined client. It then replaces the scene and menus with the lobby. If the
        /// session is already gone, it shows the network menu instead.
        /// </summary>
        void networkSession_GameEnded(Object sender, GameEndedEventArgs e)
        {
            Background.Instance.index = 1;
            if (NetworkSession != null && !NetworkSession.IsDisposed)
            {
                NetworkSession.GameEnded -= gameEndedHandler;
                NetworkSession.GamerJoined -= gamerJoinHandler;
                NetworkSession.GamerLeft -= gamerLeftHandler;
                Networking.Instance.HookSessionEvents();
                if (NetworkSession.IsHost)
                    Networking.Instance.state = State.BeganServer;
                else
                    Networking.Instance.state = State.JoinedServer;

                System.Console.WriteLine("Returning to Lobby.");
                Game1.Instance.scene.Clear();
                Game1.Instance.menus.Clear();
                Game1.Instance.menus.Add(new LobbyMenu());

            }
            else
            {
                Game1.Instance.scene.Clear();
                Game1.Instance.menus.Clear();
                Game1.Instance.menus.Add(new NetworkMenu());
            }
        }

        void networkSession_GamerLeft(Object sender, GamerLeftEventArgs e)
        {
            System.Console.WriteLine(e.Gamer.Gamertag + " left. ");

        }
        #endregion

        #region Update and Render
        public override void Render(Vector2 offs)
        {
            (localPlayer.Tag as BigNetworkRace).Render(Vector2.Zero);

            // Position is set before the pane and rows are drawn, and those coordinates are all
            // absolute screen values in the 800+ x range.
            Position = new Vector2(800, 113);
            SpriteBatch.Draw(rightPane, Vector2.Zero, Color.Red);

            int i = 0;
            // rank counts only rows that are drawn, so ranks stay consecutive when disconnected
            // rows are skipped.
            int rank = scoreStart + 1;
            int end = Math.Min(scoreStart + 16, scoreEnd);
            for (int j = scoreStart; j < end; j++)
            {
                RaceScore r = sortedGamerScores[j];
                // Rows fade from white toward gray down the list, e.g. j = 15 gives full gray. The
                // local player is yellow and eliminated players are gray, whatever their place.
                Color color = Color.Lerp(Color.White, Color.Gray, j / 15f); ;
                // Disconnected rows are skipped without advancing i, so the drawn rows stay packed
                // 30 pixels apart.
                if (!r.disconnected)
                {
                    if (r.Gamer == localPlayer.Gamertag)
                        color = Color.Yellow;

                    if (!r.isAlive)
                        color = Color.Gray;

                    float down = 0.5f;

                    if (r.isTalking)
                        SpriteBatch.Draw(speaker_on, new Vector2(800, 133f + i * 30f), new Rectangle(0, 0, speaker_on.Width, speaker_on.Height),
                            Color.White,
                            0, Vector2.Zero, down, SpriteEffects.None, 0.1f);

                    MyDrawString(Game1.BigArialFont, rank + ".", new Vector2(820f, 120f + i * 30f), FontAlignment.Left, color, new Vector2(down, down * 1.2f), Vector2.One * 2f);
                    MyDrawString(Game1.BigArialFont, r.Gamer, new Vector2(870f, 120f + i * 30f), FontAlignment.Left, color, new Vector2(down, down * 1.2f), Vector2.One * 2f, new Vector2(325f, 0));
                    MyDrawString(Game1.BigArialFont, r.Score.ToString(), new Vector2(1115f, 120f + i * 30f), FontAlignment.Right, color, new Vector2(down, down * 1.2f), Vector2.One * 2f);
                    rank++;
                    i++;
                }
            }

            // The up arrow shows only when rows are scrolled off the top, and the down arrow only
            // when rows remain past the drawn range.
            if (sortedGamerScores.Count > 16)
            {
                if (scoreStart > 0)
                    SpriteBatch.Draw(upArrow, new Vector2(950f, 105f), Color.White);
            }
            if (sortedGamerScores.Count > 15)
                if (end < sortedGamerScores.Count)
                    SpriteBatch.Draw(downArrow, new Vector2(950, 595), Color.White);

            if (gameState == GameStates.CountDown)
            {
                // countDownTimer.Seconds is the seconds component, so 9.5 seconds left shows as 9.
                MyDrawString(Game1.ArialFont, "Returning to Lobby... " + countDownTimer.Seconds, new Vector2(200f, 538f),
                    FontAlignment.Left, Color.White);
            }
        }
        #endregion

        #region Network
        override public void SendLetters(NetworkRace from, List<Char> letters)
        {
        }
        /// <summary>
        /// The packet layouts here must match the read order in updateData field for field.
        /// </summary>
        override public void sendData(PacketTypes type, LocalNetworkGamer sender)
        {
            BigNetworkRace myRace = sender.Tag as BigNetworkRace;
            switch (type)
            {
                // Sent as a broadcast. The time limit is cut to whole minutes and the race's
                // remaining Seconds to whole seconds, so fractional parts are lost on the way to
                // peers.
                case PacketTypes.RaceRules:
                    System.Console.WriteLine("Sent race rules");
                    packetWriter.Write((int)PacketTypes.RaceRules);
                    packetWriter.Write(VersusRace.matchRules.winTarget);
                    packetWriter.Write((int)VersusRace.matchRules.WinCondition);
                    packetWriter.Write((int)VersusRace.matchRules.timeLimit.TotalMinutes);
                    packetWriter.Write(VersusRace.matchRules.bombAttacks);
                    packetWriter.Write((int)VersusRace.matchRules.letters);
                    packetWriter.Write(VersusRace.matchRules.specialWord);
                    packetWriter.Write((int)myRace.Seconds.TotalSeconds);
                    sender.SendData(packetWriter, SendDataOptions.Reliable | SendDataOptions.InOrder);
                    break;

                // Letters are cleared even when there is no AbovePlayer, so they are discarded
                // rather than piling up for a later target. The count goes first so the receiver
                // knows how many chars to read.
                case PacketTypes.DropLetters:
                    if (AbovePlayer != null)
                    {
                        System.Console.WriteLine("Sent Dropped Blocks : " + myRace.lettersToSend.Count);
                        packetWriter.Write((int)PacketTypes.DropLetters);
                        packetWriter.Write(myRace.lettersToSend.Count);
                        for (int i = 0; i < myRace.lettersToSend.Count; i++)
                        {
                            packetWriter.Write(myRace.lettersToSend[i]);
                        }
                        sender.SendData(packetWriter, SendDataOptions.Reliable | SendDataOptions.InOrder, AbovePlayer);
                    }
                    myRace.lettersToSend.Clear();
                    break;

                // Broadcasts the local row: alive flag, timestamp, score and best word score, in
                // that order.
                case PacketTypes.RaceData:
                    System.Console.WriteLine("sending race data");
                    packetWriter.Write((int)PacketTypes.RaceData);
                    packetWriter.Write(allGamerScores[localScoreIdx].isAlive);
                    // The timestamp goes out as DateTime.ToString and is read back with
                    // DateTime.Parse, both in the invariant culture, so peers with different
                    // regional formats read each other's.
                    packetWriter.Write(allGamerScores[localScoreIdx].When.ToString(CultureInfo.InvariantCulture));
                    packetWriter.Write(allGamerScores[localScoreIdx].Score);
                    packetWriter.Write(allGamerScores[localScoreIdx].BestWordScore);
                    sender.SendData(packetWriter, SendDataOptions.Reliable | SendDataOptions.InOrder);
                    break;

            }
        }
        /// <summary>
        /// Reads one packet already placed in packetReader and applies it to the shared state.
        /// Every path returns false, so ReadIncomingPackets keeps draining. If even the type cannot
        /// be read, the packet is dropped after logging.
        /// </summary>
        override public bool updateData(NetworkGamer sender)
        {
            bool stopTheCode = false;
            BigNetworkRace myRace = (localPlayer.Tag as BigNetworkRace);
            // Read a single network packet into our reusable PacketReader object.  

            PacketTypes packetType = PacketTypes.Nothing;
            try
            {
                packetType = (PacketTypes)packetReader.ReadInt32();
            }
            catch (Exception err)
            {
                Trace.WriteLine(string.Format("{0}", err.Message));
                return stopTheCode;
            }

            switch (packetType)
            {

                case PacketTypes.RaceRules:
                    System.Console.WriteLine("Received race rules : ");
                    VersusRace.matchRules.winTarget = packetReader.ReadInt32();
                    VersusRace.matchRules.WinCondition = (VersusRace.WinCondition)packetReader.ReadInt32();
                    VersusRace.matchRules.timeLimit = TimeSpan.FromMinutes(packetReader.ReadInt32());
                    VersusRace.matchRules.bombAttacks = packetReader.ReadBoolean();
                    VersusRace.matchRules.letters = (VersusRace.LetterSet)packetReader.ReadInt32();
                    VersusRace.matchRules.specialWord = packetReader.ReadString();
                    // The remaining time comes from the host, so joiners start with the host's
                    // clock value.
                    myRace.Seconds = TimeSpan.FromSeconds(packetReader.ReadInt32());
                    break;

                case PacketTypes.DropLetters:
                    int length = packetReader.ReadInt32();
                    System.Console.WriteLine("Received Dropped Blocks : " + length);
                    // Each char takes at least one byte, so a count larger than the bytes left
                    // cannot be genuine; the packet is ignored rather than read past its end.
                    if (length < 0 || length > packetReader.Length - packetReader.Position)
                        break;
                    for (int k = 0; k < length; k++)
                    {
                        // Received letters are queued on the local race, which consumes
                        // DropLetters elsewhere.
                        myRace.DropLetters.Add(packetReader.ReadChar());
                    }
                    break;

                case PacketTypes.RaceData:
                    System.Console.WriteLine("Received race data");
                    // The fields are read only when a row matches the sender's gamertag. With no
                    // matching row, the packet body is left unread and is overwritten by the next
                    // ReceiveData.
                    foreach (RaceScore r in allGamerScores)
                    {
                        if (r.Gamer == sender.Gamertag)
                        {
                            r.isAlive = packetReader.ReadBoolean();
                            r.When = DateTime.Parse(packetReader.ReadString(), CultureInfo.InvariantCulture);
                            r.Score = packetReader.ReadInt32();
                            r.BestWordScore = packetReader.ReadInt32();
                        }
                    }
                    break;

                default:
                    System.Console.WriteLine("Received nothing");
                    break;
            }
            return stopTheCode;
        }
        /// <summary>
        /// Publishes local changes as they happen: pending letters every frame, the alive flag
        /// whenever it flips, and the score whenever it changes. The alive check comes before the
        /// state check, so losing is still announced after play stops.
        /// </summary>
        override public void UpdateLocalGamer(LocalNetworkGamer gamer)
        {
            BigNetworkRace myRace = (gamer.Tag as BigNetworkRace);

            bool alive = (myRace.GameState != Puzzle.GameStates.GameOver);

            if (myRace.lettersToSend.Count > 0)
            {
                sendData(PacketTypes.DropLetters, gamer);
            }
            if (allGamerScores[localScoreIdx].isAlive != alive)
            {
                allGamerScores[localScoreIdx].isAlive = alive;
                sendData(PacketTypes.RaceData, gamer);
            }
            // In effect this returns whenever the puzzle is not in Normal state, so score updates
            // are only published during active play.
            if (myRace.GameState != Puzzle.GameStates.Normal || myRace.GameState == Puzzle.GameStates.GetReady)
                return;

            if (allGamerScores[localScoreIdx].Score != myRace.RaceScore)
            {
                // The timestamp is refreshed only when the score actually changes, recording when
                // this score was reached.
                allGamerScores[localScoreIdx].When = DateTime.Now;
                allGamerScores[localScoreIdx].Score = myRace.RaceScore;
                allGamerScores[localScoreIdx].BestWordScore = Puzzle.CalculateScore(myRace.bestWord);
                sendData(PacketTypes.RaceData, gamer);
            }
        }
        /// <summary>
        /// Drains every queued packet for this gamer. Packets from local gamers are skipped, since
        /// their changes are already in the local rows.
        /// </summary>
        override protected void ReadIncomingPackets(LocalNetworkGamer gamer)
        {
            if (NetworkSession != null)
                if (NetworkSession.LocalGamers.Count > 0)
                    while (gamer.IsDataAvailable)
                    {
                        System.Console.WriteLine("receiving data");

                        NetworkGamer sender;
                        gamer.ReceiveData(packetReader, out sender);

                        if (!sender.IsLocal && updateData(sender))
                            break;


                    }
        }

        /// <summary>
        /// Looks upward from the local player's place in the sorted list, skipping eliminated
        /// players. For example, with [A alive, B dead, local], j moves past B and picks A. If the
        /// local player is first, or everyone above is out, AbovePlayer stays null. The chosen
        /// gamertag is then matched against the live session gamers.
        /// </summary>
        void SetAbovePlayer()
        {
            string gamerid = null;

            AbovePlayer = null;

            for (int i = 0; i < sortedGamerScores.Count; i++)
            {
                if (sortedGamerScores[i].Gamer == localPlayer.Gamertag)
                {
                    int j = 1;
                    while (i - j >= 0 && !sortedGamerScores[i - j].isAlive)
                        j++;

                    if (i - j < 0)
                        break;

                    gamerid = sortedGamerScores[i - j].Gamer;

                    break;
                }
            }

            if (gamerid != null)
                if (NetworkSession != null)
                    foreach (NetworkGamer gamer in NetworkSession.AllGamers)
                        if (gamerid == gamer.Gamertag)
                            AbovePlayer = gamer;
        }
        #endregion
        #region Rules
        /// <summary>
        /// Reports the local player's 1-based place and the top three rows to the local race; a
        /// podium slot is null when fewer players exist. It then starts the countdown, which keeps
        /// RaceRules from calling it again on later frames.
        /// </summary>
        private void FinishRace()
        {
            BigNetworkRace myRace = localRaceBackup[0];
            for (int j = 0; j < sortedGamerScores.Count; j++)
            {
                RaceScore r = sortedGamerScores[j];
                if (r.Gamer == localPlayer.Gamertag)
                {
                    RaceScore First = null;
                    RaceScore Second = null;
                    RaceScore Third = null;

                    if (sortedGamerScores.Count >= 1)
                        First = sortedGamerScores[0];
                    if (sortedGamerScores.Count >= 2)
                        Second = sortedGamerScores[1];
                    if (sortedGamerScores.Count >= 3)
                        Third = sortedGamerScores[2];

                    myRace.FinishRace(j + 1, First, Second, Third);

                    gameState = GameStates.StartCountDown;
                    break;
                }
            }
        }
        /// <summary>
        /// The race ends when any row reaches the win target, in Normal or GameOver state, or when
        /// the state is TimeOver. In either case the standings come from the last sort taken while
        /// the state was Normal.
        /// </summary>
        override public void RaceRules()
        {
            BigNetworkRace myRace = localRaceBackup[0];
            if (gameState == GameStates.Normal || gameState == GameStates.GameOver)
            {
                foreach (RaceScore score in allGamerScores)
                {
                    if (score.Score >= VersusRace.matchRules.winTarget)
                    {
                        FinishRace();
                    }
                }
            }
            if (gameState == GameStates.TimeOver)
            {
                FinishRace();
            }
            // Makes the local race visible on the first Update that runs the rules.
            if (!myRace.visible)
            {
                myRace.visible = true;
            }

        }
        #endregion
        /// <summary>
        /// Order each frame: rules and countdown, network failure menus, scoreboard scrolling,
        /// local race updates, sending local changes, pumping the session, reading packets, and
        /// refreshing the talking and disconnected flags. Re-sorting and retargeting come last,
        /// only in Normal state.
        /// </summary>
        public override void Update()
        {
            RaceRules();

            switch (gameState)
            {
                case GameStates.StartCountDown:
                    countDownTimer = TimeSpan.FromSeconds(10);
                    gameState = GameStates.CountDown;
                    break;
                case GameStates.CountDown:
                    // The zero check runs before the step, so GoLobby is entered on the Update
                    // after the timer first reaches zero or below.
                    if (countDownTimer <= TimeSpan.Zero)
                        gameState = GameStates.GoLobby;
                    // A fixed step of about a thirtieth of a second per Update call, rather than
                    // measured elapsed time.
                    countDownTimer -= TimeSpan.FromSeconds(.03333333333);
                    break;
                // Only the host ends the game, and this raises GameEnded on every machine, which
                // moves all of them to the lobby; clients simply wait in this state.
                case GameStates.GoLobby:
                    if (NetworkSession != null)
                        if (NetworkSession.IsHost)
                            NetworkSession.EndGame();
                    break;
            }
            switch (networkState)
            {
                // Setting GameOver afterward makes the menu appear and the session close only
                // once.
                case NetState.Disconnected:
                    localRaceBackup[0].AddMenu(MenuType.Disconnect);
                    networkState = NetState.GameOver;
                    Networking.Instance.CloseSession();
                    break;
                case NetState.TheyQuit:
                    localRaceBackup[0].AddMenu(MenuType.TheyQuit);
                    networkState = NetState.GameOver;
                    Networking.Instance.CloseSession();
                    break;
            }


            Input k = Players.FirstPlayer.input;

            if (currDelay > 0)
                currDelay--;
            else
            {
                // Holding a button scrolls once, then waits repeatDelay frames before the next
                // step, and each repeat waits one frame less, down to a minimum of 1. Releasing
                // all buttons resets the wait to INIT_REPEATDELAY.
                if (k.buttons[Input.RDOWN] || k.buttons[Input.RUP])
                {
                    if (k.buttons[Input.RDOWN])
                        scoreStart++;
                    if (k.buttons[Input.RUP])
                        scoreStart--;
                    // With 10 players max is negative and is raised to 0, so the list cannot
                    // scroll.
                    int max = sortedGamerScores.Count - 16;
                    if (max < 0)
                        max = 0;
                    scoreStart = MathHelper.Clamp(scoreStart, 0, max);
                    currDelay = repeatDelay--;
                    if (repeatDelay < 1)
                        repeatDelay = 1;
                }
            }
            if (Input.GetPresses(k.buttons) == 0)
            {
                currDelay = 0;
                repeatDelay = INIT_REPEATDELAY;
            }
            scoreEnd = sortedGamerScores.Count;

            foreach (BigNetworkRace race in localRaceBackup)
            {
                race.Update();
            }

            if (NetworkSession != null && !NetworkSession.IsDisposed)
            {
                foreach (LocalNetworkGamer gamer in NetworkSession.LocalGamers)
                {
                    UpdateLocalGamer(gamer);
                }

                // Periodically pump the session, to implement send queueing, and to 
                // check for signed-in gamers leaving or changing.
                NetworkSession.Update();

                // Session events handled during Update can close the session, so it is checked
                // again before reading.
                if (NetworkSession == null)
                    return;

                foreach (LocalNetworkGamer gamer in NetworkSession.LocalGamers)
                {
                    ReadIncomingPackets(gamer);
                }

                if (NetworkSession != null && !NetworkSession.IsDisposed)
                {
                    // Matches each row to a live gamer by gamertag. The speaker icon follows
                    // IsTalking, and rows with no live gamer are flagged disconnected, so Render
                    // hides them.
                    foreach (RaceScore score in allGamerScores)
                    {
                        bool exists = false;
                        foreach (NetworkGamer g in NetworkSession.AllGamers)
                        {
                            if (g.Gamertag == score.Gamer)
                            {
                                exists = true;
                                if (g.IsTalking)
                                {
                                    score.isTalking = true;
                                    break;
                                }
                                else
                                {
                                    score.isTalking = false;
                                    break;
                                }
                            }
                        }
                        if (!exists)
                        {
                            score.disconnected = true;
                        }
                        else
                        {
                            score.disconnected = false;
                        }
                    }
                }
            }
            if (gameState == GameStates.Normal)
            {
                // The sort runs on a copy, so allGamerScores keeps its join order and
                // localScoreIdx stays valid.
                sortedGamerScores = new List<RaceScore>(allGamerScores);
                sortedGamerScores.Sort();
                SetAbovePlayer();
            }
        }
    }
}
