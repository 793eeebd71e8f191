/*
 * Draws letter tiles. BlockGold and BlockReg each have a static Render(Block, Vector2) that
 * derives a tint from the block's currentFrame, draws the tile through Game1.Instance.tintEffect,
 * then writes the letter and its point value on top. Fonts and textures load lazily on first use
 * into static fields shared by all blocks. Render expects the shared SpriteBatch to be begun
 * already: it ends it, begins again with the tint effect for the tile, then begins once more
 * without an effect for the text, so the caller gets back a begun, effect-free batch.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Puzzwords
{
    /// <summary>
    /// Gold tile: one shared texture, with a text colour and tint that shimmer while currentFrame
    /// is 1 and burn from orange to red on other frames.
    /// </summary>
    public class BlockGold
    {
        public static Texture2D bitmap;
        static Vector2 LetterOrigin = new Vector2(14, 3);
        static Vector2 ValueOrigin = new Vector2(27, 17);

        private static SpriteFont blockFont;
        /// <summary>
        /// Read on every call rather than cached, so a change to Game1.bigLetters takes effect on
        /// the next draw.
        /// </summary>
        public static SpriteFont BlockFont
        {
            get
            {
                if (Game1.bigLetters) return Block.BigFont;
                return Block.RegFont;
            }
        }
        private static SpriteFont valueFont;
        public static SpriteFont ValueFont
        {
            get
            {
                // Loaded on first access; later calls and all gold tiles reuse the same font.
                if (valueFont == null)
                {
                    valueFont = Game1.Instance.Content.Load<SpriteFont>("fonts/valueFont");
                }
                return valueFont;
            }
        }

        public static Texture2D Bitmap
        {
            get
            {
                if (bitmap == null)
                {
                    bitmap = Game1.Instance.Content.Load<Texture2D>("graphics/gold");
                }
                return bitmap;
            }
        }

        /// <summary>
        /// Static, so all gold tiles share it and shimmer in step; Render only reads it.
        /// </summary>
        public static int goldFrame = 0;

        public static void Render(Block parent, Vector2 position)
        {
            var sb = Game1.Instance.SpriteBatch;
            var Letter = parent.Letter;
            var value = parent.value;
            var updateFrame = parent.currentFrame;

            Vector2 scale = Vector2.One;

            Vector4 tintMult = Vector4.One;
            Vector4 tintOffset = Vector4.Zero;
            int vx = (int)position.X;
            int vy = (int)position.Y;

            Color color;
            int textOffsetX = 0;
            int textOffsetY = 0;

            Effect effect = Game1.Instance.tintEffect;

            if (updateFrame == 1)
            {
                color = new Color(64, 32, 0);
                Vector4 minOffsetColor = new Vector4(0.2f, 0.2f, 0f, 0f);
                Vector4 maxOffsetColor = new Vector4(0f, 0f, -0.25f, 0f);
                // Maps cos(goldFrame / 15) from [-1,1] to [0,1]. goldFrame 0 gives 1, an offset of
                // (0,0,-0.25,0); near 47 it gives 0, an offset of (0.2,0.2,0,0); one full cycle
                // takes about 94 steps (2π × 15).
                float lerpOffset = (((float)Math.Cos(goldFrame / 15f) + 1f) / 2f);
                tintOffset = Vector4.Lerp(minOffsetColor, maxOffsetColor, lerpOffset);
            }
            else
            {
                // From frame 2 to frame 12 the text goes from orange to red, the blue multiplier
                // falls from 1 to 0.6 and the offset moves toward (0.2,0,0,0); frame 7 gives
                // multiplier (1,1,0.8,1) and offset (0.225,0.125,0.125,0).
                color = Color.Lerp(new Color(255, 128, 0, 255), Color.Red, ((float)updateFrame - 2f) / 10f);
                Vector4 maxMult = new Vector4(1f, 1f, 1f, 1f);
                Vector4 maxOffsetMult = new Vector4(1f, 1f, 0.6f, 1f);
                Vector4 maxOffset = new Vector4(0.25f, 0.25f, 0.25f, 0f);
                Vector4 maxOffsetColor = new Vector4(0.2f, 0f, 0f, 0f);
                // Clamped, so frame 0, which also lands in this branch, uses the starting tint,
                // and frames past 12 keep the final one.
                float lerpMult = (MathHelper.Clamp((((float)updateFrame) - 2f) / 10f, 0f, 1f));
                tintMult = Vector4.Lerp(maxMult, maxOffsetMult, lerpMult);
                tintOffset = Vector4.Lerp(maxOffset, maxOffsetColor, lerpMult);
            }
            // The parameters are set between End and Begin so that this batch, flushed at its own
            // End, uses this block's values; tintMult scales the block's colorTransform multiplier
            // and tintOffset adds to its offset.
            sb.End();
            effect.Parameters["Multiplier"].SetValue(tintMult * parent.colorTransform.multiplier);
            effect.Parameters["Offset"].SetValue(tintOffset + parent.colorTransform.offset);
            sb.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, effect);


            // Drawing at position plus half the size, with the centre as origin, keeps the
            // top-left corner at position while any scaling happens about the centre.
            Vector2 origin = new Vector2(Bitmap.Width, Bitmap.Height) / 2f;
            sb.Draw(Bitmap, position + origin,
                        new Rectangle(0, 0, bitmap.Width, bitmap.Height), Color.White, 0f, origin, scale, SpriteEffects.None, 0.1f);

            // Restarted without the effect so the text is not tinted; this is also the state
            // handed back to the caller.
            Game1.Instance.SpriteBatch.End();
            Game1.Instance.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            // textOffsetX and textOffsetY are always zero; the text sits at fixed points inside the
            // tile.
            Vector2 textPos = new Vector2((float)(textOffsetX + vx), (float)(textOffsetY + vy)) + LetterOrigin;
            Vector2 textSize = BlockFont.MeasureString(Letter.ToString());
            if (Game1.bigLetters)
            {
                textPos.Y -= 1;
            }
            // Centred horizontally on LetterOrigin by subtracting half the measured width; unlike
            // BlockReg, the text colour here does not use colorTransform.
            Game1.Instance.SpriteBatch.DrawString(BlockFont, Letter.ToString(), new Vector2(textPos.X - textSize.X / 2f, textPos.Y), color);

            textPos = new Vector2((float)(textOffsetX + vx), (float)(textOffsetY + vy)) + ValueOrigin;
            textSize = ValueFont.MeasureString(value.ToString());
            sb.DrawString(ValueFont, value.ToString(), new Vector2(textPos.X - textSize.X / 2f, textPos.Y), color);
        }
    }

    /// <summary>
    /// Regular tile: the texture is chosen by point value, tint and colour heat up from frame 2,
    /// and from frame 26 the tile shrinks to nothing with its text hidden.
    /// </summary>
    public class BlockReg
    {
        public static Texture2D[] bitmaps;
        static Vector2 LetterOrigin = new Vector2(14, 3);
        static Vector2 ValueOrigin = new Vector2(27, 17);

        private static SpriteFont blockFont;
        public static SpriteFont BlockFont 
        { 
            get 
            {
                if (Game1.bigLetters) return Block.BigFont;
                return Block.RegFont;
            }
        }
        private static SpriteFont valueFont;
        public static SpriteFont ValueFont
        {
            get
            {
                if (valueFont == null)
                {
                    valueFont = Game1.Instance.Content.Load<SpriteFont>("fonts/valueFont");
                }
                return valueFont;
            }
        }

        public static Texture2D[] Bitmaps
        {
            get
            {
                if (bitmaps == null)
                {
                    // Slots 0–5 hold values 1–6, slot 6 holds value 8 and slot 7 holds value 10.
                    bitmaps = new Texture2D[8];
                    bitmaps[0] = Game1.Instance.Content.Load<Texture2D>("graphics/tile_1");
                    bitmaps[1] = Game1.Instance.Content.Load<Texture2D>("graphics/tile_2");
                    bitmaps[2] = Game1.Instance.Content.Load<Texture2D>("graphics/tile_3");
                    bitmaps[3] = Game1.Instance.Content.Load<Texture2D>("graphics/tile_4");
                    bitmaps[4] = Game1.Instance.Content.Load<Texture2D>("graphics/tile_5");
                    bitmaps[5] = Game1.Instance.Content.Load<Texture2D>("graphics/tile_6");
                    bitmaps[6] = Game1.Instance.Content.Load<Texture2D>("graphics/tile_8");
                    bitmaps[7] = Game1.Instance.Content.Load<Texture2D>("graphics/tile_10");
                }
                return bitmaps;
            }
        }

        public static void Render(Block parent, Vector2 position)
        {
            var sb = Game1.Instance.SpriteBatch;
            var Letter = parent.Letter;
            var value = parent.value;
            var updateFrame = parent.currentFrame;

            Vector2 scale = Vector2.One;

            Vector4 tintMult = Vector4.One;
            Vector4 tintOffset = Vector4.Zero;
            int vx = (int)position.X;
            int vy = (int)position.Y;
            
            Color color = Color.Black;
            int textOffsetX = 0;
            int textOffsetY = 0;
            
            Effect effect = Game1.Instance.tintEffect;

            int index;
            // Maps point value to a slot: 3 → 2, 8 → 6, and 7, 9, 10 or any other value above 6 →
            // 7 (tile_10). A value of 0 or below gives a negative index, and Bitmaps[index] throws
            // IndexOutOfRangeException.
            if (value <= 6)
            {
                index = value - 1;
            }
            else if (value == 8)
            {
                index = 6;
            }
            else
            {
                index = 7;
            }
            Texture2D bitmap = Bitmaps[index];
            // The same heat-up as the gold tile, spread over 12 frames: frame 8 gives amount 0.5,
            // multiplier (1,1,0.8,1) and offset (0.225,0.125,0.125,0). Frames 0 and 1 keep black
            // text and no tint.
            if (updateFrame >= 2)
            {
                color = Color.Lerp(new Color(255, 128, 0, 255), Color.Red, ((float)updateFrame - 2f) / (14f - 2f));
                Vector4 maxMult = new Vector4(1f, 1f, 1f, 1f);
                Vector4 maxOffsetMult = new Vector4(1f, 1f, 0.6f, 1f);
                Vector4 maxOffset = new Vector4(0.25f, 0.25f, 0.25f, 0f);
                Vector4 maxOffsetColor = new Vector4(0.2f, 0f, 0f, 0f);
                float lerpMult = (MathHelper.Clamp((((float)updateFrame) - 2f) / 12f, 0f, 1f));
                tintMult = Vector4.Lerp(maxMult, maxOffsetMult, lerpMult);
                tintOffset = Vector4.Lerp(maxOffset, maxOffsetColor, lerpMult);
            }

            // Shrinks about the centre over 8 frames: frame 30 gives scale 0.5, and frame 34
            // onward gives 0.
            if (updateFrame >= 26)
            {
                Vector2 maxScale = new Vector2(1f, 1f);
                Vector2 minScale = new Vector2(0f, 0f);
                float lerping = MathHelper.Clamp((((float)updateFrame) - 26f) / 8f, 0f, 1f);
                scale = Vector2.Lerp(maxScale, minScale, lerping);
            }

            sb.End();
            effect.Parameters["Multiplier"].SetValue(tintMult * parent.colorTransform.multiplier);
            effect.Parameters["Offset"].SetValue(tintOffset + parent.colorTransform.offset);
            sb.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, effect);
            Vector2 origin = new Vector2(bitmap.Width, bitmap.Height) / 2f;
            sb.Draw(bitmap, position + origin,
                        new Rectangle(0, 0, bitmap.Width, bitmap.Height), Color.White, 0f, origin, scale, SpriteEffects.None, 0.1f);
            Game1.Instance.SpriteBatch.End();
            Game1.Instance.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            // Text is drawn only at full size. That holds through frame 26, where the shrink
            // amount is still 0, and the text disappears once shrinking starts.
            if (scale == Vector2.One)
            {
                Vector2 textPos = new Vector2((float)(textOffsetX + vx), (float)(textOffsetY + vy)) + LetterOrigin;
                Vector2 textSize = BlockFont.MeasureString(Letter.ToString());
                if (Game1.bigLetters)
                {
                    textPos.Y -= 1;
                }
                // The colour is scaled by colorTransform.multiplier so the letters fade with the
                // tile, but colorTransform.offset is not applied to them.
                Game1.Instance.SpriteBatch.DrawString(BlockFont, Letter.ToString(), new Vector2(textPos.X - textSize.X / 2f, textPos.Y), new Color(color.ToVector4() * parent.colorTransform.multiplier));
                
                textPos = new Vector2((float)(textOffsetX + vx), (float)(textOffsetY + vy)) + ValueOrigin;
                textSize = ValueFont.MeasureString(value.ToString());
                sb.DrawString(ValueFont, value.ToString(), new Vector2(textPos.X - textSize.X / 2f, textPos.Y), new Color(color.ToVector4() * parent.colorTransform.multiplier));
            }
        }
    }
}
