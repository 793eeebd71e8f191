/*
 * Plays a fixed-length animated walkthrough of the controls and scoring, frame by frame through
 * the MovieClip base class. Update pulses the colour of the continue prompt, advances a demo Piece
 * and fires its cycle and spin actions on set frames. Render picks one of three scripted scenes
 * from currentFrame. Each scene rebuilds its tiles on every draw from one reused Block, given a
 * new letter before each Render call, so the layout depends only on the frame number. The
 * exception is the explosion and popup points, which advance as they are drawn. A small
 * ColorTransform struct sits alongside.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml.Serialization;

namespace Puzzwords
{
    /// <summary>
    /// Pairs a per-channel multiplier with an additive offset as four-component vectors; the
    /// constructor stores both as given.
    /// </summary>
    public struct ColorTransform
    {
        public Vector4 multiplier, offset;

        public ColorTransform(Vector4 mult, Vector4 offs)
        {
            offset = offs;
            multiplier = mult;
        }
    }

    /// <summary>
    /// Teaches users how the system works...
    /// </summary>
    public class Tutorial : MovieClip
    {
        private SpriteFont font, bigFont;
        private Texture2D bg, controls;
        private ExplosionSmall explode;
        private List<PopupPoints> points;

        /// <summary>
        /// Demo piece for the second scene; it stays null until Update reaches frame 221, so
        /// RenderPart2 relies on Update having run for that frame before it draws.
        /// </summary>
        private Piece piece;
        private Texture2D tut_spin, tut_cycle;

        /// <summary>
        /// flashFrame counts 0 to 30 and wraps, driving contClr, the pulsing colour of the continue
        /// prompt that every scene draws.
        /// </summary>
        private int flashFrame;
        private Color contClr;

        public Tutorial()
        {
            tut_cycle = Game1.Instance.Content.Load<Texture2D>("graphics/ui_tutorial_cycle");
            tut_spin = Game1.Instance.Content.Load<Texture2D>("graphics/ui_tutorial_spin");
            font = Game1.Instance.Content.Load<SpriteFont>("fonts/Arial");
            bigFont = Game1.Instance.Content.Load<SpriteFont>("fonts/BigArial");
            bg = Game1.Instance.Content.Load<Texture2D>("graphics/ui_puzzFrame_center");
            controls = Game1.Instance.Content.Load<Texture2D>("graphics/ui_tutorial_move");
            stopped = false;
            contClr = Color.White;
            // The explosion and popups are built once here and then stepped by RenderPart3 itself,
            // so they advance once per draw during the final sequence. The popup positions match
            // the five tiles animated from genFrame 488: K and W in the left column, and the P
            // tiles at (660,500), (696,500) and (696,464).
            explode = new ExplosionSmall(new Vector2(664, 466));
            points = new List<PopupPoints>();
            points.Add(new PopupPoints(5, new Vector2(624, 464)));
            points.Add(new PopupPoints(04, new Vector2(624, 500)));
            points.Add(new PopupPoints(3, new Vector2(660, 500)));
            points.Add(new PopupPoints(03, new Vector2(696, 500)));
            points.Add(new PopupPoints(3, new Vector2(696, 464)));
        }

        /// <summary>
        /// Total length in frames; the last scene stops drawing its title after genFrame 560
        /// (currentFrame 820), leaving only the continue prompt until this limit.
        /// </summary>
        public override int MaxFrame { get { return 835; } }

        public override void Render(Vector2 offs)
        {
            // The frame texture is tinted red every frame before the scene is drawn over it.
            SpriteBatch.Draw(bg, Vector2.Zero, new Color(222, 0, 0));

            // Frames 0 to 220 show the drop controls, 221 to 480 the cycle and spin demo, and
            // later frames the scoring demo; the boundaries line up with the piece events in
            // Update.
            if (currentFrame <= 220)
            {
                RenderPart1(offs);
            }
            else if (currentFrame <= 480)
            {
                RenderPart2(offs);
            }
            else
            {
                RenderPart3(offs);
            }
        }

        public override void Update()
        {
            // Of the 31 values, the first 15 blend from a pale blue toward white and the rest
            // blend back, e.g. flashFrame 22 gives a blend of 7/15 from white toward the blue.
            flashFrame++;
            if (flashFrame > 30) { flashFrame = 0; }
            Color start = new Color(0.5f, 0.5f, 0.75f, 1f);
            if (flashFrame < 15)
            {
                contClr = Color.Lerp(start, Color.White, (float)flashFrame / 15f);
            }
            else
            {
                contClr = Color.Lerp(Color.White, start, (float)(flashFrame - 15) / 15f);
            }
            // The piece advances before base.Update, while the event checks below read
            // currentFrame as it stands after base.Update.
            if (piece != null) { piece.Update(); }

            base.Update();

            switch (currentFrame)
            {
                // 221 is the first frame of the second scene; the piece is moved at 345, the same
                // frame at which RenderPart2 switches from the cycling text to the rotating text.
                case 221:
                    piece = new Piece(null);
                    piece.x = 530;
                    piece.y = 390;
                    break;
                case 345:
                    piece.x = 625;
                    piece.y = 490;
                    break;
            }

            // Three cycles and then three spins, each 30 frames apart; all of them need piece,
            // which exists from frame 221 onward.
            if (currentFrame == 240 || currentFrame == 270 || currentFrame == 300)
            {
                piece.CyclePieces(null);
            }
            if (currentFrame == 365 || currentFrame == 395 || currentFrame == 425)
            {
                piece.SpinPiece((Puzzle)null);
            }
        }

        /// <summary>
        /// Reads piece without a null check, so it must only be called once Update has created it;
        /// the instruction pair and picture change at 345.
        /// </summary>
        public void RenderPart2(Vector2 offs)
        {
            MyDrawString(bigFont, "HOW TO PLAY", new Vector2(520, 135), FontAlignment.Left, Color.White, new Vector2(0.7f, 0.8f), Vector2.One * 2);
            MyDrawString(font, "- C o n t i n u e -", new Vector2(564, 570), FontAlignment.Left, contClr);
            piece.Render(Vector2.Zero);
            if (currentFrame < 345)
            {
                MyDrawString(font, "Cycle letters using", new Vector2(640, 190), FontAlignment.CenterWidth, Color.White, new Vector2(0.9f, 1f), Vector2.One * 2);
                MyDrawString(font, "A/B buttons", new Vector2(640, 215), FontAlignment.CenterWidth, Color.White, new Vector2(0.9f, 1f), Vector2.One * 2);
                SpriteBatch.Draw(tut_cycle, new Vector2(460, 300), Color.White);
            }
            else
            {
                MyDrawString(font, "Rotate letters using", new Vector2(640, 190), FontAlignment.CenterWidth, Color.White, new Vector2(0.9f, 1f), Vector2.One * 2);
                MyDrawString(font, "L/R Triggers/Bumpers", new Vector2(640, 215), FontAlignment.CenterWidth, Color.White, new Vector2(0.9f, 1f), Vector2.One * 2);
                SpriteBatch.Draw(tut_spin, new Vector2(485, 260), Color.White);
            }
        }

        public void RenderPart3(Vector2 offs)
        {
            // Since this scene starts after currentFrame 480, genFrame begins at 221 and reaches
            // 575 at MaxFrame.
            int genFrame = currentFrame - 260;

            MyDrawString(font, "- C o n t i n u e -", new Vector2(564, 570), FontAlignment.Left, contClr);
            if (genFrame >= 550)
            {
                if (genFrame <= 560)
                {
                    // Over ten frames the title slides from y 135 up to 70, the reverse of its
                    // entry in RenderPart1, e.g. genFrame 555 puts it at y 102.5.
                    Vector2 titlePos = Vector2.Lerp(new Vector2(520, 135), new Vector2(520, 70), MathHelper.Clamp((float)(genFrame - 550) / 10f, 0, 1));
                    MyDrawString(bigFont, "HOW TO PLAY", titlePos, FontAlignment.Left, Color.White, new Vector2(0.7f, 0.8f), Vector2.One * 2);
                }
                return;
            }

            MyDrawString(bigFont, "HOW TO PLAY", new Vector2(520, 135), FontAlignment.Left, Color.White, new Vector2(0.7f, 0.8f), Vector2.One * 2, Vector2.Zero);

            // One Block is reused for every tile: Init sets its letter before each Render.
            // currentFrame is reassigned only at chosen points, so the order of these assignments
            // decides which tiles are drawn with the same animation frame.
            Block block = new Block('P');

            // Stages are tested from the latest threshold down and each returns after drawing, so
            // one layout is drawn per call. genFrame 221..339 falls through to the final layout
            // and 340..374 to the stage after this block.
            if (genFrame >= 310)
            {
                if (genFrame >= 360)
                {
                    MyDrawString(font, "A bomb is awarded when a", new Vector2(518, 190), FontAlignment.Left, Color.White);
                    MyDrawString(font, "4-5 letter word is formed.", new Vector2(526, 212), FontAlignment.Left, Color.White);
                }
                else
                {
                    MyDrawString(font, "Spell longer words to earn", new Vector2(522, 190), FontAlignment.Left, Color.White);
                    MyDrawString(font, "higher scores!", new Vector2(574, 212), FontAlignment.Left, Color.White);
                    MyDrawString(font, "(up to 5 letters)", new Vector2(588, 234), FontAlignment.Left, Color.White, new Vector2(0.8f, 0.9f), Vector2.One * 2);
                }

                // From genFrame 488, K, W and the P tiles in the first two columns share the frame
                // genFrame-487; it is reset to 1 when x reaches 2, so the tallest column stays
                // still.
                if (genFrame >= 488)
                {
                    block.currentFrame = genFrame - 487;
                    block.Init('K');
                    block.Render(new Vector2(624, 464));
                    block.Init('W');
                    block.Render(new Vector2(624, 500));
                    block.Init('P');

                    for (int x = 0; x < 3; x++)
                    {
                        if (x == 2) { block.currentFrame = 1; }
                        for (int y = x; y >= 0; y--)
                        {
                            block.Render(new Vector2(660 + x * 36, 500 - y * 36));
                        }
                    }

                    // The explosion is stepped and drawn until it reports stopped; the popups play
                    // only for genFrame 514 to 539.
                    if (!explode.stopped)
                    {
                        explode.Update();
                        explode.Render(Vector2.Zero);
                    }

                    if (genFrame >= 514 && genFrame < 540)
                    {
                        foreach (PopupPoints popup in points)
                        {
                            popup.Update();
                            popup.Render(Vector2.Zero);
                        }
                    }
                    return;
                }

                // genFrame 475..487: the '1' tile rests at (660,464) and plays its own frames from
                // 1, while the staircase is held at frame 1.
                if (genFrame >= 475)
                {
                    block.Init('K');
                    block.Render(new Vector2(624, 464));
                    block.Init('W');
                    block.Render(new Vector2(624, 500));
                    block.currentFrame = genFrame - 474;
                    block.Init('1');
                    block.Render(new Vector2(660, 464));
                    block.currentFrame = 1;
                    block.Init('P');

                    for (int x = 0; x < 3; x++)
                    {
                        for (int y = x; y >= 0; y--)
                        {
                            block.Render(new Vector2(660 + x * 36, 500 - y * 36));
                        }
                    }
                    return;
                }

                // genFrame 385..474: the '1' tile falls 18 px every ten frames from y 320, e.g. at
                // genFrame 474 the step is 8 and y is 464, directly on the P at (660,500).
                if (genFrame >= 385)
                {
                    block.Init('K');
                    block.Render(new Vector2(624, 464));
                    block.Init('W');
                    block.Render(new Vector2(624, 500));
                    int frame = (genFrame - 385) / 10;
                    block.Init('1');
                    block.Render(new Vector2(660, 320 + frame * 18));
                    block.Init('P');

                    for (int x = 0; x < 3; x++)
                    {
                        for (int y = x; y >= 0; y--)
                        {
                            block.Render(new Vector2(660 + x * 36, 500 - y * 36));
                        }
                    }
                    return;
                }
            }
            else
            {
                MyDrawString(font, "Spell longer words to earn", new Vector2(522, 190), FontAlignment.Left, Color.White);
                MyDrawString(font, "higher scores!", new Vector2(574, 212), FontAlignment.Left, Color.White);
                MyDrawString(font, "(up to 5 letters)", new Vector2(588, 234), FontAlignment.Left, Color.White, new Vector2(0.8f, 0.9f), Vector2.One * 2);
            }

            // genFrame 375..384: K and W drop one row. The lower tile (i = 1) is one step ahead,
            // and the offsets 2.5, 7.5, 15, 25 and then 36 accelerate to a full 36 px row, e.g.
            // subFrm 2 puts K at +7.5 and W at +15.
            if (genFrame >= 375)
            {
                int subFrm = (genFrame - 375);
                for (int i = 0; i < 2; i++)
                {
                    switch (i)
                    {
                        case 0:
                            block.Init('K');
                            break;
                        case 1:
                            block.Init('W');
                            break;
                    }
                    Vector2 offset = Vector2.Zero;
                    switch (subFrm + i - 1)
                    {
                        case -1: case 0:
                            offset = new Vector2(0, 2.5f);
                            break;
                        case 1:
                            offset = new Vector2(0, 7.5f);
                            break;
                        case 2:
                            offset = new Vector2(0, 15);
                            break;
                        case 3:
                            offset = new Vector2(0, 25);
                            break;
                        default:
                            offset = new Vector2(0, 36);
                            break;
                    }
                    block.Render(new Vector2(624, 428 + (i * 36)) + offset);
                }
                block.Init('P');

                for (int x = 0; x < 3; x++)
                {
                    for (int y = x; y >= 0; y--)
                    {
                        block.Render(new Vector2(660 + x * 36, 500 - y * 36));
                    }
                }
                return;
            }

            // genFrame 340..374: K, W and C are landed in the left column. C, A, K and E run
            // diagonally from (624,500) up to (732,392). currentFrame is set to genFrame-339 while
            // C is drawn and is only reset to 1 before the staircase, so all four are drawn with
            // that frame.
            if (genFrame >= 340)
            {
                for (int i = 0; i < 3; i++)
                {
                    switch (i)
                    {
                        case 0:
                            block.Init('K');
                            break;
                        case 1:
                            block.Init('W');
                            break;
                        case 2:
                            block.currentFrame = genFrame - 339;
                            block.Init('C');
                            break;
                    }
                    Vector2 offset = 10f * new Vector2(0, 18);
                    block.Render(new Vector2(624, 248 + (i * 36)) + offset);
                }
                block.Init('A');
                block.Render(new Vector2(660, 464));
                block.Init('K');
                block.Render(new Vector2(696, 428));
                block.Init('E');
                block.Render(new Vector2(732, 392));
                block.currentFrame = 1;
                block.Init('P');

                for (int x = 0; x < 3; x++)
                {
                    for (int y = x; y >= 0; y--)
                    {
                        block.Render(new Vector2(660 + x * 36, 500 - y * 36));
                    }
                }
                return;
            }

            // genFrame 221..339: K, W and C fall as a column, 18 px every ten frames, shifted 36
            // px right while the step is under 3. Integer division truncates toward zero, so
            // genFrame 221..239 all give step 0. From genFrame 330 the step is 10, and the column
            // rests at y 428, 464 and 500.
            for (int i = 0; i < 3; i++)
            {
                switch (i)
                {
                    case 0:
                        block.Init('K');
                        break;
                    case 1:
                        block.Init('W');
                        break;
                    case 2:
                        block.Init('C');
                        break;
                }

                int frame = (genFrame - 230) / 10;
                Vector2 offset = (float)frame * new Vector2(0f, 18);
                if (frame < 3)
                {
                    offset.X += 36f;
                }
                block.Render(new Vector2(624, 248 + (i * 36)) + offset);
            }
            block.Init('A');
            block.Render(new Vector2(660, 464));
            block.Init('K');
            block.Render(new Vector2(696, 428));
            block.Init('E');
            block.Render(new Vector2(732, 392));
            block.Init('P');

            // Each x gives a column of x+1 P tiles rising from y 500, six in all, forming the
            // staircase that the letters land on.
            for (int x = 0; x < 3; x++)
            {
                for (int y = x; y >= 0; y--)
                {
                    block.Render(new Vector2(660 + x * 36, 500 - y * 36));
                }
            }
        }

        public void RenderPart1(Vector2 offs)
        {
            // Repeats the bound already checked in Render, so calling this after frame 220 draws
            // nothing.
            if (currentFrame <= 220)
            {
                Block block = new Block('P');
                // The title slides down from y 70 to 135 over the first ten frames, e.g. frame 5
                // gives y 102.5.
                Vector2 titlePos = Vector2.Lerp(new Vector2(520, 70), new Vector2(520, 135), MathHelper.Clamp(currentFrame / 10f, 0, 1));
                MyDrawString(bigFont, "HOW TO PLAY", titlePos, FontAlignment.Left, Color.White, new Vector2(0.7f, 0.8f), Vector2.One * 2);
                if (currentFrame >= 20)
                {
                    MyDrawString(font, "Drop the blocks to spell words!", new Vector2(515, 192), FontAlignment.Left, Color.White, new Vector2(0.9f, 1f), Vector2.One * 2);
                }

                if (currentFrame > 50)
                {
                    SpriteBatch.Draw(controls, new Vector2(500, 265), Color.White);
                }

                if (currentFrame >= 185)
                {
                    for (int i = 0; i < 2; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                block.currentFrame = 1;
                                block.Init('A');
                                break;
                            case 1:
                                block.currentFrame = 1;
                                block.Init('K');
                                break;
                        }
                        // Same one-row drop as in RenderPart3, with K (i = 1) one step ahead of A;
                        // both end 36 px lower, at y 464 and 500.
                        int subFrm = currentFrame - 185;
                        Vector2 offset = Vector2.Zero;
                        switch (subFrm + i - 1)
                        {
                            case -1: case 0:
                                offset = new Vector2(0, 2.5f);
                                break;
                            case 1:
                                offset = new Vector2(0, 7.5f);
                                break;
                            case 2:
                                offset = new Vector2(0, 15);
                                break;
                            case 3:
                                offset = new Vector2(0, 25);
                                break;
                            default:
                                offset = new Vector2(0, 36);
                                break;
                        }
                        block.Render(new Vector2(696, (428 + i * 36)) + offset);
                    }
                }
                else if (currentFrame >= 160)
                {
                    block.currentFrame = currentFrame - 159;
                    block.Init('P');
                    block.Render(new Vector2(660, 500));
                    for (int i = 0; i < 3; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                block.currentFrame = 1;
                                block.Init('A');
                                break;
                            case 1:
                                block.currentFrame = 1;
                                block.Init('K');
                                break;
                            case 2:
                                block.currentFrame = currentFrame - 159;
                                block.Init('I');
                                break;
                        }
                        Vector2 offset = 10 * new Vector2(0, 18);
                        block.Render(new Vector2(696, 248 + (i * 36)) + offset);
                    }
                    block.Init('E');
                    block.Render(new Vector2(732, 500));
                }
                else if (currentFrame >= 50 && currentFrame < 160)
                {
                    block.Init('P');
                    block.Render(new Vector2(660, 500));
                    for (int i = 0; i < 3; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                block.Init('A');
                                break;
                            case 1:
                                block.Init('K');
                                break;
                            case 2:
                                block.Init('I');
                                break;
                        }
                        // The column steps 18 px every ten frames and stops at step 10, e.g. frame
                        // 90 gives step 4 and a 72 px offset; at step 3 or less it is also drawn
                        // 36 px left, above the P column.
                        int frame = (currentFrame - 50) / 10;
                        if (frame >= 10) { frame = 10; }
                        Vector2 offset = (float)frame * new Vector2(0f, 18);
                        if (frame <= 3)
                        {
                            offset.X -= 36f;
                        }
                        block.Render(new Vector2(696, 248 + (i * 36)) + offset);
                    }
                    block.Init('E');
                    block.Render(new Vector2(732, 500));
                }

                // Drawn last in this scene, in the pulsing colour set by Update.
                MyDrawString(font, "- C o n t i n u e -", new Vector2(564, 570), FontAlignment.Left, contClr);
            }
        }
    }
}
