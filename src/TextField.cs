using System;
using System.Linq;
using System.Xml.Linq;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Puzzwords
{
    /** A text field on top of the spritebatch */
    public class TextField
    {
        private FontAlignment alignment;
        private int x, y, width, height;

        /** Access to the Spritebatch from the game class */
        public SpriteBatch SpriteBatch { get { return Game1.Instance.SpriteBatch; } }

        private static SpriteFont font;

        /** Statically cache our fonts from the content manager so that
         * they're only loaded once per sitting. */
        public SpriteFont Font
        {
            get
            {
                if (font == null)
                {
                    font = Game1.Instance.Content.Load<SpriteFont>("fonts/Pericles");
                }
                return font;
            }
        }

        /** The text to render to the screen */
        public string text;

        /** The text broken up into lines to be rendered together at different
         * vector positions */
        private string[] lines;

        /** If the text should display ... (continued) on the end */
        public bool doContinued;

        /** Draw the text with a black shadow behind it for a 3D look */
        public bool shadow;

        /** The amount of space to add onto each line.*/
        public int lineSpace; 

        /** Create a new Text Field */
        public TextField(int x, int y, int height, int width, FontAlignment align)
        {
            this.x = x;
            this.y = y;
            this.text = "";
            this.height = height;
            this.width = width;
            this.alignment = align;
            lineSpace = 24;
            UpdateLines();
        }

        /** Append text to the end of the textField */
        public void AppendText(string text)
        {
            this.text += text;
            UpdateLines();
        }

        /** Append the text to the beginning of the textField */
        public void InsertText(string text)
        {
            this.text = text + this.text;
            UpdateLines();
        }

        /** Sets the text */
        public void SetText(string text)
        {
            this.text = text;
            UpdateLines();
        }

        /** Split the text up into lines */
        private void UpdateLines()
        {
            // Splits on newline only, so width wrapping happens later, inside RenderLine, one word
            // at a time.
            this.lines = this.text.Split('\n');
        }

        /* 
         * Size Tag <size=(float)> = Sets font size
         * Color Tag <color=(hexcode)> = Sets font color
         */
        public float RenderLine(string text, Vector2 position)
        {
            // Splitting on both brackets turns "a<size>2<size>b" into "a", "size", "2", "size",
            // "b", so a tag name, its value and plain text each become separate tokens.
            char[] htmlChars = {'<', '>'}; // Used to split text string into tokens
            string[] tokens = text.Split(htmlChars);

            float processedWidth = 0;
            float maxHeight = 0;
            float scale = 1.0f;
            int color = 0xFFFFFF;
            float maxPastHeight = 0;

            Vector2 size = Vector2.Zero;

            Vector2 offset = Vector2.Zero;

            // Left-aligned lines skip the measuring pass because their offset stays zero.
            if (this.alignment != FontAlignment.Left)
            {
                size = MeasureLine(text);

                switch (this.alignment)
                {
                    case FontAlignment.Center:
                        // Position already has half the field width added by Render, so
                        // subtracting half the measured line width centres it; for a 200 px field
                        // and a 120 px line the line starts at x + 100 - 60 = x + 40.
                        offset = new Vector2(size.X / 2, 0);
                        break;
                    case FontAlignment.Right:
                        offset = new Vector2(size.X, 0);
                        break;
                }
            }

            // Render all tokens
            string attrToken = null;
            for (int i = 0; i < tokens.Length; i++)
            {
                // A token equal to "size" or "color" is read as a tag even when it is plain text
                // between tags, so those two words can never be drawn on their own.
                switch (tokens[i])
                {
                    // The next set of chars after one of these special tags will
                    // apply to the current settings
                    case "size":
                    case "color":
                        attrToken = tokens[i];
                        continue;
                }

                // No special tag registered yet, so render as normal
                if (attrToken == null)
                {
                    // Color is packed as 0xRRGGBB; 0xFF8000 gives r = 255, g = 128, b = 0.
                    byte r = (byte)((color & 0xFF0000) >> 16);
                    byte g = (byte)((color & 0x00FF00) >> 8);
                    byte b = (byte)((color & 0x0000FF));

                    // Attempt to render with size (scale should be 1 not at all)
                    size = (Font.MeasureString(tokens[i]) * scale);

                    /* If the text contains the registered token for size, then apply the size to THIS (i.e., all) lines
                     * Unless, there is a max height defined that is greater than the total size.. then we take maxHeight
                     * 
                     * Otherwise, going through each line and applying this causes the lines to be bumped up (as opposed to leading or right alignment)
                     * once we begin using new size tokens
                     * 
                     * This has been implemented in a greedy method. Without a better parsing system (using XML) and needing to measure the String first
                     * there is no way to know if a token with bigger font exists further down the line...
                     */
                    if (maxHeight == 0)
                    {
                        maxHeight = size.Y;
                    }

                    char[] delimiter = { ' ' };
                    string[] words = tokens[i].Split(delimiter);

                    // Shifts a smaller token down by a fraction of the height gap so that mixed
                    // sizes share a rough baseline; a 30 px first token and a 20 px token give a
                    // 10 / 1.4 ≈ 7 px shift.
                    Vector2 pos = (position - offset + new Vector2(processedWidth, maxPastHeight + (maxHeight - size.Y) / 1.4f));
                    Vector2 cur = Vector2.Zero;

                    for (int j = 0; j < words.Length; j++)
                    {
                        // The trailing space is measured so that consecutive words keep their gap,
                        // and the height is replaced by lineSpace so that wrapped rows step
                        // evenly.
                        Vector2 width = MeasureLine(words[j] + " ") * scale;
                        width.Y = lineSpace;

                        /* This case checks for if the line + the next word exceeds the width of the text area.
                         * In that case, move the next word to fit on the next line..
                         */

                        if (processedWidth + cur.X + width.X > this.width)
                        {
                            cur.X = -processedWidth;
                            cur.Y += width.Y;
                        }

                        /* This case checks for if the accumulated offset in the Y direction exceeds the height of the text area
                         */
                        Vector2 vd = (cur + (pos - new Vector2(x, y)));
                        if (vd.Y + width.Y > height)
                        {
                            if (this.doContinued)
                            {
                                MovieClip.MyDrawString(Font, "  ... (continued)", pos + cur, FontAlignment.Left, 
                                    Color.Orange, new Vector2(0.6f, 0.6f), Vector2.One * 2f);
                            }
                            // Stops only this token's words; later tokens in the same line still
                            // draw, and Render enforces the field height separately.
                            break;
                        }

                        if (this.shadow)
                        {
                            MovieClip.MyDrawString(Font, words[j], pos + cur, FontAlignment.Left, new Color(r, g, b), new Vector2(scale, scale), Vector2.One* 2f);
                        }
                        else
                        {
                            SpriteBatch.DrawString(Font, words[j], pos + cur, new Color(r, g, b), 0, Vector2.Zero, scale, SpriteEffects.None, .1f);
                        }
                        cur.X += width.X;
                    }

                    // The next token starts after this one: after its full measured width, or, when
                    // it wrapped, after its last word on the row it wrapped to.
                    processedWidth += (cur.Y > 0) ? cur.X : size.X;

                    // Set max height 
                    maxPastHeight += cur.Y;

                    continue;
                }

                // Attemp to apply attribute to parameters or global variables
                if (attrToken != null)
                {
                    // A tag with an empty value leaves attrToken set, so the next non-empty token
                    // is read as the value.
                    if (tokens[i] == "") { continue; } // This case checks for an empty string encapsulated in tags i.e. <size> </size>

                    switch (attrToken)
                    {
                        case "color":
                            try
                            {
                                // Hex digits only, with no "#", for example <color=FF8000>; a bad
                                // value keeps the previous colour.
                                color = Convert.ToInt32(tokens[i], 16);
                            }
                            catch
                            {
                                System.Console.WriteLine("Expected: color");
                            }
                            break;
                        case "size":
                            try
                            {
                                // Invariant culture makes "1.5" parse the same under every locale;
                                // a bad value keeps the previous scale.
                                scale = Convert.ToSingle(tokens[i], CultureInfo.InvariantCulture.NumberFormat);
                            }
                            catch
                            {
                                System.Console.WriteLine("Expected: scale");
                            }
                            break;
                    }
                    // Clearing here means each tag's value is exactly one token and the following
                    // text renders normally.
                    attrToken = null;
                }
            }

            return lineSpace + maxPastHeight;
        }

        /** 
         * Helper function: Measures the bounding box that the line would take
         */ 
        public Vector2 MeasureLine(string text) 
        {
            Vector2 size = Vector2.Zero;

            char[] htmlChars = { '<', '>' }; // Used to split text string into tokens
            string[] tokens = text.Split(htmlChars);

            float scale = 1.0f; // Parameters for modifying the size of CONCURRENT (future) text

            // Measure all tokens
            string attrToken = null;
            for (int i = 0; i < tokens.Length; i++)
            {
                switch (tokens[i])
                {
                    // The next set of chars after one of these special tags will
                    // apply to the current settings
                    case "size":
                    case "color":
                        attrToken = tokens[i];
                        continue;
                }

                // No special tag registered yet, so render as normal
                if (attrToken == null)
                {
                    Vector2 curSize = Font.MeasureString(tokens[i]) * scale;
                    size.X += curSize.X;
                    if (size.Y < curSize.Y)
                    {
                        size.Y = curSize.Y;
                    }
                    continue;
                }

                // Attemp to apply attribute to parameters or global variables
                if (attrToken != null)
                {
                    if (tokens[i] == "") { continue; }

                    // Only size changes the measured width; color tags are consumed and ignored
                    // here.
                    switch (attrToken)
                    {
                        case "size":
                            try
                            {
                                scale = Convert.ToSingle(tokens[i], CultureInfo.InvariantCulture.NumberFormat);
                            }
                            catch
                            {
                                System.Console.WriteLine("Expected: scale");
                            }
                            break;
                    }
                    attrToken = null;
                }
            }

            return size;

        }

        /* Renders the text with the lines tokenized by the <size> and <color> tags
         */
        public void Render()
        {
            Vector2 position = new Vector2(x, y);
            Vector2 size = Vector2.Zero;

            // The anchor x is shifted to the field centre or right edge, and RenderLine then
            // subtracts the line's own width from it.
            if (alignment == FontAlignment.Center)
            {
                size.X += width / 2;
            }
            if (alignment == FontAlignment.Right)
            {
                size.X += width;
            }

            for (int i = 0; i < lines.Length; i++)
            {
                Font.MeasureString(lines[i]);
                float renderedHeight = 0;
                // Any exception while drawing a line stops the remaining lines rather than
                // propagating.
                try
                {
                    renderedHeight = RenderLine(lines[i], position + size);
                }
                catch
                {
                    break;
                }
                // Each line advances by its own height plus a third of lineSpace as a gap; with
                // the default of 24 that gap is 8 px.
                size.Y += (renderedHeight + lineSpace / 3);
                if (size.Y > height) { break; }
            }
        }
    }
}
