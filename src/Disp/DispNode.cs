using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WPPXNA.Engine;

namespace WPPXNA.Disp
{
    /// <summary>
    /// A rectangle in the display tree, placed relative to its parent, with an optional picture or
    /// sprite, text and children. Later children draw on top of earlier ones.
    /// </summary>
    public class DispNode
    {
        /// <summary>Horizontal placement of the text inside the node.</summary>
        public enum Alignment
        {
            Left,
            Center,
            Right,
            None,
        }

        protected DispNode _parent;
        protected List<DispNode> _children = new List<DispNode>();
        protected Rectangle _dispRect;
        protected Rectangle _screenRect;
        protected string _text;
        protected SpriteFont _font;
        protected Vector2 _textSize;
        protected Alignment _textAlign = Alignment.Center;

        public Color TextColor = Color.White;
        public bool VerticalText;
        public Texture2D Picture;
        public Color PictureColor = Color.White;
        public byte Alpha = 255;
        public float PictureRotation;
        public bool DontScalePicture;
        public bool IsVisible = true;
        public bool IgnoreHitTest;
        public uint ZOrder;
        public StencilOverlay StenciledOverlay;
        public PictureSprite PictureSprite;
        public int PictureSpritePhase;

        public DispNode Parent
        {
            get { return _parent; }
        }

        /// <summary>Rectangle relative to the parent; setting it moves the whole subtree.</summary>
        public Rectangle DispRect
        {
            get { return _dispRect; }
            set
            {
                _dispRect = value;
                UpdateScreenRect();
            }
        }

        /// <summary>Absolute rectangle: the parent's screen corner plus DispRect.</summary>
        public Rectangle ScreenRect
        {
            get { return _screenRect; }
        }

        public Point ScreenPos
        {
            get { return _screenRect.Location; }
        }

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                MeasureText();
            }
        }

        public SpriteFont Font
        {
            get { return _font; }
            set
            {
                _font = value;
                MeasureText();
            }
        }

        public Alignment TextAlign
        {
            get { return _textAlign; }
            set { _textAlign = value; }
        }

        /// <summary>
        /// Adds a node as the last (topmost) child. A node that already has a parent, this one
        /// included, is taken out of it first, so a node is never in two places.
        /// </summary>
        public void AddChild(DispNode child)
        {
            if (child == null)
            {
                return;
            }
            if (child._parent != null)
            {
                child._parent._children.Remove(child);
            }
            _children.Add(child);
            child._parent = this;
            child.UpdateScreenRect();
        }

        /// <summary>Removing null or a node that is not a child does nothing.</summary>
        public void RemoveChild(DispNode child)
        {
            if (child != null && _children.Remove(child))
            {
                child._parent = null;
            }
        }

        /// <summary>Recomputes the screen rectangles of this subtree and re-measures the texts.</summary>
        protected void UpdateScreenRect()
        {
            _screenRect = _dispRect;
            if (_parent != null)
            {
                _screenRect.Offset(_parent._screenRect.Location);
            }
            MeasureText();
            foreach (DispNode child in _children)
            {
                child.UpdateScreenRect();
            }
        }

        /// <summary>Caches the size of the text for alignment.</summary>
        protected virtual void MeasureText()
        {
            if (_font != null && !string.IsNullOrEmpty(_text))
            {
                _textSize = _font.MeasureString(_text);
            }
            else
            {
                _textSize = Vector2.Zero;
            }
        }

        /// <summary>Multiplies a colour by another one and by the node's alpha.</summary>
        protected Color ApplyAlpha(Color c, Color tint)
        {
            return new Color(c.R * tint.R / 255, c.G * tint.G / 255, c.B * tint.B / 255, c.A * tint.A / 255 * Alpha / 255);
        }

        protected virtual Color CurrentPictureColor()
        {
            return PictureColor;
        }

        protected virtual Color CurrentTextColor()
        {
            return TextColor;
        }

        /// <summary>
        /// Draws the node in the pass whose zOrder matches its ZOrder: picture or sprite, then the
        /// stencilled overlay, then the text. Visible children follow in order.
        /// </summary>
        public virtual void Draw(SpriteBatch spriteBatch, uint zOrder)
        {
            if (zOrder == ZOrder && Alpha > 0)
            {
                DrawPicture(spriteBatch);
                if (StenciledOverlay != null)
                {
                    StenciledOverlay.DrawOverlay(spriteBatch, _screenRect);
                }
                DrawText(spriteBatch);
            }
            for (int i = 0; i < _children.Count; i++)
            {
                if (_children[i].IsVisible)
                {
                    _children[i].Draw(spriteBatch, zOrder);
                }
            }
        }

        protected void DrawPicture(SpriteBatch spriteBatch)
        {
            Color color = ApplyAlpha(Color.White, CurrentPictureColor());
            if (PictureSprite != null)
            {
                PictureSprite.Draw(spriteBatch, PictureSpritePhase, _screenRect, color);
            }
            if (Picture == null)
            {
                return;
            }
            if (DontScalePicture)
            {
                spriteBatch.Draw(Picture, new Vector2(_screenRect.X, _screenRect.Y), color);
            }
            else if (PictureRotation != 0f)
            {
                Vector2 center = new Vector2(_screenRect.X + _screenRect.Width / 2f, _screenRect.Y + _screenRect.Height / 2f);
                Vector2 origin = new Vector2(Picture.Width / 2f, Picture.Height / 2f);
                Vector2 scale = new Vector2((float)_screenRect.Width / Picture.Width, (float)_screenRect.Height / Picture.Height);
                spriteBatch.Draw(Picture, center, null, color, PictureRotation, origin, scale, SpriteEffects.None, 0f);
            }
            else
            {
                spriteBatch.Draw(Picture, _screenRect, color);
            }
        }

        /// <summary>
        /// Text is centred vertically and placed horizontally by TextAlign. Vertical text is turned
        /// a quarter left and centred in the node.
        /// </summary>
        protected void DrawText(SpriteBatch spriteBatch)
        {
            if (_font == null || string.IsNullOrEmpty(_text))
            {
                return;
            }
            Color color = ApplyAlpha(Color.White, CurrentTextColor());
            if (VerticalText)
            {
                Vector2 center = new Vector2(_screenRect.X + _screenRect.Width / 2f, _screenRect.Y + _screenRect.Height / 2f);
                spriteBatch.DrawString(_font, _text, center, color, -MathHelper.PiOver2, _textSize / 2f, 1f, SpriteEffects.None, 0f);
                return;
            }
            float x = _screenRect.X;
            if (_textAlign == Alignment.Center)
            {
                x += (_screenRect.Width - _textSize.X) / 2f;
            }
            else if (_textAlign == Alignment.Right)
            {
                x = _screenRect.Right - _textSize.X;
            }
            float y = _screenRect.Y + (_screenRect.Height - _textSize.Y) / 2f;
            spriteBatch.DrawString(_font, _text, new Vector2((int)x, (int)y), color);
        }

        /// <summary>
        /// Returns the deepest visible node under the point, testing later (upper) children first
        /// and children even outside this node's rectangle. Invisible nodes, IgnoreHitTest nodes
        /// and ignoreNode are skipped with their subtrees.
        /// </summary>
        public virtual DispNode HitTest(Point pt, DispNode ignoreNode)
        {
            if (!IsVisible || IgnoreHitTest || this == ignoreNode)
            {
                return null;
            }
            for (int i = _children.Count - 1; i >= 0; i--)
            {
                DispNode hit = _children[i].HitTest(pt, ignoreNode);
                if (hit != null)
                {
                    return hit;
                }
            }
            if (_screenRect.Contains(pt))
            {
                return this;
            }
            return null;
        }
    }
}
