/*
 * Keeps a highscore table in memory, with at most one entry per gamer and score type, and shares
 * it with other machines through player-match sessions. Load fills it from a text file in the
 * storage container plus player one's own records, and Save writes it back after every change.
 * While enabled, Update moves through three states: searching for a session whose properties match
 * the filter, joining the first open host not traded with before, or else creating a session under
 * hostProps_. Both sides send their whole table once; received tables go through Merge, then Save,
 * then HighscoresChanged. The fields session_, findResult_, createResult_ and turnTime_ are what
 * carry that cycle from one frame to the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Puzzwords;


namespace Highscores
{
    /// <summary>
    /// Keeps the highscore table: player one's own entries plus the ones traded with other
    /// machines. While enabled and without a session of its own, it takes turns searching for a
    /// trading host and hosting a trading session itself.
    /// </summary>
    public class HighscoreComponent : GameComponent
    {
        /// <summary>
        /// Set by the constructor, so it refers to the instance created last.
        /// </summary>
        public static HighscoreComponent Global;
        /// <summary>
        /// "idle", "host" or "client"; the trace lines name it.
        /// </summary>
        public static string HostType = "idle";

        /// <summary>
        /// RaiseChanged passes the entry that sorts first by Highscore.CompareTo.
        /// </summary>
        public event HighscoresChanged HighscoresChanged;
        /// <summary>
        /// While true, the next Update with a connected storage device runs Load, which clears it.
        /// Setting it to true again asks for a reload.
        /// </summary>
        public bool userWantsToLoad_ = true;
        /// <summary>
        /// Gamertags of the hosts already joined. Update skips these hosts, and nothing here
        /// removes entries, so each host is joined at most once.
        /// </summary>
        public List<string> previousHosts_ = new List<string>();

        const string FileName = "highscores.txt";
        static readonly TimeSpan StatusTime = TimeSpan.FromSeconds(4);

        NetworkSessionProperties filterProps_;
        NetworkSessionProperties hostProps_;
        string gameName_;
        List<Highscore> scores_ = new List<Highscore>();

        NetworkSession session_;
        IAsyncResult findResult_;
        IAsyncResult createResult_;
        bool sessionEnded_;
        /// <summary>
        /// When there is no session, the time left before the next search may start (10 seconds
        /// after a failure). During a session, the time left before leaving.
        /// </summary>
        TimeSpan turnTime_;
        Random random_ = new Random();
        PacketWriter writer_ = new PacketWriter();
        PacketReader reader_ = new PacketReader();

        string status_;
        TimeSpan statusTime_;

        public HighscoreComponent(Game game, NetworkSessionProperties gameProps, NetworkSessionProperties filterProps, string gameName)
            : base(game)
        {
            filterProps_ = filterProps;
            gameName_ = gameName;
            // The hosted session carries the game's slots plus the ones the filter searches on,
            // so that searches with filterProps find it.
            hostProps_ = new NetworkSessionProperties();
            for (int i = 0; i < 8; ++i)
            {
                // The filter's value wins wherever it sets a slot. For example, filter slot 3 = 5
                // and game slot 3 = 2 give the hosted session 5.
                hostProps_[i] = filterProps[i] != null ? filterProps[i] : gameProps[i];
            }
            Global = this;
        }

        public static IGameComponent Find(GameComponentCollection components, Predicate<IGameComponent> match)
        {
            foreach (IGameComponent component in components)
            {
                if (match(component))
                {
                    return component;
                }
            }
            return null;
        }

        /// <summary>
        /// The gamertag signed in on that pad, or null when nobody is.
        /// </summary>
        public static string NameFromPlayer(PlayerIndex index)
        {
            SignedInGamer gamer = Gamer.SignedInGamers[index];
            return gamer != null ? gamer.Gamertag : null;
        }

        /// <summary>
        /// Copies the entries of that type, best first, from start on into dest; returns how many
        /// entries there are from start on.
        /// </summary>
        public int GetHighscores(Highscore[] dest, ScoreType type, int start)
        {
            // FindAll builds a new list, so sorting it leaves scores_ in its own order.
            List<Highscore> list = scores_.FindAll(h => h.GameType == type);
            list.Sort();
            for (int i = 0; i < dest.Length; ++i)
            {
                // Example: with 5 matching entries, a dest of length 3 and start 4, dest gets
                // list[4], null, null, and the method returns 1. A start past the end returns 0.
                dest[i] = start + i < list.Count ? list[start + i] : null;
            }
            return Math.Max(0, list.Count - start);
        }

        public void ClearHighscores()
        {
            scores_.Clear();
            Save();
            RaiseChanged();
        }

        public void UpdateStatusFade(TimeSpan elapsed)
        {
            if (statusTime_ > TimeSpan.Zero)
            {
                statusTime_ -= elapsed;
            }
        }

        /// <summary>
        /// Draws the status line inside the SpriteBatch that Game1.Draw has open.
        /// </summary>
        public void RenderStatus()
        {
            if (status_ == null || statusTime_ <= TimeSpan.Zero)
            {
                return;
            }
            // The fade is linear from 1 to 0 across StatusTime. With 2 of 4 seconds left, alpha is
            // 0.5.
            float alpha = (float)(statusTime_.TotalSeconds / StatusTime.TotalSeconds);
            Game1.Instance.SpriteBatch.DrawString(Game1.ArialFont, status_, new Vector2(40, 670), Color.White * alpha);
        }

        protected override void OnEnabledChanged(object sender, EventArgs args)
        {
            // The menus turn trading off before they open their own sessions.
            if (!Enabled)
            {
                Leave();
            }
            base.OnEnabledChanged(sender, args);
        }

        public override void Update(GameTime gameTime)
        {
            if (userWantsToLoad_ && Game1.StorageDevice != null && Game1.StorageDevice.IsConnected)
            {
                Load();
            }
            turnTime_ -= gameTime.ElapsedGameTime;
            try
            {
                // A search starts only when no session, search or create is in progress, the
                // countdown has run out and someone is signed in.
                if (session_ == null && findResult_ == null && createResult_ == null && turnTime_ <= TimeSpan.Zero && Gamer.SignedInGamers.Count > 0)
                {
                    findResult_ = NetworkSession.BeginFind(NetworkSessionType.PlayerMatch, 1, filterProps_, null, null);
                }
                if (findResult_ != null && findResult_.IsCompleted)
                {
                    // EndFind rethrows a failed search. The catch below handles it.
                    AvailableNetworkSessionCollection found = NetworkSession.EndFind(findResult_);
                    findResult_ = null;
                    AvailableNetworkSession host = null;
                    foreach (AvailableNetworkSession available in found)
                    {
                        // Full sessions and hosts already traded with are skipped.
                        if (available.OpenPublicGamerSlots > 0 && !previousHosts_.Contains(available.HostGamertag))
                        {
                            host = available;
                            break;
                        }
                    }
                    if (host != null)
                    {
                        // The host is recorded before Join, so a join that throws is not tried
                        // against this host again.
                        previousHosts_.Add(host.HostGamertag);
                        StartSession(NetworkSession.Join(host));
                        HostType = "client";
                        // The client sends first. The host replies from session_GamerJoined when
                        // its own Update reports this gamer.
                        SendTable(session_.Host);
                    }
                    else
                    {
                        // When no new host is found, this machine offers a two-gamer session with
                        // no private slots that other traders' filters will match.
                        createResult_ = NetworkSession.BeginCreate(NetworkSessionType.PlayerMatch, 1, 2, 0, hostProps_, null, null);
                    }
                }
                if (createResult_ != null && createResult_.IsCompleted)
                {
                    NetworkSession created = NetworkSession.EndCreate(createResult_);
                    createResult_ = null;
                    StartSession(created);
                    HostType = "host";
                }
                if (session_ != null)
                {
                    UpdateSession();
                }
            }
            catch (Exception e)
            {
                // Any failure in the cycle drops the session and waits 10 seconds before searching
                // again.
                System.Diagnostics.Trace.WriteLine(String.Format("{0}: {1}", HostType, e.Message));
                Leave();
                turnTime_ = TimeSpan.FromSeconds(10);
            }
            base.Update(gameTime);
        }

        void StartSession(NetworkSession session)
        {
            session_ = session;
            sessionEnded_ = false;
            session_.GamerJoined += session_GamerJoined;
            session_.SessionEnded += session_SessionEnded;
            // A host keeps its session this long; a client gives up after it.
            turnTime_ = TimeSpan.FromSeconds(10 + random_.Next(10));
        }

        void UpdateSession()
        {
            session_.Update();
            // A turn ends when SessionEnded is raised or the countdown runs out.
            bool done = sessionEnded_ || turnTime_ <= TimeSpan.Zero;
            if (session_.LocalGamers.Count > 0)
            {
                LocalNetworkGamer local = session_.LocalGamers[0];
                while (local.IsDataAvailable)
                {
                    NetworkGamer sender;
                    // This loads the packet into reader_, which ReadTable then parses.
                    local.ReceiveData(reader_, out sender);
                    ReadTable();
                    SetStatus("Traded highscores with " + sender.Gamertag);
                    // A client leaves once it has the host's table.
                    if (!session_.IsHost)
                    {
                        done = true;
                    }
                }
            }
            if (done)
            {
                Leave();
            }
        }

        /// <summary>
        /// Disposing a host's session closes it for the client. turnTime_ is left as it is, so
        /// after a timed-out turn the next Update may search at once.
        /// </summary>
        void Leave()
        {
            if (session_ != null)
            {
                session_.Dispose();
                session_ = null;
            }
            findResult_ = null;
            createResult_ = null;
            HostType = "idle";
        }

        void session_GamerJoined(object sender, GamerJoinedEventArgs e)
        {
            // Only the host answers a join, and only remote gamers, so the report of its own local
            // gamer sends nothing.
            if (session_.IsHost && !e.Gamer.IsLocal)
            {
                SendTable(e.Gamer);
            }
        }

        void session_SessionEnded(object sender, NetworkSessionEndedEventArgs e)
        {
            sessionEnded_ = true;
        }

        void SendTable(NetworkGamer to)
        {
            // The packet layout is an Int32 count followed by each entry's Write. ReadTable reads
            // it back in the same order.
            writer_.Write(scores_.Count);
            foreach (Highscore hs in scores_)
            {
                hs.Write(writer_);
            }
            session_.LocalGamers[0].SendData(writer_, SendDataOptions.ReliableInOrder, to);
        }

        void ReadTable()
        {
            bool changed = false;
            int count = reader_.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                Highscore hs = new Highscore();
                // A failed Read stops the loop. Entries merged before it stay.
                if (!hs.Read(reader_))
                {
                    break;
                }
                // The |= keeps merging every entry after the first one that changes the table.
                changed |= Merge(hs);
            }
            if (changed)
            {
                Save();
                RaiseChanged();
            }
        }

        /// <summary>
        /// Keeps one entry per gamer and type, the better one; returns whether the table changed.
        /// </summary>
        bool Merge(Highscore hs)
        {
            // The key is gamer plus score type. A CompareTo below zero counts as better and
            // replaces the stored entry.
            int i = scores_.FindIndex(h => h.Gamer == hs.Gamer && h.GameType == hs.GameType);
            if (i < 0)
            {
                scores_.Add(hs);
                return true;
            }
            if (hs.CompareTo(scores_[i]) < 0)
            {
                scores_[i] = hs;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the table back from the storage container and merges in player one's own entries.
        /// </summary>
        void Load()
        {
            userWantsToLoad_ = false;
            // Clearing first means the file and the player's stats replace any entries held in
            // memory, traded ones included.
            scores_.Clear();
            using (StorageContainer container = Game1.StorageDevice.OpenContainer(gameName_))
            {
                string filename = Path.Combine(container.Path, FileName);
                if (File.Exists(filename))
                {
                    foreach (string line in File.ReadAllLines(filename))
                    {
                        Highscore hs = new Highscore();
                        if (hs.Decode(line))
                        {
                            Merge(hs);
                        }
                    }
                }
            }
            Player first = Players.FirstPlayer;
            string name = first != null ? NameFromPlayer(first.input.playerIndex) : null;
            if (name != null && Game1.PlayerStats != null)
            {
                // One entry for each ScoreType value, taken from the player's stats and marked
                // IsLocal.
                foreach (ScoreType type in Enum.GetValues(typeof(ScoreType)))
                {
                    myHighScore mine = Game1.PlayerStats.myHighScore(type);
                    Highscore hs = new Highscore();
                    hs.Gamer = name;
                    hs.Score = mine.score;
                    hs.When = mine.date;
                    hs.GameType = type;
                    hs.Message = mine.bestWord != null ? mine.bestWord : "";
                    hs.IsLocal = true;
                    Merge(hs);
                }
            }
            // Save writes the merged result back, so the file also picks up the player's own
            // records.
            Save();
            SetStatus("Highscores loaded");
            RaiseChanged();
        }

        /// <summary>
        /// Writes one Encode line per entry into the storage container, when there is one.
        /// </summary>
        void Save()
        {
            // Without a connected device, changes stay in memory only.
            if (Game1.StorageDevice == null || !Game1.StorageDevice.IsConnected)
            {
                return;
            }
            using (StorageContainer container = Game1.StorageDevice.OpenContainer(gameName_))
            {
                string filename = Path.Combine(container.Path, FileName);
                // One Encode line per entry. Load decodes the file line by line and skips lines
                // that fail Decode.
                File.WriteAllLines(filename, scores_.ConvertAll(h => h.Encode()));
            }
        }

        void RaiseChanged()
        {
            // With no subscribers, the scan for the best entry is skipped.
            if (HighscoresChanged == null)
            {
                return;
            }
            Highscore best = null;
            foreach (Highscore hs in scores_)
            {
                if (hs.CompareTo(best) < 0)
                {
                    best = hs;
                }
            }
            HighscoresChanged(this, best);
        }

        void SetStatus(string status)
        {
            status_ = status;
            statusTime_ = StatusTime;
        }
    }
}
