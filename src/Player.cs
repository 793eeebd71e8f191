/*
 * Tracks each local player with an input reader and a rumble timer, kept in a shared list whose
 * Update advances every player's vibration and then input, once per frame. Set_Jiggle starts a
 * rumble whose length and motor mix follow the damage given. Jiggle_Update then drives the motors
 * until that timer runs out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace Puzzwords
{
    public class Player
    {
        public SignedInGamer gamer;
        public Input input;
        public TimeSpan jiggleTimer;
        public float jiggledamage;

        public Player(SignedInGamer gmr)
        {
            gamer = gmr;
            input = new Input(gamer.PlayerIndex);
        }

        public Player()
        {
            input = new Input();
        }

        public Player(PlayerIndex index)
        {
            input = new Input(index);
        }

        /// <summary>
        /// Damage is scaled against 10 and capped at 1. The time blends 1 second and 0.25 seconds
        /// by that share, so damage 4 gives 0.4 × 1 + 0.6 × 0.25 = 0.55 seconds, and damage 10 or
        /// more gives 1 second.
        /// </summary>
        public void Set_Jiggle(int damage)
        {
            int fullmark = 10;
            TimeSpan fullTime = TimeSpan.FromSeconds(1);
            TimeSpan minTime = TimeSpan.FromSeconds(0.25);

            float damagePercentage = (float)damage / (float)fullmark > 1 ? 1 : (float)damage / (float)fullmark;
            float minPercentage = Math.Abs(damagePercentage - 1);

            jiggleTimer = TimeSpan.FromSeconds((damagePercentage * fullTime.TotalSeconds) + (minPercentage * minTime.TotalSeconds));
            jiggledamage = damage;
        }

        public void Jiggle_Update(TimeSpan elapsedTime)
        {
            if(jiggleTimer > TimeSpan.Zero)
            {
                int fullmark = 10;
                float damagePercentage = jiggledamage / fullmark > 1 ? 1 : jiggledamage / fullmark;
                float minPercentage = Math.Abs(damagePercentage - 1);

                // The left motor gets 0.75 × the damage share and the right motor 0.75 × the rest,
                // so damage 4 gives 0.3 and 0.45.
                GamePad.SetVibration(input.playerIndex, 0.75f * damagePercentage, 0.75f * minPercentage);
                jiggleTimer -= elapsedTime;
            }
            else
            {
                // Clamping keeps an overshoot below zero from carrying into the next rumble;
                // vibration is set to zero on every update while idle.
                jiggleTimer = TimeSpan.Zero;
                GamePad.SetVibration(input.playerIndex, 0, 0);
            }
        }

        public void Update(TimeSpan elapsedTime)
        {
            Jiggle_Update(elapsedTime);
            input.Update();
        }
    }

    public class Players : List<Player>
    {
        private static Players instance;

        public static Player FirstPlayer { get { if (Instance.Count == 0) { return null; } else { return Instance[0]; } } }
        public static Players Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Players();
                }
                return instance;
            }
        }

        public void AddPlayer(Player plyr)
        {
            // Keeps only the first player before adding, so index 0 is never replaced and the list
            // holds at most two players after this call.
            if (this.Count > 1)
            {
                this.RemoveRange(1, this.Count - 1);
            }
            this.Add(plyr);
            Console.WriteLine("Added Player: count: " + this.Count);
        }

        /// <summary>
        /// Returns the first player whose input uses that index, or null when none does.
        /// </summary>
        public Player GetPlayer(PlayerIndex plyr)
        {
            foreach (Player p in this)
            {
                if (p.input.playerIndex == plyr)
                {
                    return p;
                }
            }
            return null;
        }

        /// <summary>
        /// Any newly constructed Players becomes the shared instance, replacing the one Instance
        /// returned before.
        /// </summary>
        public Players()
        {
            instance = this;
        }

        public static void Initialize()
        {
            Players.Instance.Clear();
        }

        public void Update(TimeSpan elapsedTime)
        {
            foreach (Player plyr in this)
            {
                plyr.Update(elapsedTime);
            }
        }
    }
}
