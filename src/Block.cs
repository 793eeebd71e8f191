/*
 * Block is one letter tile drawn as a MovieClip. It holds a letter, a score value and a life
 * count, and it derives its grid cell from its pixel coordinates using Puzzle.BLOCKSIZE. Letters
 * '1' and '2' mark a bomb, and a life above 1 marks a gold block. Update spawns debris and hides a
 * gold block when its animation reaches frame 31, then runs the base MovieClip update. Render
 * draws the bomb, gold or regular sprite, in that order of priority, and the fonts are loaded once
 * into static fields.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Puzzwords
{
    public class Block : MovieClip
    {
        // Upper left position in terms of pixel positions
        public int px
        {
            // The cell index is floored from the pixel position, so a block between cells reports
            // the cell holding its top or left edge; with a block size of 32, x = 70 gives px 2.
            get { return (int)Math.Floor(x / BLOCKSIZE); }
            // Writing a cell index stores whole-cell pixels, so a block set this way sits exactly
            // on the grid.
            set { x = value * BLOCKSIZE; }
        }
        public int py
        {
            get { return (int)Math.Floor(y / BLOCKSIZE); }
            set { y = value * BLOCKSIZE; }
        }
        public int ID
        {
            // The ID is recomputed from the current cell on every read, so it changes as the block
            // moves.
            get { return Puzzle.GetID(px, py); }
        }

        public int BLOCKSIZE
        {
            get { return Puzzle.BLOCKSIZE; }
        }

        public int life = 1; //How many normal pushes will dissipate block
        public int value = 1; //Score value
        public char Letter = ' ';

        // Constructors
        public Block() { }
        public Block(char chr)
        {
            this.Letter = chr;
            // Unlike Init, these constructors leave life at its default and keep CharValue's
            // result for any character, which is 1 for '1' or '2'.
            this.value = Block.CharValue(this.Letter);
        }
        public Block(Vector2 pos, char chr)
        {
            this.Position = pos;
            this.Letter = chr;
            this.value = Block.CharValue(this.Letter);
        }

        public bool isBomb
        {
            get
            {
                return this.Letter == '1' || this.Letter == '2';
            }
        }

        public bool isGold
        {
            get
            {
                // Within this class, life rises above 1 only through CopyBlock or a direct write
                // to the public field.
                return this.life > 1;
            }
        }

        public override int MaxFrame
        {
            get
            {
                // Bombs play a 40-frame animation and other blocks play 35, so the gold trigger at
                // frame 31 falls inside the regular range.
                if (isBomb) { return 40; }
                return 35;
            }
        }

        /*
         * Font Handling & Variables
         */
        public bool didGrav; // Flag for dropping from gravity (so doesn't restart dissipation animation)
        public float gravSpeed;
        public static Texture2D bitmaps;
        private static SpriteFont regFont_;
        private static SpriteFont bigFont_;
        public bool exploded; // Flag if this block has already exploded (PSECIAL CASE)

        // Normal font
        public static SpriteFont RegFont
        {
            get
            {
                // Cache normal blocks and 1-letter fonts
                if (regFont_ == null)
                {
                    regFont_ = Game1.Instance.Content.Load<SpriteFont>("fonts/blockFont");
                }
                return regFont_;
            }
        }

        // Big font
        public static SpriteFont BigFont
        {
            get
            {
                // Cache oversized fonts for more letter blocks
                if (bigFont_ == null)
                {
                    bigFont_ = Game1.Instance.Content.Load<SpriteFont>("fonts/bigBlockFont");
                }
                return bigFont_;
            }
        }
        

       /**
        * Determine Letter point value
        */
        public static int CharValue(char chr)
        {
            // Any character not listed, such as a digit, a space or a lowercase letter, scores the
            // default 1; for example 'Q' scores 10 and 'D' scores 2.
            int value = 1;
            switch (chr)
            {
                case 'A':
                case 'E':
                case 'I':
                case 'O':
                case 'U':
                case 'L':
                case 'N':
                case 'R':
                case 'S':
                case 'T':
                    value = 1;
                    break;
                case 'D':
                case 'G':
                    value = 2;
                    break;
                case 'B':
                case 'C':
                case 'M':
                case 'P':
                    value = 3;
                    break;
                case 'F':
                case 'H':
                case 'V':
                case 'W':
                case 'Y':
                    value = 4;
                    break;
                case 'K':
                    value = 5;
                    break;
                case 'J':
                case 'X':
                    value = 8;
                    break;
                case 'Q':
                case 'Z':
                    value = 10;
                    break;
            }
            return value;
        }

        /* 
         * Initialize the block with a given letter
         */
        public void Init(char c)
        {
            this.Letter = c;
            this.value = Block.CharValue(this.Letter);
            this.life = 1;
            // Bomb letters score nothing, and resetting life also clears gold status when a block
            // is reused.
            if (Letter == '1' || Letter == '2')
            {
                value = 0;
            }
        }
        /* 
         * Initalize the block by copying a given block
         */
        public void CopyBlock(Block block)
        {
            // Only life, letter and value move between blocks; position, visibility and animation
            // state stay with the receiving block, which lets Piece shuffle letters among blocks
            // that keep their slots.
            life = block.life;
            Letter = block.Letter;
            value = block.value;
        }

        public override void Update()
        {
            // Exxplode Gold Debris
            if (this.isGold && this.currentFrame == 31)
            {
                Sound.Play(Sounds.GoldDebris);
                for (int i = 0; i < 6; i++)
                {
                    // Debris goes to the parent rather than to this block, because Render here
                    // draws only this block's own sprite and stops drawing once the block is
                    // hidden.
                    parent.addChild(new GoldDebris(i, this.Position + new Vector2(4f, 4f)));
                }
                this.visible = false;
            }

            // Always call updates
            base.Update();

        }

        // Render the block
        public override void Render(Vector2 offset)
        {
            // Don't render if invisible
            if (!visible) { return; }

            // Render the appropriate sprites
            if (isBomb)
            {
                if (Letter == '1') { BombSmall.Render(this, Position + offset); }
                if (Letter == '2') { BombBig.Render(this, Position + offset); }
                return;
            }
            else if (isGold)
            {
                BlockGold.Render(this, Position + offset);
                return;
            }
            // Otherwise render normal block
            BlockReg.Render(this, Position + offset);
        }
    }
}
