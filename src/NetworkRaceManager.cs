/*
 * Runs a two-player networked word race over an XNA NetworkSession by tagging each session gamer
 * with a NetworkRace and syncing the two races through packets. Each frame, Update first turns
 * quit and disconnect states into menus or applies the race rules, then updates local races and
 * writes their changes as packets. It then pumps the session, applies packets from the remote
 * gamer to the remote race, and updates the remote races. The session, packet writer and packet
 * reader all come from the Networking singleton, so sendData and updateData must use the same
 * field order for each packet type. Most of the logic works only on the first entry of each race
 * list.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;

namespace Puzzwords {
    public class NetworkRaceManager : MovieClip {
        /// <summary>
        /// Read through the singleton on every access, so a session that is replaced or set to null
        /// is seen at once; Update depends on this right after NetworkSession.Update.
        /// </summary>
        private NetworkSession NetworkSession {
            get { return Networking.Instance.networkSession; }
        }
        private PacketWriter packetWriter {
            get { return Networking.Instance.packetWriter; }
        }
        private PacketReader packetReader {
            get { return Networking.Instance.packetReader; }
        }

        public enum GameStates {
            Normal = 0,
            TimeOver = 1,
            GameOver = 2,
            Restart = 3,
        }

        /// <summary>
        /// Update handles Disconnected, Quit and TheyQuit once each: it opens menus and then parks
        /// the value at GameOver. RaceRules runs only while the value is Normal.
        /// </summary>
        public enum NetState {
            Normal = 0,
            Disconnected = 1,
            Quit = 2,
            TheyQuit = 3,
            GameOver = 4,
        }

        public NetState networkState;
        /// <summary>
        /// RaceRules moves this to GameOver, either through TimeOver or when a puzzle ends, and
        /// sets it back to Normal once both sides want a rematch.
        /// </summary>
        public GameStates gameState;

        Texture2D checkmark;

        /// <summary>
        /// Makes sure the Rematch packet goes out only once per match; RaceRules clears it when the
        /// match restarts.
        /// </summary>
        bool rematchSent;

        NetworkGamer localPlayer;

        /// <summary>
        /// Filled once, in the constructor, from the gamers in the session; the lists keep their
        /// races even after a gamer leaves the session.
        /// </summary>
        List<NetworkRace> localRaceBackup;
        List<NetworkRace> remoteRaceBackup;

        /// <summary>
        /// The last values actually sent; sendData compares against them so that PieceData and
        /// RaceData packets are skipped when nothing has changed.
        /// </summary>
        RaceData prevRaceData;
        PieceData prevPieceData;

        public NetworkRaceManager() {
            checkmark = Game1.Instance.Content.Load<Texture2D>("graphics/ui_checkmark");
            localRaceBackup = new List<NetworkRace>();
            remoteRaceBackup = new List<NetworkRace>();

            // A BigNetworkRaceManager does not get the GamerLeft handler from this constructor;
            // HookEvents is virtual so it can be overridden.
            if (!(this is BigNetworkRaceManager)) {
                HookEvents();
            }

            // The local gamer's race is bound to the first player's pad index. A remote gamer gets
            // (PlayerIndex)(-1), which lies outside PlayerIndex's defined values.
            foreach (NetworkGamer gamer in NetworkSession.AllGamers) {
                if (gamer.IsLocal) {
                    this.localPlayer = gamer;
                    gamer.Tag = new NetworkRace(Players.Instance[0].input.playerIndex, true, gamer);
                    localRaceBackup.Add(gamer.Tag as NetworkRace);
                    (gamer.Tag as NetworkRace).Manager = this;
                } else {
                    gamer.Tag = new NetworkRace((PlayerIndex)(-1), false, gamer);
                    remoteRaceBackup.Add(gamer.Tag as NetworkRace);
                    (gamer.Tag as NetworkRace).Manager = this;
                }
            }
        }

        public virtual void HookEvents() {
            NetworkSession.GamerLeft += new EventHandler<GamerLeftEventArgs>(networkSession_GamerLeft);
        }

        /// <summary>
        /// A gamer who leaves after the match has ended leaves the state at GameOver, so no
        /// disconnect menu appears; otherwise the next Update turns Disconnected into menus.
        /// </summary>
        void networkSession_GamerLeft(object sender, GamerLeftEventArgs e) {
            if (networkState != NetState.GameOver)
                networkState = NetState.Disconnected;
            Console.WriteLine(e.Gamer.Gamertag + " left.  state = " + networkState.ToString());
        }

        public override void Render(Vector2 offs) {
            (localPlayer.Tag as NetworkRace).Render(Vector2.Zero);

            foreach (NetworkRace race in remoteRaceBackup) {
                race.Render(Vector2.Zero);
            }

            // The rematch checkmarks are drawn at fixed screen positions and only for the first
            // local and first remote race.
            if (localRaceBackup[0].rematch) {
                SpriteBatch.Draw(checkmark, new Vector2(392, 274), Color.White);
            }

            if (remoteRaceBackup[0].rematch) {
                SpriteBatch.Draw(checkmark, new Vector2(1042, 277), Color.White);
                MyDrawString(Game1.ArialFont, "- R e m a t c h -", new Vector2(960, 274), FontAlignment.CenterWidth, Color.White);
            }


            base.Render(offs);
        }

        /// <summary>
        /// Snapshot of the last score packet sent; isEqual reads the first three entries of
        /// wordsmade, so that array needs at least three.
        /// </summary>
        private struct RaceData {
            public int Score;
            public int wordCount;
            public int wordsMade0;
            public int wordsMade1;
            public int wordsMade2;

            public RaceData(int sc, int wc, int wm0, int wm1, int wm2) {
                Score = sc;
                wordCount = wc;
                wordsMade0 = wm0;
                wordsMade1 = wm1;
                wordsMade2 = wm2;
            }
            public bool isEqual(int score, int wordCount, int[] wordsmade) {
                if (Score != score) return false;
                if (this.wordCount != wordCount) return false;
                if (wordsMade0 != wordsmade[0]) return false;
                if (wordsMade1 != wordsmade[1]) return false;
                if (wordsMade2 != wordsmade[2]) return false;
                return true;
            }
        }
        /// <summary>
        /// A snapshot of the last piece position and letters that were sent.
        /// </summary>
        private struct PieceData {
            private float x, y;
            private char b0, b1, b2;

            public PieceData(float x, float y, char b0, char b1, char b2) {
                this.x = x;
                this.y = y;
                this.b0 = b0;
                this.b1 = b1;
                this.b2 = b2;
            }
            /// <summary>
            /// Floats are compared exactly, so any movement of the piece, however small, counts as
            /// a change.
            /// </summary>
            public bool isEqual(float x, float y, char b0, char b1, char b2) {
                if (this.x != x) return false;
                if (this.y != y) return false;
                if (this.b0 != b0) return false;
                if (this.b1 != b1) return false;
                if (this.b2 != b2) return false;
                return true;
            }

        }
        /// <summary>
        /// Letters move only when they come from the first remote race and the first player's pad
        /// belongs to the first local race; they are appended to that local race's DropLetters.
        /// </summary>
        public virtual void SendLetters(NetworkRace from, List<char> letters) {
            NetworkRace me = localRaceBackup[0];
            NetworkRace them = remoteRaceBackup[0];
            if (from == them && Players.FirstPlayer.input.playerIndex == me.player) {
                Console.WriteLine("sent letters from p2");
                me.DropLetters.AddRange(letters);
            }
        }

        /// <summary>
        /// Every packet begins with its PacketTypes value as an int, followed by that case's
        /// fields; updateData must read them back in exactly this order. Cases that change game
        /// state use ReliableInOrder, while the PieceData, PuzzleData and RaceData snapshots use
        /// InOrder.
        /// </summary>
        public virtual void sendData(PacketTypes type, LocalNetworkGamer sender) {
            NetworkRace me = sender.Tag as NetworkRace;
            switch (type) {
                case PacketTypes.DropLetters:
                    packetWriter.Write((int)PacketTypes.DropLetters);
                    // Layout: count, then for each block an int px, an int py and a char letter.
                    // The list is cleared after sending so that each packet carries only new
                    // drops.
                    packetWriter.Write(me.blocksDropped.Count);
                    for (int i = 0; i < me.blocksDropped.Count; i++) {
                        packetWriter.Write(me.blocksDropped[i].px);
                        packetWriter.Write(me.blocksDropped[i].py);
                        packetWriter.Write(me.blocksDropped[i].Letter);
                    }
                    sender.SendData(packetWriter, SendDataOptions.ReliableInOrder);
                    me.blocksDropped.Clear();
                    break;
                case PacketTypes.PieceSpawn:
                    packetWriter.Write((int)PacketTypes.PieceSpawn);
                    // The three current-piece letters come first, then the three next-piece
                    // letters; the reader calls AddPiece between the two groups.
                    for (int i = 0; i < 3; i++) packetWriter.Write(me.CurrPiece.blocks[i].Letter);
                    for (int i = 0; i < 3; i++) packetWriter.Write(me.NextPiece.blocks[i].Letter);
                    sender.SendData(packetWriter, SendDataOptions.ReliableInOrder);
                    break;
                case PacketTypes.Rematch:
                    packetWriter.Write((int)PacketTypes.Rematch);
                    sender.SendData(packetWriter, SendDataOptions.ReliableInOrder);
                    break;
                case PacketTypes.Quit:
                    packetWriter.Write((int)PacketTypes.Quit);
                    sender.SendData(packetWriter, SendDataOptions.ReliableInOrder);
                    break;
                case PacketTypes.QuitAck:
                    packetWriter.Write((int)PacketTypes.QuitAck);
                    sender.SendData(packetWriter, SendDataOptions.ReliableInOrder);
                    break;
                case PacketTypes.PieceData:
                    // prevPieceData is updated only after a send, so an unchanged piece costs no
                    // packet.
                    if (prevPieceData.isEqual(me.CurrPiece.x, me.CurrPiece.y, me.CurrPiece.blocks[0].Letter, me.CurrPiece.blocks[1].Letter, me.CurrPiece.blocks[2].Letter))
                        break;
                    packetWriter.Write((int)PacketTypes.PieceData);
                    packetWriter.Write(me.CurrPiece.x);
                    packetWriter.Write(me.CurrPiece.y);
                    for (int i = 0; i < 3; i++) packetWriter.Write(me.CurrPiece.blocks[i].Letter);
                    
                    sender.SendData(packetWriter, SendDataOptions.InOrder);
                    prevPieceData = new PieceData(me.CurrPiece.x, me.CurrPiece.y, me.CurrPiece.blocks[0].Letter, me.CurrPiece.blocks[1].Letter, me.CurrPiece.blocks[2].Letter);
                    break;
                case PacketTypes.PlayerInput:
                    // Six button booleans from prevInput, followed by the piece's float x and y.
                    packetWriter.Write((int)PacketTypes.PlayerInput);
                    packetWriter.Write(me.prevInput.buttons[Input.A]);
                    packetWriter.Write(me.prevInput.buttons[Input.B]);
                    packetWriter.Write(me.prevInput.buttons[Input.X]);
                    packetWriter.Write(me.prevInput.buttons[Input.Y]);
                    packetWriter.Write(me.prevInput.buttons[Input.LTRIGGER]);
                    packetWriter.Write(me.prevInput.buttons[Input.RTRIGGER]);
                    packetWriter.Write(me.CurrPiece.x);
                    packetWriter.Write(me.CurrPiece.y);
                    sender.SendData(packetWriter, SendDataOptions.ReliableInOrder);
                    break;
                case PacketTypes.PieceLaid:
                    packetWriter.Write((int)PacketTypes.PieceLaid);
                    // Orientation as an int, the piece's px and py, then px, py and letter for
                    // each of the three blocks.
                    packetWriter.Write((int)me.CurrPiece.orient);
                    packetWriter.Write(me.CurrPiece.px);
                    packetWriter.Write(me.CurrPiece.py);
                    for (int i = 0; i < 3; i++) {
                        packetWriter.Write(me.CurrPiece.blocks[i].px);
                        packetWriter.Write(me.CurrPiece.blocks[i].py);
                        packetWriter.Write(me.CurrPiece.blocks[i].Letter);
                    }
                    sender.SendData(packetWriter, SendDataOptions.ReliableInOrder);
                    break;
                case PacketTypes.PuzzleData:
                    packetWriter.Write((int)PacketTypes.PuzzleData);
                    // One char per cell, x in the outer loop and y from -2 up to MAX_PY - 1, with
                    // a space for an empty cell. With MAX_PX of 6 and MAX_PY of 12, for instance,
                    // that gives 6 * 14 = 84 chars.
                    for (int x = 0; x < Puzzle.MAX_PX; x++) {
                        for (int y = -2; y < Puzzle.MAX_PY; y++) {
                            Block block = me.GetBlock(x, y);
                            if (block == null)
                                packetWriter.Write(' ');
                            else
                                packetWriter.Write(block.Letter);
                        }
                    }
                    sender.SendData(packetWriter, SendDataOptions.InOrder);
                    break;
                case PacketTypes.RaceData:
                    // Skipped when score, word count and the three wordsMade values all match the
                    // last packet sent.
                    if (prevRaceData.isEqual(me.Score, me.wordCount, me.wordsMade))
                        break;
                    packetWriter.Write((int)PacketTypes.RaceData);
                    packetWriter.Write(me.Score);
                    packetWriter.Write(me.wordCount);
                    packetWriter.Write(me.wordsMade[0]);
                    packetWriter.Write(me.wordsMade[1]);
                    packetWriter.Write(me.wordsMade[2]);
                    sender.SendData(packetWriter, SendDataOptions.InOrder);
                    prevRaceData = new RaceData(me.Score, me.wordCount, me.wordsMade[0], me.wordsMade[1], me.wordsMade[2]);
                    break;

            }
        }

        /// <summary>
        /// Applies one received packet to the sender's race. It returns false if even the type
        /// can't be read. It returns true only for PlayerInput, which makes ReadIncomingPackets
        /// stop draining, so at most one input packet is applied per frame.
        /// </summary>
        public virtual bool updateData(NetworkGamer sender) {
            NetworkRace them = sender.Tag as NetworkRace;
            PacketTypes packetType = PacketTypes.Nothing;
            try {
                packetType = (PacketTypes)packetReader.ReadInt32();
            }
            catch (Exception ex) {
                System.Diagnostics.Trace.WriteLine(String.Format("{0}", ex.Message));
                return false;
            }
            
            Console.WriteLine("Received " + packetType.ToString());

            switch (packetType) {
                case PacketTypes.DropLetters:
                    int numLetters = packetReader.ReadInt32();
                    // Stops early when fewer than 9 bytes remain, which is the size of one entry
                    // whose letter encodes to a single byte. This keeps a count larger than the
                    // payload from reading past the end.
                    for (int i = 0; i < numLetters && packetReader.Length - packetReader.Position >= 9; i++) {
                        Block block = new Block();
                        block.px = packetReader.ReadInt32();
                        block.py = packetReader.ReadInt32();
                        block.Init(packetReader.ReadChar());
                        // Blocks with positions off the board are discarded, so Puzzle.GetID only
                        // ever receives in-range coordinates.
                        if (IsOnBoard(block.px, block.py))
                            them.blocks[Puzzle.GetID(block.px, block.py)] = block;
                    }

                    // Set even when no block was accepted.
                    them.GameState = Puzzle.GameStates.BlocksRemoved;
                    break;
                case PacketTypes.Rematch:
                    them.rematch = true;
                    break;
                case PacketTypes.Quit:
                    // Quit comes every frame until the QuitAck arrives; only the first is acted
                    // on, and answered with one QuitAck from UpdateLocalGamer.
                    if (them.quitting) break;
                    them.quitting = true;
                    localRaceBackup[0].doQuitAck = true;
                    // If the match is still running, Update turns TheyQuit into menus on the next
                    // frame. If the match has already ended, the Gameover menu opens right away.
                    if (gameState != GameStates.GameOver) {
                        networkState = NetState.TheyQuit;
                    } else {
                        localRaceBackup[0].AddMenu(MenuType.Gameover);
                    networkState = NetState.GameOver;
                    }
                    
                    break;
                case PacketTypes.QuitAck:
                    // The other side acknowledged our Quit; Update then gives the local race the
                    // TheyQuit menu and stops at GameOver.
                    networkState = NetState.Quit;
                    them.EndGame();
                    
                    break;
                case PacketTypes.PieceSpawn:
                    for (int i = 0; i < 3; i++) {
                        // The current letters must be set before AddPiece and the next letters
                        // after it, matching the send order in sendData.
                        them.CurrPiece.blocks[i].Init(packetReader.ReadChar());
                    }
                    them.AddPiece();
                    for (int i = 0; i < 3; i++) {
                        them.NextPiece.blocks[i].Init(packetReader.ReadChar());
                    }
                    break;
                case PacketTypes.PieceData:
                    // With no current piece the payload is left unread, and the next ReceiveData
                    // call refills the reader.
                    if (them.CurrPiece != null) {
                        them.CurrPiece.x = packetReader.ReadSingle();
                        them.CurrPiece.y = packetReader.ReadSingle();
                        for (int i = 0; i < 3; i++) {
                            char letter = packetReader.ReadChar();
                            them.CurrPiece.blocks[i].Init(letter);
                        }
                    }
                    break;
                case PacketTypes.PlayerInput:
                    them.currInput.buttons[Input.A] = packetReader.ReadBoolean();
                    them.currInput.buttons[Input.B] = packetReader.ReadBoolean();
                    them.currInput.buttons[Input.X] = packetReader.ReadBoolean();
                    them.currInput.buttons[Input.Y] = packetReader.ReadBoolean();
                    them.currInput.buttons[Input.LTRIGGER] = packetReader.ReadBoolean();
                    them.currInput.buttons[Input.RTRIGGER] = packetReader.ReadBoolean();
                    // Unlike PieceData, this case does not check CurrPiece for null.
                    them.CurrPiece.x = packetReader.ReadSingle();
                    them.CurrPiece.y = packetReader.ReadSingle();
                    
                    return true;
                case PacketTypes.PieceLaid:
                    them.CurrPiece.orient = (Piece.Orientation)packetReader.ReadInt32();
                    them.CurrPiece.px = packetReader.ReadInt32();
                    them.CurrPiece.py = packetReader.ReadInt32();
                    bool laidOnBoard = true;
                    // All three blocks are read and set first; LayPiece runs only if every one of
                    // them lies on the board.
                    for (int i = 0; i < 3; i++) {
                        them.CurrPiece.blocks[i].px = packetReader.ReadInt32();
                        them.CurrPiece.blocks[i].py = packetReader.ReadInt32();
                        char letter = packetReader.ReadChar();
                        them.CurrPiece.blocks[i].Init(letter);
                        if (!IsOnBoard(them.CurrPiece.blocks[i].px, them.CurrPiece.blocks[i].py))
                            laidOnBoard = false;
                    }
                    
                    if (laidOnBoard)
                        them.LayPiece();
                    break;
                case PacketTypes.PuzzleData:
                    // Rebuilds the whole remote board. A packet that is too short throws partway
                    // through; the exception is caught, and the cells read before the failure keep
                    // their new values.
                    try {
                        for (int x = 0; x < Puzzle.MAX_PX; x++) {
                            for (int y = -2; y < Puzzle.MAX_PY; y++) {
                                char letter = packetReader.ReadChar();
                                int blockID = Puzzle.GetID(x, y);
                                if (letter == ' ') {
                                    them.blocks[blockID] = null;
                                } else {
                                    them.blocks[blockID] = new Block(letter);
                                    them.blocks[blockID].px = x;
                                    them.blocks[blockID].py = y;
                                }
                            }
                        }
                    }
                    catch { Console.WriteLine("tried reading puzzledata?"); }
                    break;
                case PacketTypes.RaceData:
                    if (them != null) {
                        them.Score = packetReader.ReadInt32();
                        them.wordCount = packetReader.ReadInt32();
                        them.wordsMade[0] = packetReader.ReadInt32();
                        them.wordsMade[1] = packetReader.ReadInt32();
                        them.wordsMade[2] = packetReader.ReadInt32();


                    }
                    break;
                case PacketTypes.Nothing:
                    break;
                case PacketTypes.RaceRules:
                    break;
            }

            return false;
        }

        /// <summary>
        /// Accepts x from 0 to MAX_PX - 1 and y from -2 to MAX_PY - 1, the same ranges the
        /// PuzzleData loops use; (0, -2) passes and (0, -3) fails.
        /// </summary>
        private static bool IsOnBoard(int x, int y) {
            return x >= 0 && x < Puzzle.MAX_PX && y >= -2 && y < Puzzle.MAX_PY;
        }

        /// <summary>
        /// Decides which packets this local gamer sends this frame. Quit is sent every frame while
        /// quitting, QuitAck once, and PlayerInput whenever a button was pressed, after which
        /// prevInput is reset. RaceData is offered every frame but deduplicated. PieceLaid goes
        /// after PieceData in the same frame.
        /// </summary>
        public virtual void UpdateLocalGamer(LocalNetworkGamer gamer) {
            NetworkRace me = gamer.Tag as NetworkRace;

            if (me.blocksDropped.Count > 0)
                sendData(PacketTypes.DropLetters, gamer);
            if (me.pieceSpawned) {
                me.pieceSpawned = false;
                sendData(PacketTypes.PieceSpawn, gamer);
            }
            if (me.rematch && !rematchSent) {
                sendData(PacketTypes.Rematch, gamer);
                rematchSent = true;
            }
            if (me.quitting)
                sendData(PacketTypes.Quit, gamer);
            if (me.doQuitAck) {
                sendData(PacketTypes.QuitAck, gamer);
                me.doQuitAck = false;
            }
            if (me.CurrPiece != null)
                sendData(PacketTypes.PieceData, gamer);
            // Resetting prevInput after the send keeps the same presses from being sent again on
            // the next frame.
            if (me.prevInput.AnyButton != 0)
            {
                sendData(PacketTypes.PlayerInput, gamer);
                me.prevInput = new Input();
            }
            sendData(PacketTypes.RaceData, gamer);
            if (me.pieceLaid) {
                sendData(PacketTypes.PieceLaid, gamer);
                me.pieceLaid = false;
            }

        }

        /// <summary>
        /// Drains packets only while the first remote race is in Normal, AddPieceDelay or GameOver.
        /// Any other state, such as the BlocksRemoved set by DropLetters, stops the loop, and the
        /// remaining packets stay queued for a later frame.
        /// </summary>
        protected virtual void ReadIncomingPackets(LocalNetworkGamer gamer) {
            if (NetworkSession != null && NetworkSession.LocalGamers.Count > 0) {
                while (gamer.IsDataAvailable) {
                    if (remoteRaceBackup[0].GameState != Puzzle.GameStates.Normal &&
                        remoteRaceBackup[0].GameState != Puzzle.GameStates.AddPieceDelay &&
                        remoteRaceBackup[0].GameState != Puzzle.GameStates.GameOver) break;
                    // Nothing is read while the remote race has no current piece, because
                    // PieceData and PieceLaid handling relies on it.
                    if (remoteRaceBackup[0].CurrPiece == null)
                        return;
                    NetworkGamer sender;
                    gamer.ReceiveData(packetReader, out sender);

                    // Packets from local senders are received and discarded without being applied.
                    if (!sender.IsLocal)
                        if (updateData(sender)) return;
                }
            }
        }
        /// <summary>
        /// Decides the result of the match. At TimeOver the higher RaceScore wins; a tie goes to
        /// the better best word. For example, RaceScores of 5 and 5 with best-word scores of 12 and
        /// 9 make the local race win. Equal best words give a draw.
        /// </summary>
        public virtual void RaceRules() {
            //default to versus
            NetworkRace me = localRaceBackup[0];
            NetworkRace them = remoteRaceBackup[0];
            if (gameState == GameStates.TimeOver) {
                if (me.RaceScore > them.RaceScore) {
                    them.raceState = VersusRace.RaceState.Lose;
                    me.raceState = VersusRace.RaceState.Win;
                }
                else if (them.RaceScore > me.RaceScore) {
                    me.raceState = VersusRace.RaceState.Lose;
                    them.raceState = VersusRace.RaceState.Win;
                }
                else if (them.RaceScore == me.RaceScore) {
                    int mybestscore = Puzzle.CalculateScore(me.bestWord);
                    int theirbestscore = Puzzle.CalculateScore(them.bestWord);

                    if (mybestscore > theirbestscore) {
                        me.raceState = VersusRace.RaceState.Win;
                        them.raceState = VersusRace.RaceState.Lose;
                    }
                    else if (theirbestscore > mybestscore) {
                        me.raceState = VersusRace.RaceState.Lose;
                        them.raceState = VersusRace.RaceState.Win;
                    }

                    else {
                        me.raceState = VersusRace.RaceState.Draw;
                        them.raceState = VersusRace.RaceState.Draw;
                    }

                }
                me.AddMenu(MenuType.VersusOver);
                them.AddMenu(MenuType.VersusOver);
                gameState = GameStates.GameOver;

            }
            // Once the match is over, nothing else here runs until both sides want a rematch; then
            // both races restart and play resumes as Normal.
            if (gameState == GameStates.GameOver) {
                if (me.rematch && them.rematch) {
                    me.RestartGame();
                    them.RestartGame();
                    rematchSent = false;
                    gameState = GameStates.Normal;
                }
                return;
            }

            // When one puzzle ends, the other side's result is set as the mirror of it: anything
            // other than a Win for the finished side makes the other side the winner. Only the
            // other side gets the VersusOver menu here.
            if (me.GameState == Puzzle.GameStates.GameOver) {
                if (me.raceState == VersusRace.RaceState.Win) {
                    them.raceState = VersusRace.RaceState.Lose;
                }
                else {
                    them.raceState = VersusRace.RaceState.Win;
                }
                them.AddMenu(MenuType.VersusOver);
                gameState = GameStates.GameOver;
            }
            else if (them.GameState == Puzzle.GameStates.GameOver) {
                if (them.raceState == VersusRace.RaceState.Win) {
                    me.raceState = VersusRace.RaceState.Lose;
                }
                else {
                    me.raceState = VersusRace.RaceState.Win;
                }
                me.AddMenu(MenuType.VersusOver);
                gameState = GameStates.GameOver;
            }

            // Both races are made visible every time the rules run during play.
            if (!me.visible) me.visible = true;
            if (!them.visible) them.visible = true;



        }
        /// <summary>
        /// Order matters: state menus or race rules first, then local race updates and sends, then
        /// the session pump, incoming packets, and finally the remote race updates.
        /// </summary>
        public override void Update() {
            switch (networkState) {
                case NetState.Disconnected:
                    //another player left
                    localRaceBackup[0].AddMenu(MenuType.Disconnect);
                    remoteRaceBackup[0].AddMenu(MenuType.Disconnect);
                    networkState = NetState.GameOver;
                    break;
                case NetState.Quit:
                    localRaceBackup[0].AddMenu(MenuType.TheyQuit);
                    networkState = NetState.GameOver;
                    break;
                case NetState.TheyQuit:
                    localRaceBackup[0].AddMenu(MenuType.Disconnect);
                    remoteRaceBackup[0].AddMenu(MenuType.TheyQuit);
                    networkState = NetState.GameOver;
                    break;
                case NetState.GameOver:
                    break;
                default:
                    RaceRules();
                    break;

            }


            foreach (NetworkRace race in localRaceBackup) {
                race.Update();
            }
            


            if (NetworkSession != null &&
                !NetworkSession.IsDisposed) {
                foreach (LocalNetworkGamer gamer in NetworkSession.LocalGamers) {
                    UpdateLocalGamer(gamer);
                }
                // Pumps the session after the sends and before the reads, so data that has arrived
                // is available to ReadIncomingPackets.
                NetworkSession.Update();

                //need to check if this got disposed (aka we got disconnected/etc)
                //because while it works with the remote client dropping, it crashes the local one
                if (NetworkSession == null) return;

                foreach (LocalNetworkGamer gamer in NetworkSession.LocalGamers) {
                    ReadIncomingPackets(gamer);
                }

                // Remote races are updated after their packets have been applied, and only while
                // the session exists and is not disposed.
                foreach (NetworkRace race in remoteRaceBackup) {
                    race.Update();
                }
            }
        }

    }
}
