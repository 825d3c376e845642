using Microsoft.Xna.Framework;
using WPPXNA.Elements;
using WPPXNA.Engine;

namespace WPPXNA.Disp
{
    /// <summary>
    /// A clickable node. A click sends cmdID, and entering it with the mouse sends hoverCmdID, to
    /// cmdTarget with the subject and object elements. Its text, and its picture unless
    /// AlwaysUseNormalColorForPicture is set, take the colour of its state.
    /// </summary>
    public class DispButton : DispNode
    {
        public WPP.CommandID cmdID;
        public WPP.CommandID hoverCmdID;
        public Screen cmdTarget;
        public Element SubjectElement;
        public Element ObjectElement;
        public bool Enabled = true;
        public bool AlwaysUseNormalColorForPicture;
        public bool Dragable;
        public bool DontHistTestChildren;

        protected Color _normalColor = Color.White;
        protected Color _highlightColor = Color.White;
        protected Color _selectedColor = Color.White;
        protected Color _disabledColor = Color.Gray;

        /// <summary>Set by the screen while the mouse is over the button.</summary>
        public bool IsHighlighted;
        /// <summary>Set by the screen while the button has the keyboard focus.</summary>
        public bool HasFocus;
        /// <summary>Set by the screen while the mouse button is held down on the button.</summary>
        public bool IsPressed;

        public Color NormalColor
        {
            get { return _normalColor; }
            set { _normalColor = value; }
        }

        public Color HighlightColor
        {
            get { return _highlightColor; }
            set { _highlightColor = value; }
        }

        public Color SelectedColor
        {
            get { return _selectedColor; }
            set { _selectedColor = value; }
        }

        public Color DisabledColor
        {
            get { return _disabledColor; }
            set { _disabledColor = value; }
        }

        /// <summary>Takes the four menu colours from the application.</summary>
        public void SetStandardColors(WPP theApp)
        {
            _normalColor = theApp.MenuNormalColor;
            _highlightColor = theApp.MenuHighlightColor;
            _selectedColor = theApp.MenuSelectedColor;
            _disabledColor = theApp.MenuDisabledColor;
        }

        /// <summary>Disabled, then pressed, then highlighted (hover or focus), then normal.</summary>
        public virtual Color StateColor()
        {
            if (!Enabled)
            {
                return _disabledColor;
            }
            if (IsPressed)
            {
                return _selectedColor;
            }
            if (IsHighlighted || HasFocus)
            {
                return _highlightColor;
            }
            return _normalColor;
        }

        protected override Color CurrentPictureColor()
        {
            Color state = AlwaysUseNormalColorForPicture ? _normalColor : StateColor();
            return new Color(state.R * PictureColor.R / 255, state.G * PictureColor.G / 255,
                state.B * PictureColor.B / 255, state.A * PictureColor.A / 255);
        }

        protected override Color CurrentTextColor()
        {
            return StateColor();
        }

        /// <summary>Drops the element links, so the button can be reused for another element.</summary>
        public virtual void Disconnect()
        {
            SubjectElement = null;
            ObjectElement = null;
        }

        /// <summary>With DontHistTestChildren, clicks on the children land on the button itself.</summary>
        public override DispNode HitTest(Point pt, DispNode ignoreNode)
        {
            if (DontHistTestChildren)
            {
                if (IsVisible && !IgnoreHitTest && this != ignoreNode && _screenRect.Contains(pt))
                {
                    return this;
                }
                return null;
            }
            return base.HitTest(pt, ignoreNode);
        }
    }
}
