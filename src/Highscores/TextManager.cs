/*
 * Draws wrapped blocks of text on top of the game. Each Text registers itself with the shared
 * TextManager when built and unregisters on Dispose. The manager's Draw splits a Text into lines
 * the first time it is drawn, then reuses that split until Data changes. Construction goes through
 * Global, which creates a manager from Game1.Instance if none exists yet, so a Text can be made
 * before any manager is set up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Puzzwords;

namespace Highscores {
    public class TextManager : DrawableGameComponent {

        public static TextManager global_;
        public static TextManager Global {
            get {
                if (global_ == null) {
                    global_ = new TextManager(Game1.Instance);
                }
                return global_;
            }
        }

        private Game1 game_;
        private List<Text> texts_ = new List<Text>();

        /// <summary>
        /// Each new manager replaces global_, so Text objects join the one built most recently.
        /// DrawOrder 100000 puts this Draw after components with a lower DrawOrder, so the text
        /// lands on top of them.
        /// </summary>
        public TextManager(Game1 g) : base(g) {
            this.game_ = g;
            this.DrawOrder = 100000;
            global_ = this;
        }


        public override void Update(GameTime gameTime) {
            base.Update(gameTime);
        }

        /// <summary>
        /// Draws through game_.SpriteBatch without calling Begin or End, so a batch must already be
        /// open around component drawing. Lines stack downward from Pos, one font LineSpacing
        /// apart.
        /// </summary>
        public override void Draw(GameTime gameTime) {
            base.Draw(gameTime);
            SpriteBatch sb = game_.SpriteBatch;
            int c = texts_.Count;
            for (int i = 0; i != c; i++) {
                Text t = texts_[i];
                if (t.Visible) {
                    // lines_ is null after construction and after any Data change, so the split is
                    // worked out once per text value. Later changes to Pos or Font keep the old
                    // split.
                    if (t.lines_ == null) {
                        CalculateLines(t);
                    }
                    Vector2 pos = t.Pos;
                    foreach (string line in t.lines_) {
                        sb.DrawString(t.Font, line, pos, t.Color);
                        pos.Y += t.Font.LineSpacing;
                    }
                }
            }
        }

        private void CalculateLines(Text t) {
            List<string> lines = new List<string>();
            string text = t.data_;

            // The usable width runs from Pos.X to x = 1152 but never drops below 320. For example,
            // Pos.X 100 gives 1052, while Pos.X 900 gives 252, which is raised to 320.
            int maxWidth = (int)(1152 - t.Pos.X);
            maxWidth = maxWidth < 320 ? 320 : maxWidth;
            while (text != "") {
                Vector2 size = t.Font.MeasureString(text);
                if (size.X > maxWidth) {
                    // Estimates the cut by scaling the length by the share of the width that fits:
                    // 200 characters measuring 2104 against 1052 give 200 * 1052 / 2104 = 100. The
                    // floor of 10 and the ceiling of text.Length make each pass remove at least
                    // one character, so the loop ends. The word-end moves below can make a line
                    // wider than maxWidth.
                    int trim = (int)(text.Length * maxWidth / size.X);
                    trim = trim < 10 ? 10 : trim;
                    trim = trim > text.Length ? text.Length : trim;
                    // This line moves to the end of the word the cut lands in, then the next line
                    // moves past the spaces and marks that follow.
                    while (trim < text.Length && IsAlpha(text[trim])) { trim++; }
                    while (trim < text.Length && !IsAlpha(text[trim])) { trim++; }
                    lines.Add(text.Substring(0, trim));
                    text = text.Substring(trim);
                } else {
                    lines.Add(text);
                    text = "";
                }

            }
            t.lines_ = lines.ToArray();
        }

        /// <summary>
        /// Drops every registered Text at once. Those objects stay alive but are no longer drawn,
        /// and a later Dispose on them finds nothing to remove.
        /// </summary>
        public void RemoveAllText() {
            texts_ = new List<Text>();
        }

        /// <summary>
        /// Only ASCII letters count as word characters, so digits, apostrophes and accented letters
        /// are all places where a line may break.
        /// </summary>
        public static bool IsAlpha(char ch) {
            return ch >= 'A' && ch <= 'Z' || ch >= 'a' && ch <= 'z';
        }

        public Text NewText(string text, Vector2 pos) {
            return NewText(text, pos, Color.White, Game1.ArialFont);
        }

        public Text NewText(string text, Vector2 pos, Color color) {
            return NewText(text, pos, color, Game1.ArialFont);
        }

        public Text NewText(string text, Vector2 pos, Color color, SpriteFont font) {
            return new Text(text, pos, color, font);
        }

        internal void RemoveText(Text t) {
            texts_.Remove(t);
        }

        internal void AddText(Text t) {
            texts_.Add(t);
        }
    }

    /// <summary>
    /// A Text is drawn from construction until Dispose, on every frame where Visible is true.
    /// </summary>
    public class Text : IDisposable {
        internal string data_;
        public string Data {
            get { return data_; }
            // Clearing lines_ forces the next Draw to re-split the new text.
            set { data_ = value; lines_ = null; }
        }
        internal string[] lines_;
        public Vector2 Pos;
        public Color Color;
        public SpriteFont Font;

        public bool Visible;

        public void Dispose() {
            TextManager.Global.RemoveText(this);
        }

        internal Text(string text, Vector2 pos, Color color, SpriteFont font) {
            TextManager.Global.AddText(this);
            Data = text;
            Pos = pos;
            Color = color;
            Font = font;
            Visible = true;
        }

    }
}
