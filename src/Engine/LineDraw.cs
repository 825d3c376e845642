using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WPPXNA.Disp;

namespace WPPXNA.Engine
{
    /// <summary>
    /// A route line between two points in the parent's coordinates, drawn with its picture
    /// stretched along it. It never takes clicks.
    /// </summary>
    public class LineDraw : DispNode
    {
        /// <summary>Thickness of the line in pixels.</summary>
        public const float Thickness = 3f;

        public Point FromPt;
        public Point ToPt;
        /// <summary>How many highlighted paths use this line.</summary>
        public int HighlightLevel;

        public override void Draw(SpriteBatch spriteBatch, uint zOrder)
        {
            if (zOrder != ZOrder || Alpha == 0 || Picture == null || _parent == null)
            {
                return;
            }
            Point origin = _parent.ScreenPos;
            Vector2 from = new Vector2(origin.X + FromPt.X, origin.Y + FromPt.Y);
            Vector2 delta = new Vector2(ToPt.X - FromPt.X, ToPt.Y - FromPt.Y);
            float rotation = (float)Math.Atan2(delta.Y, delta.X);
            Vector2 scale = new Vector2(delta.Length() / Picture.Width, Thickness / Picture.Height);
            spriteBatch.Draw(Picture, from, null, ApplyAlpha(Color.White, PictureColor), rotation,
                new Vector2(0, Picture.Height / 2f), scale, SpriteEffects.None, 0f);
        }

        public override DispNode HitTest(Point pt, DispNode ignoreNode)
        {
            return null;
        }
    }
}
