using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace Puzzwords {
    // a little silly but now it's one less XML file and maybe it will help the code.
    public enum FontAlignment {
        Left,
        Right,
        Center,
        /// <summary>
        /// Centres on the text's measured width only, leaving out ascender and descender height.
        /// </summary>
        CenterWidth // measured exactly in center, ignores ascender/descenders
    }
}
