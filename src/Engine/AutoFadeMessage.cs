using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WPPXNA.Disp;

namespace WPPXNA.Engine
{
    /// <summary>
    /// A message box with a title and lines of text, anchored by its bottom edge. With DoFade it
    /// holds for holdTime after Show, fades out over fadeTime and hides. Clicks pass through it.
    /// </summary>
    public class AutoFadeMessage : Panel, IDispEffect
    {
        const int LineMargin = 8;

        protected string _title;
        protected List<string> _messages = new List<string>();
        protected Rectangle _rect;
        protected TimeSpan _holdTime;
        protected TimeSpan _fadeTime;
        protected bool _doFade;
        protected bool _restartFade;
        protected TimeSpan _shownAt;
        protected DispNode _back;
        protected DispNode _titleNode;
        protected List<DispNode> _lineNodes = new List<DispNode>();
        protected Screen _effectScreen;

        public bool UseSmallFontForMessage;

        public AutoFadeMessage(WPP app, string title, int x, int y, int width, int height, TimeSpan holdTime, TimeSpan fadeTime)
            : base(app)
        {
            _title = title;
            _rect = new Rectangle(x, y, width, height);
            _holdTime = holdTime;
            _fadeTime = fadeTime;
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                if (_titleNode != null)
                {
                    _titleNode.Text = value;
                }
            }
        }

        /// <summary>Turning fading on starts the hold time over.</summary>
        public bool DoFade
        {
            get { return _doFade; }
            set
            {
                if (value && !_doFade)
                {
                    _restartFade = true;
                }
                _doFade = value;
                SetAlpha(255);
            }
        }

        /// <summary>True once Initialize has built the box.</summary>
        public bool IsInitialized()
        {
            return _back != null;
        }

        public override void Initialize()
        {
            base.Initialize();
            _lineNodes.Clear();
            _rootDispNode.IgnoreHitTest = true;
            _back = new DispNode();
            _back.Picture = theApp.BlueGradient1Texture;
            _back.Alpha = 220;
            _back.IgnoreHitTest = true;
            _rootDispNode.AddChild(_back);
            _titleNode = new DispNode();
            _titleNode.Font = theApp.MenuFont;
            _titleNode.TextColor = Color.White;
            _titleNode.Text = _title;
            _back.AddChild(_titleNode);
            Layout();
        }

        /// <summary>Moves the box.</summary>
        public void Reposition(int x, int y)
        {
            _rect.X = x;
            _rect.Y = y;
            Layout();
        }

        /// <summary>Hides the box.</summary>
        public void Hide()
        {
            if (_rootDispNode != null)
            {
                _rootDispNode.IsVisible = false;
            }
        }

        /// <summary>Shows the box at full strength; a fading box starts its hold time now.</summary>
        public void Show()
        {
            if (_rootDispNode != null)
            {
                _rootDispNode.IsVisible = true;
            }
            _restartFade = true;
            SetAlpha(255);
        }

        /// <summary>Empties the box.</summary>
        public void ClearMessages()
        {
            _messages.Clear();
            Layout();
        }

        /// <summary>Adds a line to the box.</summary>
        public void AddMessage(string msg)
        {
            _messages.Add(msg);
            Layout();
        }

        /// <summary>Replaces the body with one line.</summary>
        public void SetMessage(string msg)
        {
            _messages.Clear();
            _messages.Add(msg);
            Layout();
        }

        /// <summary>
        /// One node per line under the title. A box taller than its given height grows upward, so
        /// its bottom edge stays put.
        /// </summary>
        protected void Layout()
        {
            if (_back == null)
            {
                return;
            }
            SpriteFont font = UseSmallFontForMessage ? theApp.SmallFont : theApp.NormalFont;
            int titleHeight = theApp.MenuFont != null ? theApp.MenuFont.LineSpacing : 24;
            int lineHeight = font != null ? font.LineSpacing : 16;
            while (_lineNodes.Count < _messages.Count)
            {
                DispNode line = new DispNode();
                line.TextAlign = DispNode.Alignment.Left;
                line.TextColor = Color.White;
                _back.AddChild(line);
                _lineNodes.Add(line);
            }
            int height = Math.Max(_rect.Height, LineMargin * 2 + titleHeight + lineHeight * _messages.Count);
            _back.DispRect = new Rectangle(_rect.X, _rect.Bottom - height, _rect.Width, height);
            _titleNode.DispRect = new Rectangle(LineMargin, LineMargin, _rect.Width - 2 * LineMargin, titleHeight);
            for (int i = 0; i < _lineNodes.Count; i++)
            {
                DispNode line = _lineNodes[i];
                line.IsVisible = i < _messages.Count;
                line.Font = font;
                line.Text = i < _messages.Count ? _messages[i] : "";
                line.DispRect = new Rectangle(LineMargin, LineMargin + titleHeight + i * lineHeight, _rect.Width - 2 * LineMargin, lineHeight);
            }
        }

        protected void SetAlpha(byte alpha)
        {
            if (_back == null)
            {
                return;
            }
            _back.Alpha = (byte)(220 * alpha / 255);
            _titleNode.Alpha = alpha;
            foreach (DispNode line in _lineNodes)
            {
                line.Alpha = alpha;
            }
        }

        /// <summary>The box fades through the owning screen's effects.</summary>
        protected override void OnSetOwningScreen()
        {
            if (_effectScreen != null)
            {
                _effectScreen.RemoveDispEffect(this);
            }
            _effectScreen = _owningScreen;
            if (_effectScreen != null)
            {
                _effectScreen.AddDispEffect(this);
            }
        }

        /// <summary>The box follows its owning screen instead.</summary>
        public void SetParentState(Screen parent)
        {
        }

        /// <summary>Draws nothing: the box is drawn as a panel.</summary>
        public void Draw(SpriteBatch spriteBatch, int phase, Rectangle screenRect, Color pictureColor)
        {
        }

        /// <summary>Fades the box out after it has been shown for its hold time.</summary>
        public void Apply(GameTime gameTime)
        {
            if (_restartFade)
            {
                _shownAt = gameTime.TotalGameTime;
                _restartFade = false;
            }
            if (!_doFade || _rootDispNode == null || !_rootDispNode.IsVisible)
            {
                return;
            }
            TimeSpan fading = gameTime.TotalGameTime - _shownAt - _holdTime;
            if (fading <= TimeSpan.Zero)
            {
                return;
            }
            if (fading >= _fadeTime)
            {
                Hide();
                return;
            }
            SetAlpha((byte)(255 * (1.0 - fading.TotalMilliseconds / _fadeTime.TotalMilliseconds)));
        }
    }
}
