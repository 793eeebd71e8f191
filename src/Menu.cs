/*
 * Runs a vertical text menu whose children are its items. Update reads the owning player's buttons
 * each frame and moves selectedIndex with wrap or clamp. It fires the back and start callbacks,
 * and on A it starts the chosen item's animation and locks further input by setting selectionMade.
 * Held buttons repeat on a countdown that shortens with each repeat and resets when the buttons
 * are released. Render draws an optional title background, then two centred heading lines with
 * shadows, then each item below them, with the selected item flashing between dim blue and white.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Puzzwords
{
    public class Menu : MovieClip
    {
        /// <summary>
        /// repeatDelay is the wait to use after the next repeat. currDelay is the number of frames
        /// left before input is acted on again.
        /// </summary>
        protected int repeatDelay;
        protected int currDelay;
        
        public PlayerIndex player;

        public int selectedIndex;
        public SpriteFont font;
        public SpriteFont bigFont;
        public string text1;
        public string text2;
        public EXEC_FUNC back_Func;
        public EXEC_FUNC start_Func;
        public static int INIT_REPEATDELAY = 6;
        public bool selectionMade;
        /// <summary>
        /// Counts from 0 to 30 and then wraps, driving the selected item's flash in Render.
        /// </summary>
        public int flashFrame;

        public static Texture2D titleScreen;
        public static Texture2D TitleScreen
        {
            get
            {
                if (titleScreen == null)
                {
                    titleScreen = Game1.Instance.Content.Load<Texture2D>("graphics/titleScreen");
                }
                return titleScreen;
            }
        }

        public Menu(PlayerIndex player)
            : this()
        {
            this.player = player;
        }
        public bool menuWrapping = true;
        /// <summary>
        /// Defaults to the first joined player's pad, or PlayerIndex.One when there is none.
        /// currDelay starts at the full delay, so a button still held from the previous screen is
        /// not acted on until the countdown runs out. With no button held, the release reset in
        /// Update clears the countdown on the first frame.
        /// </summary>
        public Menu()
        {
            if (Players.FirstPlayer == null)
            {
                player = 0;
            }
            else
            {
                player = Players.FirstPlayer.input.playerIndex;
            }
            repeatDelay = INIT_REPEATDELAY;
            currDelay = INIT_REPEATDELAY;
            text2 = "";
            text1 = "";
            font = Game1.MenuFont;
            bigFont = Game1.MenuBigFont;
        }
        /// <summary>
        /// Null on an empty menu, and also when the child at selectedIndex is not a MenuItem.
        /// </summary>
        public MenuItem SelectedItem
        {
            get
            {
                if (this.Count == 0) return null;
                return this[selectedIndex] as MenuItem;
            }
        }

        public override void Update()
        {
            // While the system guide is showing, nothing in the menu runs, not even its children's
            // Update or its own frame advance.
            if (Guide.IsVisible) return;
            // Starts all false, so when there is no player to read, the checks below see no
            // presses.
            bool[] buttons = new bool[Input.END];
            flashFrame++;
            if (flashFrame > 30) { flashFrame = 0; }
            if (Players.Instance.Count >= 1 && player >= 0)
            {
                buttons = Players.Instance.GetPlayer(player).input.buttons;
            }
            if (!selectionMade)
            {
                if (currDelay > 0)
                {
                    currDelay--;
                }else
                {
                    // Each button check below runs on its own, so several buttons held in the same
                    // frame can all act; for example, B's callback and a cursor move can happen
                    // together.
                    if (buttons[Input.B])
                    {
                        if (back_Func != null)
                            back_Func();
                    }
                    if (buttons[Input.START])
                    {
                        if (start_Func != null)
                            start_Func();
                    }
                    // Back and Start still work on an empty menu. Selection needs at least one
                    // item.
                    //enter select
                    if (buttons[Input.A] && this.Count > 0)
                    {
                        this.SelectedItem.gotoAndPlay(1);
                        Sound.Play(Sounds.MenuSelect);
                        selectionMade = true;
                    }
                    if (buttons[Input.DOWN] && this.Count > 0)
                    {
                        if (menuWrapping)
                        {
                            // With four items, pressing down at index 3 wraps to 0. Without
                            // wrapping, the clamp keeps the index at 3.
                            selectedIndex = (selectedIndex + 1) % this.Count;
                        }
                        else
                        {
                            selectedIndex = MathHelper.Clamp(selectedIndex + 1, 0, this.Count - 1);
                        }
                    }
                    //up
                    if (buttons[Input.UP] && this.Count > 0)
                    {
                        selectedIndex--;
                        if (selectedIndex < 0)
                        {
                            if (menuWrapping)
                            {
                                selectedIndex = this.Count - 1;
                            }
                            else
                            {
                                selectedIndex = 0;
                            }
                        }
                    }
                    //repeat on holding down
                    currDelay = repeatDelay--;
                    // The post-decrement above sets the wait to the old repeatDelay before
                    // shrinking it. Holding a button therefore acts, then waits 6 frames, then 5,
                    // 4, 3 and 2, and after that 1 frame each time, because repeatDelay never goes
                    // below 1.
                    if (repeatDelay < 1) repeatDelay = 1;
                }
                //reset on release
                if (Input.GetPresses(buttons) == 0)
                {
                    // When GetPresses reports zero, currDelay 0 lets the next press act on its
                    // first frame, and repeatDelay restarts the slow-to-fast sequence.
                    currDelay = 0;
                    repeatDelay = INIT_REPEATDELAY;
                }
            }
            base.Update();
        }
        /// <summary>
        /// Does not call base.Render, so children are drawn only by the item loop in this method.
        /// </summary>
        public override void Render(Vector2 offs)
        {
            if (this is RaceOptionsMenu ||
                this is StartMenu ||
                this is SingleMenu ||
                this is MainMenu ||
                this is VersusMenu ||
                this is MyStatsMenu ||
                this is AddPlayerMenu) {
                SpriteBatch.Draw(TitleScreen, Vector2.Zero, Color.White);
            }
            
            // Headings and items are skipped whenever currentFrame is even, while the title
            // background above still draws. A menu left at frame 1 always draws them.
            if (currentFrame % 2 == 0) return;
            Vector2 shadowOffs = new Vector2(2, 2);
            Vector2 size = bigFont.MeasureString(text1);
            // Origin size / 2 centres each heading on its point. The black copy 2 pixels right and
            // down gives the shadow, and text2 sits 46 pixels below text1.
            SpriteBatch.DrawString(bigFont, text1, Position + offs + shadowOffs, Color.Black, 0, size / 2f, 1, SpriteEffects.None, .1f);
            SpriteBatch.DrawString(bigFont, text1, Position + offs, Color.White, 0, size / 2f, 1, SpriteEffects.None, .1f);
            Vector2 size2 = bigFont.MeasureString(text2);
            SpriteBatch.DrawString(bigFont, text2, Position + offs + shadowOffs + new Vector2(0, 46), Color.Black, 0, size2 / 2f, 1, SpriteEffects.None, .1f);
            SpriteBatch.DrawString(bigFont, text2, Position + offs + new Vector2(0, 46), Color.White, 0, size2 / 2f, 1, SpriteEffects.None, .1f);
            size += size2;
            // Items start below Position by the sum of the two heading heights divided by 1.5. For
            // example, headings 40 and 40 tall give 80 / 1.5 ≈ 53.
            Vector2 pos = new Vector2(0,(size).Y/1.5f);
            for (int i = 0; i < this.Count; i++)
            {
                MenuItem MI = this[i] as MenuItem;
                if (i == selectedIndex)
                {
                    if (selectionMade)
                    {
                        MI.Render(Position + offs + pos, Color.White);
                    }
                    else
                    {
                        Color dimColor = new Color(.5f, .5f, .75f);
                        // The selected item brightens from dim to white over flashFrame 0 to 14,
                        // then fades back over 15 to 30. At flashFrame 7 the blend is 7 / 15 ≈
                        // 0.47 of the way toward white.
                        if (flashFrame < 15)
                        {
                            MI.Render(Position + offs + pos, Color.Lerp(dimColor, Color.White, (float)flashFrame / 15f));
                        }
                        else
                        {
                            MI.Render(Position + offs + pos, Color.Lerp(Color.White, dimColor, (float)(flashFrame - 15) / 15f));
                        }
                    }
                }
                else
                {
                    // Unselected items keep their own colour, except that a white item is drawn in
                    // orange, so that only the selected item appears white.
                    if (MI.color != Color.White)
                    {
                        MI.Render(Position + offs + pos, MI.color);
                    }
                    else
                    {
                        MI.Render(Position + offs + pos, new Color(230, 165, 20));
                    }
                }
                // Only the measured height carries over to the next item, because X is reset to 0.
                // Each item is therefore spaced by its own scaled text height.
                pos += font.MeasureString(MI.text)*MenuItem.scale;
                pos.X = 0;
            }
        }
    }
}
