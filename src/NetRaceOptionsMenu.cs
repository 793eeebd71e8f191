/*
 * Extends the race options menu with public and private slot counts and turns Play into
 * asynchronous network session creation. Play starts creation and stores the IAsyncResult. Update
 * polls it each frame and, once it is complete, runs completeFunc. That function either ends
 * creation, configures the session and opens the lobby, or returns to the network menu with an
 * error. Render hides Play while creation is pending, and the slot counts live in static
 * Networking fields shared by the menu items, the increment and decrement overrides, and Update.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;


namespace Puzzwords
{
    public class NetRaceOptionsMenu : RaceOptionsMenu
    {
        MenuItem m_slots;
        MenuItem m_priv;

        IAsyncResult asyncResult;

        EXEC_FUNC completeFunc;

        public NetRaceOptionsMenu(EXEC_FUNC exec): base(exec)
        {
            Make();
          
            start_Func = () =>
                {
                    // Only starts creation; the result is collected later in completeFunc, which
                    // Update calls once the operation reports completion.
                    asyncResult = Networking.Instance.CreateSession();
                };
            m_play.execFunc = start_Func;

            completeFunc = () =>
                {
                    if (asyncResult == null)
                    {
                        back_Func();
                    }

                    try
                    {
                        // EndCreate rethrows any failure of the asynchronous creation, and the
                        // catch turns it into an error message on the menu at index 1 after going
                        // back.
                        Networking.Instance.networkSession = NetworkSession.EndCreate(asyncResult);
                    }
                    catch (Exception e)
                    {
                        back_Func();
                        System.Diagnostics.Trace.WriteLine(String.Format("{0}", e.Message));

                        (Game1.Instance.menus[1] as NetworkMenu).errorMessage = NetworkMenu.GetErrorMessage(e);
                        return;
                    }
                    // Join-in-progress and host migration are enabled only when more than two
                    // public slots were chosen.
                    if (Networking.playerSlots > 2)
                    {
                        Networking.Instance.networkSession.AllowJoinInProgress = true;
                        Networking.Instance.networkSession.AllowHostMigration = true;
                    }

                    Networking.Instance.HookSessionEvents();
                    Networking.Instance.state = State.BeganServer;

                    // Menus and scene are both cleared so that only the lobby remains on the menu
                    // stack.
                    Game1.Instance.menus.ClearAll();
                    Game1.Instance.scene.ClearAll();
                    Game1.Instance.menus.addChild(new LobbyMenu());

                    Console.WriteLine("Creating session");
                };
        }

        protected override void Make()
        {
            base.Make();
            // Replaces the base back action: rebuilds the menu stack with a fresh NetworkMenu and
            // preselects the item at index 2 of the menu at index 1.
            back_Func = () =>
                {
                    Game1.Instance.menus.ClearAll();
                    Game1.Instance.menus.addChild(new NetworkMenu());
                    (Game1.Instance.menus[1] as Menu).selectedIndex = 2;
                };

            // Private slots cycle from 0 to playerSlots minus 1; with 4 public slots, pressing at
            // 3 wraps to 0.
            m_priv = new MenuItem(new Vector2(435, 300), "Private Slots :",
                () => { if ((Networking.privateSlots = Networking.privateSlots + 1) > Networking.playerSlots - 1) Networking.privateSlots = 0; }, 
                this, FontAlignment.Left);
            addChildAt(m_priv, 0);

            // Every item except Play moves 15 pixels lower and the menu itself moves up 30; the
            // slots item inserted next at index 0 ends up above the private one.
            foreach (MenuItem m in this)
            {
                if (m != m_play)
                    m.y += 15;
            }

            y -= 30;
            // Public slots cycle from 2 to 31, wrapping from 31 back to 2.
            m_slots = new MenuItem(new Vector2(435, 285), "Public Slots :",
                () => { if ((Networking.playerSlots = Networking.playerSlots + 1) > 31) Networking.playerSlots = 2; }, 
                this, FontAlignment.Left);
            addChildAt(m_slots, 0);
        }

        /// <summary>
        /// Left presses step the selected slot count down with the same wrap ranges as the item
        /// actions, before the base handling runs; MenuIncrement mirrors this upward.
        /// </summary>
        public override void MenuDecrement()
        {
            if (SelectedItem == m_priv)
            {
                if ((Networking.privateSlots = Networking.privateSlots - 1) < 0) Networking.privateSlots = Networking.playerSlots - 1;
            }
            if (SelectedItem == m_slots)
            {
                if ((Networking.playerSlots = Networking.playerSlots - 1) < 2) Networking.playerSlots = 31;
            }
            base.MenuDecrement();
        }

        public override void MenuIncrement()
        {
            if (SelectedItem == m_priv)
            {
                if ((Networking.privateSlots = Networking.privateSlots + 1) > Networking.playerSlots - 1) Networking.privateSlots = 0;
            }
            if (SelectedItem == m_slots)
            {
                if ((Networking.playerSlots = Networking.playerSlots + 1) > 31) Networking.playerSlots = 2;
            }
            base.MenuIncrement();
        }

        public override void Render(Vector2 offs)
        {
            base.Render(offs + new Vector2(0, 15));

            // Play is hidden while creation is pending so it cannot be pressed to start a second
            // session.
            if (asyncResult != null && !asyncResult.IsCompleted)
            {
                MovieClip.MyDrawString(font, "Working...", new Vector2(640, 555), FontAlignment.Center, Color.White);
                m_play.visible = false;
            }
            else if(!m_play.visible)
            {
                m_play.visible = true;
            }


            MovieClip.MyDrawString(font, "- " + Networking.playerSlots + "/" + 31 + " -", new Vector2(795, 285), FontAlignment.Right, Color.White);
            MovieClip.MyDrawString(font, "- " + Networking.privateSlots + "/" + (Networking.playerSlots - 1) + " -", new Vector2(795, 315), FontAlignment.Right, Color.White); 

        }

        public override void Update()
        {

            if (asyncResult != null && asyncResult.IsCompleted)
            {
                completeFunc(); 
            }

            base.Update();
            // Lowering public slots can leave private slots too high, so they are clamped after
            // the base update: 5 public with 4 private, dropped to 4 public, gives 3 private.
            if (Networking.privateSlots > Networking.playerSlots - 1) Networking.privateSlots = (Networking.playerSlots - 1);
       }
    }
}
