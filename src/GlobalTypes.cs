/*
 * Holds the player's score records: a score with its date and optional best word, five such
 * records per period, and three periods (all time, this month, this week) chosen by a score type.
 * The month and week checks replace stale period records with fresh empty ones dated now. They
 * should run before a period's records are read or compared.
 */
using System;
using Microsoft.Xna.Framework;

namespace Puzzwords
{
    public class myHighScore
    {
        public int score;
        public DateTime date;
        public string bestWord;
        /// <summary>
        /// An empty record dated at creation, so the expiry checks count it as belonging to the
        /// current period.
        /// </summary>
        public myHighScore()
        {
            score = 0;
            date = DateTime.Now;
            bestWord = null;
        }

        public myHighScore(int sc, DateTime tim, string word)
        {
            score = sc;
            date = tim;
            bestWord = word;
        }

        public myHighScore(int sc, DateTime tim)
        {
            score = sc;
            date = tim;
            bestWord = null;
        }
    }

    public class Stats
    {
        public myHighScore marathon;
        public myHighScore timed;
        public myHighScore arcade;
        public myHighScore wins;
        public myHighScore totalWords;

        public Stats()
        {
            marathon = new myHighScore();
            timed = new myHighScore();
            arcade = new myHighScore();
            wins = new myHighScore();
            totalWords = new myHighScore();
        }

        /// <summary>
        /// A record is replaced when its date's month number differs from the current month; the
        /// new record has score 0, no best word and the current date.
        /// </summary>
        public void CheckForMonthExpiry()
        {
            if (arcade.date.Month != DateTime.Now.Month)
            {
                arcade = new myHighScore();
            }
            if (timed.date.Month != DateTime.Now.Month)
            {
                timed = new myHighScore();
            }
            if (marathon.date.Month != DateTime.Now.Month)
            {
                marathon = new myHighScore();
            }
            if (wins.date.Month != DateTime.Now.Month)
            {
                wins = new myHighScore();
            }
            if (totalWords.date.Month != DateTime.Now.Month)
            {
                totalWords = new myHighScore();
            }
        }

        public void CheckForWeekExpiry()
        {
            DateTime now = DateTime.Now;

            // Week number is the day of the year divided by 7 with integer truncation: days 1 to 6
            // give 0, days 7 to 13 give 1, and so on.
            int week = (now.DayOfYear / 7);

            if ((arcade.date.DayOfYear / 7) != week)
            {
                arcade = new myHighScore();
            }
            if ((timed.date.DayOfYear / 7) != week)
            {
                timed = new myHighScore();
            }
            if ((marathon.date.DayOfYear / 7) != week)
            {
                marathon = new myHighScore();
            }
            if ((wins.date.DayOfYear / 7) != week)
            {
                wins = new myHighScore();
            }
            if ((totalWords.date.DayOfYear / 7) != week)
            {
                totalWords = new myHighScore();
            }
        }
    }

    public class PlayerStats
    {
        /// <summary>
        /// Each set starts with five empty records; which set a caller reaches depends on the score
        /// type passed to myHighScore.
        /// </summary>
        public Stats AllTime;
        public Stats ThisMonth;
        public Stats ThisWeek;

        public PlayerStats()
        {
            AllTime = new Stats();
            ThisMonth = new Stats();
            ThisWeek = new Stats();
        }

        /// <summary>
        /// Maps each score type to the matching record of the all-time, this-month or this-week set
        /// by its _AT, _TM or _TW ending. It returns the stored object itself, so edits to it
        /// change these stats. Any other value falls back to the all-time arcade record.
        /// </summary>
        public myHighScore myHighScore(Highscores.ScoreType type)
        {
            switch (type)
            {
                case Highscores.ScoreType.Arcade_AT: { return AllTime.arcade; }
                case Highscores.ScoreType.Timed_AT: { return AllTime.timed; }
                case Highscores.ScoreType.Marathon_AT: { return AllTime.marathon; }
                case Highscores.ScoreType.Wins_AT: { return AllTime.wins; }
                case Highscores.ScoreType.TotalWords_AT: { return AllTime.totalWords; }

                case Highscores.ScoreType.Arcade_TM: { return ThisMonth.arcade; }
                case Highscores.ScoreType.Timed_TM: { return ThisMonth.timed; }
                case Highscores.ScoreType.Marathon_TM: { return ThisMonth.marathon; }
                case Highscores.ScoreType.Wins_TM: { return ThisMonth.wins; }
                case Highscores.ScoreType.TotalWords_TM: { return ThisMonth.totalWords; }

                case Highscores.ScoreType.Arcade_TW: { return ThisWeek.arcade; }
                case Highscores.ScoreType.Timed_TW: { return ThisWeek.timed; }
                case Highscores.ScoreType.Marathon_TW: { return ThisWeek.marathon; }
                case Highscores.ScoreType.Wins_TW: { return ThisWeek.wins; }
                case Highscores.ScoreType.TotalWords_TW: { return ThisWeek.totalWords; }

                default: { return AllTime.arcade; }
            }
        }
    }
}
