using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WPPXNA.Engine;

namespace WPPXNA.Disp
{
    /// <summary>
    /// A line of text on a background that appears after a delay at a screen point, drifts away
    /// from the ships (up when the defender is on top, down otherwise) and fades, and then removes
    /// itself from its screen. The screen draws it after everything else.
    /// </summary>
    public class SelfDeletingTextEffect : DispNode, IDispEffect
    {
        /// <summary>How long the text shows once it has appeared.</summary>
        public static readonly TimeSpan ShowTime = TimeSpan.FromMilliseconds(1500);
        const int Drift = 20;
        const int Padding = 6;

        protected Screen _parentScreen;
        protected TimeSpan _delay;
        protected TimeSpan? _startTime;
        protected Point _pt;
        protected bool _top;

        public SelfDeletingTextEffect(string text, SpriteFont font, Texture2D background, Point pt, bool top, int delayMilliseconds)
        {
            Font = font;
            Text = text;
            Picture = background;
            TextColor = Color.White;
            TextAlign = Alignment.Center;
            _pt = pt;
            _top = top;
            _delay = TimeSpan.FromMilliseconds(delayMilliseconds);
            DispRect = new Rectangle(pt.X, pt.Y, (int)_textSize.X + 2 * Padding, (int)_textSize.Y + Padding);
            IsVisible = false;
        }

        /// <summary>Keeps the screen the text removes itself from.</summary>
        public void SetParentState(Screen parent)
        {
            _parentScreen = parent;
        }

        /// <summary>Shows the text after the delay, drifts and fades it, and removes it after ShowTime.</summary>
        public void Apply(GameTime gameTime)
        {
            if (_startTime == null)
            {
                _startTime = gameTime.TotalGameTime + _delay;
            }
            TimeSpan shown = gameTime.TotalGameTime - _startTime.Value;
            if (shown < TimeSpan.Zero)
            {
                return;
            }
            if (shown >= ShowTime)
            {
                IsVisible = false;
                if (_parentScreen != null)
                {
                    _parentScreen.RemoveDispEffect(this);
                }
                return;
            }
            float ratio = (float)(shown.TotalMilliseconds / ShowTime.TotalMilliseconds);
            IsVisible = true;
            Rectangle r = DispRect;
            r.Y = _pt.Y + (int)((_top ? -Drift : Drift) * ratio);
            DispRect = r;
            // Full strength for the first half, then a straight fade.
            Alpha = (byte)(ratio < 0.5f ? 255 : 255 * (1f - ratio) * 2f);
        }

        /// <summary>Draws the text while it is visible.</summary>
        public void Draw(SpriteBatch spriteBatch, int phase, Rectangle screenRect, Color pictureColor)
        {
            if (IsVisible)
            {
                Draw(spriteBatch, ZOrder);
            }
        }

        public override DispNode HitTest(Point pt, DispNode ignoreNode)
        {
            return null;
        }
    }
}
