/*
 * Holds one high-score entry and carries it in two forms: a semicolon-separated text line
 * (Encode/Decode) and a binary network packet (Write/Read). Both decoders fill the public fields
 * in place. When they fail, they trace the exception and return false instead of throwing.
 * CompareTo gives the default ranking, and SortByGameType is a separate comparison that groups
 * entries by game type first.
 */
using System;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;


namespace Highscores
{
    public class Highscore : IComparable<Highscore>
    {
        public DateTime When;
        public string Gamer;
        public int Score;
        public ScoreType GameType;
        public string Message;

        public bool IsLocal;
        public string Encode()
        {
            // Fields are written in the order Decode expects, with When stored as its tick count
            // and GameType as a byte.
            return String.Format("{0};{1};{2};{3};{4}", When.Ticks, Gamer, Score, (byte)GameType, Message);
        }

        public bool Decode(string str)
        {
            try
            {
                if (str == null)
                {
                    return false;
                }
                string[] split = str.Split(';');
                // Exactly five fields are required, so a gamer name or message that itself
                // contains a semicolon splits into more parts and the line is rejected.
                if (split.Length != 5)
                {
                    return false;
                }
                When = new DateTime(Int64.Parse(split[0]));
                Gamer = split[1];
                Score = Int32.Parse(split[2]);
                GameType = (ScoreType)byte.Parse(split[3]);
                Message = split[4];
                return true;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("{0}: {1}", HighscoreComponent.HostType, e.Message));
                return false;
            }
        }
        public bool Write(PacketWriter wr)
        {
            try
            {
                // Both strings are cut to 32 characters on this object itself before sending, so
                // the local entry changes too; a null Gamer or Message throws here and the method
                // returns false.
                if (Gamer.Length > 32)
                {
                    Gamer = Gamer.Substring(0, 32);
                }
                if (Message.Length > 32)
                {
                    Message = Message.Substring(0, 32);
                }
                wr.Write(When.Ticks);
                wr.Write(Gamer);
                wr.Write(Score);
                wr.Write((byte)GameType);
                wr.Write(Message);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("{0}: {1}", HighscoreComponent.HostType, e.Message));
                return false;
            }

            return true;
        }
        public bool Read(PacketReader rd)
        {
            try
            {
                // Reads must follow the exact field order and types of Write, since the packet
                // carries no field markers.
                When = new DateTime(rd.ReadInt64());
                Gamer = rd.ReadString();
                Score = rd.ReadInt32();
                GameType = (ScoreType)rd.ReadByte();
                Message = rd.ReadString();
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("{0}: {1}", HighscoreComponent.HostType, e.Message));
                return false;
            }

            return true;
        }
        public int CompareTo(Highscore other)
        {
            // Sorts descending by higher Score first, then later When, then Gamer in reverse
            // string order, then lower GameType; for example, scores 100 and 80 place the 100
            // entry first.
            if (other == null) return -1;
            if (other.Score > this.Score) return 1;
            if (other.Score < this.Score) return -1;
            if (other.When > this.When) return 1;
            if (other.When < this.When) return -1;
            if (other.Gamer.CompareTo(this.Gamer) == 1) return 1;
            if (other.Gamer.CompareTo(this.Gamer) == -1) return -1;
            if (other.GameType < this.GameType) return 1;
            if (other.GameType > this.GameType) return -1;
            return 0;
        }
        public static int SortByGameType(Highscore a, Highscore b)
        {
            // Groups by ascending GameType, then ranks within a group by higher Score and later
            // When, as CompareTo does.
            if (b == null) return -1;
            if (b.GameType < a.GameType) return 1;
            if (b.GameType > a.GameType) return -1;
            if (b.Score > a.Score) return 1;
            if (b.Score < a.Score) return -1;
            if (b.When > a.When) return 1;
            if (b.When < a.When) return -1;
            return b.Gamer.CompareTo(a.Gamer);
        }
    }
}
