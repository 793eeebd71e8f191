/*
 * A falling piece of three letter blocks. Its blocks are children placed relative to the piece's
 * origin, with blocks[1] at the centre, and the piece moves in whole cells within columns 0 to 8.
 * Spinning rewrites the child offsets at once and starts a PieceAnim, while cycling moves letters
 * between blocks through CopyBlock and also starts one. While that animation has not stopped,
 * Piece.Render hands drawing to PieceAnim, which eases each block from a displaced spot over six
 * frames; after that the blocks are drawn directly. Letters are drawn from one static pool shared
 * by all pieces, which SetLevel resets and AddToLetters extends.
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
using Microsoft.Xna.Framework.Media;

namespace Puzzwords
{
    public class PieceAnim : MovieClip
    {
        /// <summary>
        /// The two spin states turn the end blocks about the centre, and the two cycle states
        /// animate letters moving between slots.
        /// </summary>
        public enum AnimState
        {
            SpinCCW,
            SpinCW,
            CycleF,
            CycleB
        }

        /// <summary>
        /// Render reads block positions through this cast, so the animation must be built with its
        /// Piece as parent.
        /// </summary>
        private Piece Parent
        {
            get { return parent as Piece; }
        }
        private AnimState state;

        /// <summary>
        /// This is a six-frame animation, and Render divides by currentFrame to ease blocks toward
        /// their final offsets.
        /// </summary>
        public override int MaxFrame
        {
            get { return 6; }
        }

        /// <summary>
        /// The parent is assigned directly instead of through addChild, and Piece.Update drives
        /// this animation's Update itself; playback starts immediately and does not loop.
        /// </summary>
        public PieceAnim(Piece par, AnimState st)
        {
            parent = par;
            state = st;
            this.play();
            loop = false;
        }

        /// <summary>
        /// Restarts an existing animation from frame 1 with a new state.
        /// </summary>
        public void Init(AnimState st)
        {
            state = st;
            this.play();
            currentFrame = 1;
        }
    
        public override void stop()
        {
            base.stop();
        }

        public override void Update()
        {
            base.Update();
        }

        public override void Render(Vector2 offs)
        {
            // The default quarter turn serves SpinCCW, SpinCW negates it, and the cycle cases
            // reuse the positive value to bend their path into an arc.
            float theta = (float)Math.PI / 2;
            switch (state)
            {
                case AnimState.SpinCW:
                    theta = -(float)Math.PI / 2;
                    break;

                case AnimState.SpinCCW:
                    break;

                case AnimState.CycleF:
                    Block bDCCW = Parent.blocks[2];
                    Block tDCCW = Parent.blocks[0];
                    // o2 is blocks[0]'s offset turned a quarter and halved, giving the sideways
                    // bulge of the arc.
                    Vector2 o2 = Vector2Ext.Rotate(tDCCW.Position, theta) / 2;
                    Vector2 position2 = Vector2.Zero;
                    
                    
                    // Offsets
                    position2 = -(tDCCW.Position * 2 / 6) * (6 - currentFrame) + o2;
                    
                    switch (Parent.orient)
                    {
                        case Piece.Orientation.Down:
                        case Piece.Orientation.Left:
                            Parent.blocks[0].Render(offs + position2);
                            // The other two blocks are shifted by minus blocks[2]'s offset divided
                            // by the frame; with blocks[2] at (0,32), that is a full cell up at
                            // frame 1, half a cell at frame 2 and about 5.3 pixels at frame 6. For
                            // Down and Left, the draw order of these two blocks is swapped.
                            Parent.blocks[2].Render(offs + -bDCCW.Position / currentFrame);
                            Parent.blocks[1].Render(offs + -bDCCW.Position / currentFrame);
                            return;
                        default:
                            Parent.blocks[0].Render(offs + position2);
                            Parent.blocks[1].Render(offs + -bDCCW.Position / currentFrame);
                            Parent.blocks[2].Render(offs + -bDCCW.Position / currentFrame);
                            return;
                    }

                case AnimState.CycleB:
                    // This mirrors CycleF: blocks[2] travels the arc and the other two ease from
                    // minus blocks[0]'s offset.
                    Block higherD = Parent.blocks[0];
                    Block lowerD = Parent.blocks[2];
                    Vector2 o3 = Vector2Ext.Rotate(lowerD.Position, theta) / 2;
                    Vector2 position3 = Vector2.Zero;
                    
                    
                    // Offsets
                    position3 = -(lowerD.Position * 2 / 6) * (6 - currentFrame) + o3;
                    
                    switch (Parent.orient)
                    {
                        case Piece.Orientation.Down:
                        case Piece.Orientation.Left:
                            Parent.blocks[2].Render(offs + position3);
                            Parent.blocks[1].Render(offs + -higherD.Position / currentFrame);
                            Parent.blocks[0].Render(offs + -higherD.Position / currentFrame);
                            return;
                        default:
                            Parent.blocks[2].Render(offs + position3);
                            Parent.blocks[0].Render(offs + -higherD.Position / currentFrame);
                            Parent.blocks[1].Render(offs + -higherD.Position / currentFrame);
                            return;
                    }

                default:
                    return;
            }

            // Render relative to current setup
            Vector2 pos0 = Parent.blocks[0].Position;
            // Only the two spin states reach this point, since every cycle case returns.
            Vector2 pos2 = Parent.blocks[2].Position;

            // Element 0
            Vector2 w0 = Vector2Ext.Rotate(pos0, theta / currentFrame);
            // Block.Render adds the block's own Position, so this difference draws the block at
            // its offset rotated by theta/currentFrame. SpinPiece has already moved the block, so
            // frame 1 draws it a full quarter turn away, frame 2 half that and frame 6 a sixth.
            w0 -= Parent.blocks[0].Position;
            Parent.blocks[0].Render(offs + w0);

            // Element 1
            Parent.blocks[1].Render(offs);

            // Element 2
            Vector2 w2 = Vector2Ext.Rotate(pos2, theta / currentFrame);
            w2 -= Parent.blocks[2].Position;
            Parent.blocks[2].Render(offs + w2);

        }
    }

    /** A movieClip control which controls the puzzle game pieces */
    public class Piece : MovieClip
    {
        // Position marker
        public int px
        {
            // A cast truncates rather than floors; the result is the column of the centre block,
            // blocks[1].
            get { return (int)x / BLOCKSIZE; }
            set { x = value * BLOCKSIZE; }
        }
        public int py
        {
            get { return (int)y / BLOCKSIZE; }
            set { y = value * BLOCKSIZE; }
        }

        /* How to orient the blocks in the piece */
        public enum Orientation
        {
            Up,
            Right,
            Down,
            Left
        }

        /// <summary>
        /// The default is Up, which matches the constructor's layout of blocks stacked one cell
        /// above and below the centre.
        /// </summary>
        public Orientation orient;

        // Contains the three Block MovieClips which are the letters in the piece
        public Block[] blocks;

        /// <summary>
        /// This stays null until the first spin or cycle, and each new spin or cycle replaces it.
        /// </summary>
        public PieceAnim spinAnim; // Contains MovieClip information for spinning pieces

        // Get the width and height of a single block in a piece
        public int BLOCKSIZE
        {
            get
            {
                return Puzzle.BLOCKSIZE;
            }
        }

        /** Does the piece contain a bomb block? */
        public bool isBomb
        {
            get
            {
                // Only blocks[2] is checked because AddBomb puts the bomb letter there.
                return blocks[2].isBomb;
            }
        }

        /* Is the piece vertical (i.e., is the letter inbetween the two others) */
        public bool Vertical
        {
            get
            {
                // A bomb piece counts as one column wide whatever its orientation, so leftPX,
                // rightPX and bottomY treat it as vertical.
                if (isBomb) {
                    return true;
                }
                return orient == Orientation.Down || orient == Orientation.Up;
            }
        }

        /* Initialize the piece manager by setting the amount of blocks allowed in a piece and
         * initialize each block.
         */
        public Piece(Puzzle owner)
        {

            // Make a number of blocks to spin and create
            blocks = new Block[3];

            // Initialize blocks
            blocks[0] = SpawnBlock();
            // All three letters come from the current shared pool.
            blocks[1] = SpawnBlock();
            blocks[2] = SpawnBlock();

            // Initialize the block positions (Done here temporarily for spin
            // and render animation implementations)
            for (int i = 0; i < blocks.Length; i++)
            {
                // Offsets run -1, 0 and +1 cells for i = 0, 1 and 2, giving the Up layout.
                blocks[i].y = (i - 1) * BLOCKSIZE;
                addChild(blocks[i]);
            }
        }

        public void SpinPiece(Orientation dir, Puzzle puzz)
        {
            if (isBomb)
            {
                return;
            }
            // Each step advances the orientation by one of four values, so this reaches dir within
            // three steps; only the last step's animation survives, since each step replaces
            // spinAnim.
            while (orient != dir)
            {
                SpinPiece(puzz);
            }
            if (puzz is NetworkRace)
            {
                (puzz as NetworkRace).prevInput.buttons[Input.LTRIGGER] = false;
            }
        }

        /* Rotate the piece by assigning a new theta variable and creating
         * a PieceAnim class to handle rotation.
         */

        public void SpinPiece(Puzzle puzz)
        {
            if (isBomb)
            {
                return;
            }
            // Rotation
            orient++;
            // The orientation steps Up→Right→Down→Left and wraps back to Up.
            if (orient > Orientation.Left)
            {
                orient = Orientation.Up;
            }

            // Animate
            spinAnim = new PieceAnim(this, PieceAnim.AnimState.SpinCCW);
            if (puzz is NetworkRace)
            {
                (puzz as NetworkRace).prevInput.buttons[Input.LTRIGGER] = true;
            }
            // Offsets are rebuilt from scratch for the new orientation, with the axis the old
            // layout used cleared first.
            switch (orient)
            {
                case Orientation.Right:
                    // A horizontal piece reaches one column either side of px, so a centre at
                    // column 0 or 8 is moved one cell inward; for example, px 0 turning Right
                    // becomes px 1 with blocks in columns 0 to 2.
                    if (px == 0) { x += BLOCKSIZE; }
                    if (px == 8) { x -= BLOCKSIZE; }
                    for (int i = 0; i < blocks.Length; i++)
                    {
                        blocks[i].y = 0;
                    }
                    // Right puts blocks[0] on the left and blocks[2] on the right; Left mirrors
                    // this, and Down reverses Up's top-to-bottom order.
                    blocks[2].x = BLOCKSIZE;
                    blocks[0].x = -BLOCKSIZE;
                    break;
                case Orientation.Down:
                    for (int i = 0; i < blocks.Length; i++)
                    {
                        blocks[i].x = 0;
                    }
                    blocks[0].y = BLOCKSIZE;
                    blocks[1].y = 0;
                    blocks[2].y = -BLOCKSIZE;
                    break;
                case Orientation.Left:
                    if (px == 0) { x += BLOCKSIZE; }
                    if (px == 8) { x -= BLOCKSIZE; }
                    for (int i = 0; i < blocks.Length; i++)
                    {
                        blocks[i].y = 0;
                    }
                    blocks[2].x = -BLOCKSIZE;
                    blocks[0].x = BLOCKSIZE;
                    break;
                case Orientation.Up:
                    for (int i = 0; i < blocks.Length; i++)
                    {
                        blocks[i].x = 0;
                    }
                    blocks[0].y = -BLOCKSIZE;
                    blocks[1].y = 0;
                    blocks[2].y = BLOCKSIZE;
                    break;
            }
        }

        /* Rotate the piece by assigning a new theta variable and creating
         * a PieceAnim class to handle rotation.
         */
        public void SpinPiece2(Puzzle puzz)
        {
            if (isBomb)
            {
                return;
            }

            // Rotation
            orient--;
            // This is the clockwise counterpart: Up wraps to Left.
            if (orient < Orientation.Up)
            {
                orient = Orientation.Left;
            }
            // Animate
            spinAnim = new PieceAnim(this, PieceAnim.AnimState.SpinCW);
            if (puzz is NetworkRace)
            {
                (puzz as NetworkRace).prevInput.buttons[Input.RTRIGGER] = true;
            }

            // The layout is identical to SpinPiece's, so the final arrangement depends only on
            // orient and not on the spin direction.
            switch (orient)
            {
                case Orientation.Right:
                    if (px == 0) { x += BLOCKSIZE; }
                    if (px == 8) { x -= BLOCKSIZE; }
                    for (int i = 0; i < blocks.Length; i++)
                    {
                        blocks[i].y = 0;
                    }
                    blocks[2].x = BLOCKSIZE;
                    blocks[0].x = -BLOCKSIZE;
                    break;
                case Orientation.Down:
                    for (int i = 0; i < blocks.Length; i++)
                    {
                        blocks[i].x = 0;
                    }
                    blocks[0].y = BLOCKSIZE;
                    blocks[1].y = 0;
                    blocks[2].y = -BLOCKSIZE;
                    break;
                case Orientation.Left:
                    if (px == 0) { x += BLOCKSIZE; }
                    if (px == 8) { x -= BLOCKSIZE; }
                    for (int i = 0; i < blocks.Length; i++)
                    {
                        blocks[i].y = 0;
                    }
                    blocks[2].x = -BLOCKSIZE;
                    blocks[0].x = BLOCKSIZE;
                    break;
                case Orientation.Up:
                    for (int i = 0; i < blocks.Length; i++)
                    {
                        blocks[i].x = 0;
                    }
                    blocks[0].y = -BLOCKSIZE;
                    blocks[1].y = 0;
                    blocks[2].y = BLOCKSIZE;
                    break;
            }
        }

        /// <summary>
        /// Each level gets a fresh list copy, so letters added by AddToLetters are dropped on the
        /// next call; levels 3 and 4 share a pool, and any other value uses the full alphabet.
        /// </summary>
        static public void SetLevel(int i)
        {
            switch (i)
            {
                case 1:
                    currLetters = texts_lvl1.ToList();
                    break;
                case 2:
                    currLetters = texts_lvl2.ToList();
                    break;
                case 3:
                case 4:
                    currLetters = texts_lvl3.ToList();
                    break;
                default:
                    currLetters = texts_lvl5.ToList();
                    break;
            }
        }
        /// <summary>
        /// Every character is appended, duplicates included, and each copy raises that letter's
        /// chance of being drawn.
        /// </summary>
        static public void AddToLetters(string word)
        {
            char[] letters = word.ToCharArray();
            foreach(char c in letters)
            {
                currLetters.Add(c);
            }
        }

        /// <summary>
        /// Repeated letters weight the draw; level 1 has 21 characters with two 'A's, so each draw
        /// there is an 'A' with chance 2/21.
        /// </summary>
        static char[] texts_lvl5 = "AEIOUABCDEGILMNOPRSTUABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray();
        static char[] texts_lvl1 = "AEIOUABCDEGILMNOPRSTU".ToCharArray();
        static char[] texts_lvl2 = "AEIOUABCDEFGHILMNOPRSTUVW".ToCharArray();
        static char[] texts_lvl3 = "AEIOUABCDEGILMNOPRSTUABCDEFGHIJKLMNOPRSTUVWXY".ToCharArray();

        /// <summary>
        /// Pieces draw from the level 1 pool until SetLevel is called.
        /// </summary>
        static List<char> currLetters = texts_lvl1.ToList();

        /* Return random letter */
        private char RandomLetter()
        {
            int l = Random.Next(currLetters.Count);
            return currLetters[l];
        }

        /// <summary>
        /// The piece becomes a bomb only if bombType starts with '1' or '2'; Init then gives that
        /// block a value of 0.
        /// </summary>
        public void AddBomb(string bombType)
        {
            blocks[0].visible = false;
            blocks[1].visible = false;
            blocks[0].Letter = ' ';
            blocks[1].Letter = ' ';
            blocks[2].Init(bombType[0]);
        }

        /* Create a new block with a random letter
         */
        public Block SpawnBlock()
        {
            return new Block(RandomLetter());
        }

        /* Copy the appropriate members from one piece to the next.
         */
        public void CopyLetters(Piece piece)
        {
            // Only letter, value and life are copied slot by slot; visibility and offsets stay
            // with this piece.
            for (int i = 0; i < 3; i++)
            {
                blocks[i].CopyBlock(piece.blocks[i]);
            }
        }

        /// <summary>
        /// Rerolls all three letters and resets each life to 1, but leaves visibility alone.
        /// </summary>
        public void InitLetters()
        {
            for (int i = 0; i < 3; i++)
            {
                blocks[i].Init(RandomLetter());
            }
        }

        /* Toggle the true direction and orientation of the pieces (i.e., 
         * lets the block move up instead of down and right->left->right)
         */

        public void CyclePieces(Puzzle puzz)
        {
            if (blocks[2].isBomb) { return; }
            if (puzz is NetworkRace)
            {
                (puzz as NetworkRace).prevInput.buttons[Input.A] = true;
            }
            // This is a scratch block that holds blocks[2]'s data while the others are overwritten
            // in place; it is never added as a child.
            Block temp = new Block();
            // The forward direction applies to Up and Right and reverses for
            // Down and Left to match what the player sees.
            if (orient == Orientation.Right || orient == Orientation.Up)
            {
                // Animation (arc to side)
                spinAnim = new PieceAnim(this, PieceAnim.AnimState.CycleF);

                // Sound
                Sound.Play(Sounds.PieceCycleF);

                // Letters [C,A,T] become [T,C,A] here; on the other branch they become [A,T,C].
                // Because Down and Left reverse the slot order on screen, both branches move
                // letters the same way visually.
                temp.CopyBlock(blocks[2]);
                blocks[2].CopyBlock(blocks[1]);
                blocks[1].CopyBlock(blocks[0]);
                blocks[0].CopyBlock(temp);
            }
            else
            {
                // Animation (arc to side)
                spinAnim = new PieceAnim(this, PieceAnim.AnimState.CycleB);

                // Sound
                Sound.Play(Sounds.PieceCycleB);

                temp.CopyBlock(blocks[2]);
                blocks[2].CopyBlock(blocks[0]);
                blocks[0].CopyBlock(blocks[1]);
                blocks[1].CopyBlock(temp);
            }
        }

        /// <summary>
        /// This does the reverse of CyclePieces in each orientation and sets the B flag instead of
        /// A.
        /// </summary>
        public void CyclePieces2(Puzzle puzz)
        {
            if (blocks[2].isBomb) { return; }
            Block temp = new Block();
            if (puzz is NetworkRace)
            {
                (puzz as NetworkRace).prevInput.buttons[Input.B] = true;
            }
            if (orient == Orientation.Right || orient == Orientation.Up)
            {
                // Animation (arc to side)
                spinAnim = new PieceAnim(this, PieceAnim.AnimState.CycleB);

                // Sound
                Sound.Play(Sounds.PieceCycleB);

                temp.CopyBlock(blocks[2]);
                blocks[2].CopyBlock(blocks[0]);
                blocks[0].CopyBlock(blocks[1]);
                blocks[1].CopyBlock(temp);
            }
            else
            {
                // Animation (arc to side)
                spinAnim = new PieceAnim(this, PieceAnim.AnimState.CycleF);

                // Sound
                Sound.Play(Sounds.PieceCycleF);

                temp.CopyBlock(blocks[2]);
                blocks[2].CopyBlock(blocks[1]);
                blocks[1].CopyBlock(blocks[0]);
                blocks[0].CopyBlock(temp);
            }
        }


        /* Move the piece more left 
         */
        public void MoveLeft()
        {
            // leftPX is the leftmost occupied column, so a horizontal piece centred on column 1
            // cannot move further left.
            if (leftPX > 0)
            {
                px -= 1;
            }
        }

        /* Move the piece more right
         */
        public void MoveRight()
        {
            // The rightmost occupied column is kept at 8 or less.
            if (rightPX < 8)
            {
                px += 1;
            }
        }


        // Position queries (in pixel positions)
        public float bottomY
        {
            get
            {
                // Blocks extend one cell above and one cell below the origin, so a vertical
                // piece's lowest block ends two cells below y, and a horizontal row ends one cell
                // below.
                if (Vertical) { return y + BLOCKSIZE * 2; }
                return y + BLOCKSIZE;
            }
        }
        public int leftPX
        {
            get
            {
                if (Vertical) { return px; }
                return px - 1;
            }
        }
        public int rightPX
        {
            get
            {
                if (Vertical) { return px; }
                return px + 1;
            }
        }

        /* Special update function for piece movieclip handles the rotation
         * animation and updates the three blocks within the piece.
         */
        public override void Update()
        {
            // The animation is not a child, so it is advanced here before the children update.
            if (spinAnim != null)
            {
                spinAnim.Update();
            }
            base.Update();
        }

        /* Special render function only renders the blocks in the piece.
         */
        public override void Render(Vector2 offs)
        {
            // Don't render if invis
            if (!visible) { return; }

            if (spinAnim != null && !spinAnim.stopped)
            {
                spinAnim.Render(offs + this.Position);
                return;
            }

            // Up and Right place blocks[0] top or left, and Down and Left place blocks[2] there,
            // so both loops draw from the top or left block onward.
            if (orient == Orientation.Up || orient == Orientation.Right)
            {
                for (int i = 0; i < blocks.Length; i++)
                {
                    blocks[i].Render(offs + this.Position);
                }
            }
            else
            {
                for (int i = blocks.Length - 1; i >= 0; i--)
                {
                    blocks[i].Render(offs + this.Position);
                }
            }
        }
    }
}
