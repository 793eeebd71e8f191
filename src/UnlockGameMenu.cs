/*
 * Shows the trial-lock screen for a locked mode and hands control back through one of two
 * callbacks. Make builds the items from the signed-in profile's purchase rights, offering either
 * the marketplace or a profile switch plus an Exit or Back item, and picks the background from the
 * two flags. Update rebuilds the screen when a profile gains purchase rights and re-arms the items
 * after the marketplace closes. Once the game is no longer a trial, it shows a thank-you image and
 * runs the accept callback after 160 frames.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

namespace Puzzwords
{
    public class UnlockGameMenu : Menu
    {
        bool arcade;
        bool unlockMenuItem;
        public Texture2D bg;
        Texture2D thankyou;
        bool isTrial;
        EXEC_FUNC accept;
        int thankyouTimer = 0;
        bool isAllowed;
        bool dispMarket = false;

        Texture2D WhitePixel;

        /// <summary>
        /// arcadeLevel6 takes precedence over unlockItem when both are set; Make reads them to
        /// choose the second item's label and the background.
        /// </summary>
        public UnlockGameMenu(bool arcadeLevel6, bool unlockItem, EXEC_FUNC accept, EXEC_FUNC back_Func)
        {
            this.unlockMenuItem = unlockItem;
            this.accept = accept;
            this.arcade = arcadeLevel6;
            this.back_Func = back_Func;

            Make();
        }

        void Make()
        {
            // Clearing first makes a rebuild from Update replace the items rather than add a
            // second set.
            this.Clear();
            // this.player is the inherited gamer index; a missing gamer, or one without purchase
            // rights, gets the profile-switch item and a notice in Render.
            SignedInGamer player = Gamer.SignedInGamers[this.player];
            if (player != null && player.Privileges.AllowPurchaseContent)
                isAllowed = true;
            else
                isAllowed = false;

            // A 1x1 white texture, tinted at draw time, serves as the dimming overlay in Render.
            WhitePixel = new Texture2D(Game1.Instance.GraphicsDevice, 1, 1, false, SurfaceFormat.Color);
            WhitePixel.SetData<Color>(new Color[] { Color.White });
            thankyou = Game1.Instance.Content.Load<Texture2D>("graphics/bg_thankyou");

            if (isAllowed)
            {
                MenuItem item = new MenuItem(new Vector2(650f, 540f), "- U n l o c k   F u l l   V e r s i o n -", delegate
                {
                    dispMarket = true;
                    Guide.ShowMarketplace(Players.FirstPlayer.input.playerIndex);
                }, this, FontAlignment.Center);
                this.Add(item);
            }
            else
            {
                MenuItem item = new MenuItem(new Vector2(650f, 540f), "- S w i t c h   P r o f i l e -", delegate{
                    Game1.Instance.RemoveSignOutEvent();
                    // One sign-in pane, online profiles only; the sign-out handling removed just
                    // before is added back by Update when a profile with purchase rights appears.
                    Guide.ShowSignIn(1, true);
                    selectionMade = false;
                }, this, FontAlignment.Center);
                this.Add(item);
            }

            if (arcade)
            {
                MenuItem item = new MenuItem(new Vector2(650f, 575f), "- E x i t -", this.back_Func, this, FontAlignment.Center);
                this.Add(item);

                this.bg = Game1.Instance.Content.Load<Texture2D>("graphics/bg_locked_arcade");
            }
            else if (unlockMenuItem)
            {
                MenuItem item = new MenuItem(new Vector2(650f, 575f), "- B a c k -", this.back_Func, this, FontAlignment.Center);
                this.Add(item);
                this.bg = Game1.Instance.Content.Load<Texture2D>("graphics/bg_unlock");
            }
            else
            {
                MenuItem item = new MenuItem(new Vector2(650f, 575f), "- B a c k -", this.back_Func, this, FontAlignment.Center);
                this.Add(item);
                this.bg = Game1.Instance.Content.Load<Texture2D>("graphics/bg_locked");
            }

            isTrial = true;
        }

        public override void Render(Vector2 offs)
        {
            if (arcade)
            {
                // Black at alpha 32 over the full 1280x720 screen dims the game behind the arcade
                // lock.
                SpriteBatch.Draw(WhitePixel, new Rectangle(0, 0, 1280, 720), new Color(0, 0, 0, 32));
            }
            
            // Items are drawn only while in trial; after the purchase only the thank-you image
            // shows, though the profile notice can still appear over it.
            if (Guide.IsTrialMode)
            {
                SpriteBatch.Draw(this.bg, Vector2.Zero, Color.White);
                base.Render(Vector2.Zero);
            }
            else
            {
                SpriteBatch.Draw(this.thankyou, Vector2.Zero, Color.White);
            }
            if (!isAllowed)
                MyDrawString(font, "Your profile is not XBOX LIVE enabled.", new Vector2(650f, 505f), FontAlignment.Center, Color.White, new Vector2(0.8f, 0.8f), Vector2.One * 2f);
        }

        public override void Update()
        {
            base.Update();
            SignedInGamer player = Gamer.SignedInGamers[this.player];
            // This fires only on the frame a gamer who was not allowed gains the right, since Make
            // then sets isAllowed to true.
            if (player != null && !isAllowed && isAllowed != player.Privileges.AllowPurchaseContent)
            {
                Make();
                Game1.Instance.AddSignOutEvent();
            }

            // dispMarket waits for the marketplace guide to close; if the game is still a trial,
            // selectionMade is reset so an item can be chosen again.
            if (dispMarket && !Guide.IsVisible && Guide.IsTrialMode)
            {
                dispMarket = false;
                selectionMade = false;
            }

            if (Guide.IsTrialMode != isTrial && !Guide.IsTrialMode)
            {
                isTrial = false;
            }

            if (!Guide.IsTrialMode)
            {
                thankyouTimer++;
                // Using == makes the callback run once, on the 160th non-trial update; the counter
                // keeps climbing afterwards.
                if (thankyouTimer == 160)
                    accept.Invoke();
            }
        }

        #region button actions

        void TryMarket()
        {
            dispMarket = true;
            Guide.ShowMarketplace(Players.FirstPlayer.input.playerIndex);
        }

        /// <summary>
        /// Same steps as the switch-profile item: drop the sign-out handling, open the sign-in
        /// guide, and re-arm the items.
        /// </summary>
        void RemoveSignOut()
        {
            Game1.Instance.RemoveSignOutEvent();
            Guide.ShowSignIn(1, true);
            selectionMade = false;
        }

        #endregion
    }
}
