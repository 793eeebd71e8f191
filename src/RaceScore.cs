/*
 * Holds one racer's standing and orders racers for a results ranking.
 */
using System;

namespace Puzzwords
{
    public class RaceScore : IComparable<RaceScore>
    {
        public DateTime When;
        public string Gamer;
        public int Score;
        public int BestWordScore;
        public bool isAlive;
        public bool isTalking;
        public bool disconnected;

        public RaceScore(DateTime When, string Gamer, int Score, int BestWordScore)
        {
            this.When = When;
            this.Gamer = Gamer;
            this.Score = Score;
            this.BestWordScore = BestWordScore;
            // New racers start alive, silent and connected.
            isAlive = true;
            isTalking = false;
            disconnected = false;

        }

        public int CompareTo(RaceScore other)
        {
            // Ranks connected before disconnected and alive before out, then by higher Score,
            // later When, higher BestWordScore, and finally Gamer in reverse string order; for
            // example, two connected, alive racers with 50 points each are split by who scored
            // later.
            if (other == null) return -1;
            if (!other.disconnected && disconnected) return 1;
            if (other.disconnected && !disconnected) return -1;
            if (other.isAlive && !isAlive) return 1;
            if (!other.isAlive && isAlive) return -1;
            if (other.Score > this.Score) return 1;
            if (other.Score < this.Score) return -1;
            if (other.When > this.When) return 1;
            if (other.When < this.When) return -1;
            if (other.BestWordScore > this.BestWordScore) return 1;
            if (other.BestWordScore < this.BestWordScore) return -1;
            return other.Gamer.CompareTo(this.Gamer);
        }
    }
}
