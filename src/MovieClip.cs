/*
 * Builds a tree of display objects in which each MovieClip is the list of its own children. Update
 * walks the tree children first, then steps the clip's own frame counter between 1 and MaxFrame,
 * either looping or stopping at the end. Render walks the tree and passes each child an offset
 * built from its parent's position. Deletion happens in two phases: ClearAll or other code sets
 * delete, and RemoveDeleted later pulls the marked clips out. MyDrawString is a shared text helper
 * with alignment, a drop shadow and optional width trimming.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Puzzwords
{
    public class MovieClip : List<MovieClip>
    {
        public virtual int MaxFrame { get { return 1; } }
        public bool justAdded;
        public MovieClip parent;

        public bool visible;
        public float x;
        public float y;
        public float rotation;

        public int currentFrame;
        public bool stopped;
        public bool delete;
        public bool loop;

        public bool fadeIn;
        public bool fadeOut;
        public EXEC_FUNC fadeFunc;
        public TimeSpan fadeTimer;

        public ColorTransform colorTransform;
        /// <summary>
        /// A new clip is visible, at frame 1 and stopped, so it only advances after play or
        /// gotoAndPlay is called.
        /// </summary>
        public MovieClip()
        {
            justAdded = true;
            currentFrame = 1;
            stop();
            visible = true;
            colorTransform = new ColorTransform(Vector4.One, Vector4.Zero);
        }

        public SpriteBatch SpriteBatch { get { return Game1.Instance.SpriteBatch; } }
        public Random Random { get { return Game1.Random; } }

        /// <summary>
        /// True when the clip sits on its last frame and is stopped. A non-looping clip reaches
        /// this state on its own once it plays past MaxFrame.
        /// </summary>
        public bool Ended { get { if (currentFrame == MaxFrame && stopped) return true; else return false; } }
        public Vector2 Position { get { return new Vector2(x, y); } set { x = value.X; y = value.Y; } }
        /// <summary>
        /// addChild and removeChild keep child.parent in step with membership. addChildAt inserts
        /// at pos and leaves parent as it is.
        /// </summary>
        public void addChild(MovieClip child) { child.parent = this; this.Add(child); }
        public void removeChild(MovieClip child) { child.parent = null; this.Remove(child); }
        public void addChildAt(MovieClip child, int pos){this.Insert(pos, child);}
        public void gotoAndPlay(int frame) { currentFrame = frame; play(); }
        public void gotoAndStop(int frame) { currentFrame = frame; }
        public virtual void stop() { stopped = true; }
        public virtual void play() { stopped = false; }

        private static Color DEFAULT_SHADOW = new Color(0, 0, 0, 192);

        /// <summary>
        /// Draws with scale one, a 2-pixel shadow in the default translucent black, and no width
        /// limit.
        /// </summary>
        public static void MyDrawString(SpriteFont font, string text, Vector2 pos, FontAlignment align, Color clr)
        {
            MyDrawString(font, text, pos, align, clr, Vector2.One, new Vector2(2, 2));
        }
        public static void MyDrawString(SpriteFont font, string text, Vector2 pos, FontAlignment align, Color clr, Vector2 scale, Vector2 shadowOffs, Vector2 maxWidth)
        {
            MyDrawString(font, text, pos, align, clr, scale, shadowOffs, maxWidth, DEFAULT_SHADOW);
        }
        /// <summary>
        /// Draws nothing at all if any non-control character is missing from the font, instead of
        /// drawing part of the string.
        /// </summary>
        public static void MyDrawString(SpriteFont font, string text, Vector2 pos, FontAlignment align, Color clr, Vector2 scale, Vector2 shadowOffs, Vector2 maxWidth, Color shadowClr)
        {
            SpriteBatch sb = Game1.Instance.SpriteBatch;
            Vector2 size = new Vector2();
            bool goodText = true;
            foreach (char c in text)
            {
                if (!char.IsControl(c) && !font.Characters.Contains(c))
                {
                    goodText = false;
                }
            }
            if (!goodText) return;
            size = font.MeasureString(text);
            // A zero maxWidth means no limit. Otherwise only maxWidth.X is used, and characters
            // come off the end one at a time until the measured width fits. That width is measured
            // without scale, so scale is not taken into account.
            if (maxWidth != Vector2.Zero)
            {
                while (size.X > maxWidth.X)
                {
                    text = text.Remove(text.Length-1, 1);
                    size = font.MeasureString(text);
                }
            }
            // The shadow is drawn first, at pos + shadowOffs, and a zero offset skips it. Each
            // alignment sets the origin: CenterWidth centres horizontally with the top at pos,
            // Center centres both ways, Left puts the top-left corner at pos, and Right puts the
            // top-right corner at pos.
            if (shadowOffs != Vector2.Zero)
            {
                switch (align)
                {
                    case FontAlignment.CenterWidth:
                        sb.DrawString(font, text, pos + shadowOffs, shadowClr, 0, new Vector2(size.X / 2f, 0f), scale, SpriteEffects.None, .1f); break;
                    case FontAlignment.Center:
                        sb.DrawString(font, text, pos + shadowOffs, shadowClr, 0, (size) / 2f, scale, SpriteEffects.None, .1f); break;
                    case FontAlignment.Left:
                        sb.DrawString(font, text, pos + shadowOffs, shadowClr, 0, Vector2.Zero, scale, SpriteEffects.None, .1f); break;
                    case FontAlignment.Right:
                        sb.DrawString(font, text, pos + shadowOffs, shadowClr, 0, new Vector2(size.X, 0f), scale, SpriteEffects.None, .1f); break;
                }
            }
            switch (align)
            {
                case FontAlignment.CenterWidth:
                    sb.DrawString(font, text, pos, clr, 0, new Vector2(size.X / 2f, 0f), scale, SpriteEffects.None, .1f); break;
                case FontAlignment.Center:
                    sb.DrawString(font, text, pos, clr, 0, (size) / 2f, scale, SpriteEffects.None, .1f); break;
                case FontAlignment.Left:
                    sb.DrawString(font, text, pos, clr, 0, Vector2.Zero, scale, SpriteEffects.None, .1f); break;
                case FontAlignment.Right:
                    sb.DrawString(font, text, pos, clr, 0, new Vector2(size.X, 0f), scale, SpriteEffects.None, .1f); break;
            }
        }
        public static void MyDrawString(SpriteFont font, string text, Vector2 pos, FontAlignment align, Color clr, Vector2 scale, Vector2 shadowOffs)
        {
            MyDrawString(font, text, pos, align, clr, scale, shadowOffs, Vector2.Zero);
        }

        public virtual void Render(Vector2 offs)
        {
            // A hidden clip hides its whole subtree. Each child is handed its parent's Position
            // plus the parent's own offs, so positions nest: the child of a clip at (100, 50) gets
            // (100, 50) when the root renders with a zero offset.
            if (!visible) { return; }
            foreach (MovieClip mc in this)
            {
                mc.Render(Position + offs);
            }
        }
        public virtual void ClearAll()
        {
            // Marks only the direct children; their own children go with them when RemoveDeleted
            // drops the parent.
            foreach (MovieClip mc in this)
            {
                mc.delete = true;
            }
        }
        public virtual void RemoveDeleted()
        {
            // Marked clips are gathered first and removed afterwards, because removing from a List
            // while a foreach walks it throws. The recursion then covers only the surviving
            // children.
            List<MovieClip> delList = new List<MovieClip>();
            foreach (MovieClip mc in this)
            {
                if (mc.delete)
                {
                    delList.Add(mc);
                }
            }
            foreach (MovieClip mc in delList)
            {
                this.Remove(mc);
            }
            foreach (MovieClip mc in this)
            {
                mc.RemoveDeleted();
            }
        }
        public virtual void Update()
        {
            // Children update even when this clip is stopped. Because Count is read on each pass,
            // children added during the loop are updated too.
            for (int i = 0; i < this.Count; i++)
            {
                this[i].Update();
            }
            if (stopped) return;
            // With MaxFrame 3 and loop off, the frames run 1, 2, 3, and then the step to 4 puts
            // the clip back at 3 and stops it. With loop on, frame 3 is followed by 1. The base
            // MaxFrame of 1 makes a playing clip stop again on its next Update.
            currentFrame++;
            if (currentFrame > MaxFrame)
            {
                if (!loop)
                {
                    currentFrame = MaxFrame;
                    stop();
                }
                else
                { currentFrame = 1; }
            }
        }
    }

}
