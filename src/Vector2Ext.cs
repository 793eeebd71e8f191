/*
 * Rotates a 2D vector counterclockwise by an angle in radians using the standard rotation formula;
 * (1, 0) by π/2 gives (0, 1).
 */
using System;
using Microsoft.Xna.Framework;

namespace Puzzwords
{
    public static class Vector2Ext
    {
        public static Vector2 Rotate(Vector2 a, float ang)
        {
            Vector2 result = new Vector2((float)((a.X * Math.Cos(ang))), (float)(a.X * Math.Sin(ang)));
            result += new Vector2((float)(-a.Y * Math.Sin(ang)), (float)(a.Y * Math.Cos(ang)));
            return result;
        }
    }
}
