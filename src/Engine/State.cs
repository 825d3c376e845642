using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using WPPXNA.Disp;

namespace WPPXNA.Engine
{
    /// <summary>
    /// The application's current top-level screen. WPP calls only Update and Draw; Update turns
    /// keys, hover, clicks and drags into OnKeyDown, OnCommand and OnDrop calls.
    /// </summary>
    public class State : Screen
    {
        /// <summary>Highest z pass drawn.</summary>
        public const uint MaxZOrder = 1;
        const int DragThreshold = 4;

        protected List<Keys> _activeKeys;
        protected GameTime _lastUpdateTime;
        protected SpriteBatch _spriteBatch;
        protected Texture2D _dimTexture;

        KeyboardState _prevKeys;
        MouseState _prevMouse;
        DispButton _hoverButton;
        DispButton _pressButton;
        DispButton _rightPressButton;
        DispButton _dragButton;
        Point _pressPoint;
        Rectangle _dragStartRect;
        DispNode _overrideHitTestTarget;

        /// <summary>While set, every click goes to this node's command instead of the tree.</summary>
        public DispNode OverrideHitTestTarget
        {
            get { return _overrideHitTestTarget; }
            set { _overrideHitTestTarget = value; }
        }

        public State(WPP app)
            : base(app)
        {
        }

        /// <summary>Starts the tab order over and sets the keys this state reacts to.</summary>
        public override void Initialize()
        {
            _tabOrder.Clear();
            SetCurrentButton(null);
            InitActiveKeys();
        }

        /// <summary>Navigation keys; subclasses add their shortcuts after calling this.</summary>
        public virtual void InitActiveKeys()
        {
            _activeKeys = new List<Keys>();
            _activeKeys.Add(Keys.Tab);
            _activeKeys.Add(Keys.Up);
            _activeKeys.Add(Keys.Down);
            _activeKeys.Add(Keys.Left);
            _activeKeys.Add(Keys.Right);
            _activeKeys.Add(Keys.Enter);
            _activeKeys.Add(Keys.Space);
            _activeKeys.Add(Keys.Escape);
        }

        /// <summary>Creates the sprite batch and the texture of the dark layer.</summary>
        public virtual void LoadGraphicsContent(bool loadAllContent)
        {
            if (_spriteBatch == null)
            {
                _spriteBatch = new SpriteBatch(theApp.GraphicsDevice);
                _dimTexture = new Texture2D(theApp.GraphicsDevice, 1, 1);
                _dimTexture.SetData(new Color[] { Color.White });
            }
        }

        /// <summary>Frees the sprite batch and the dark layer.</summary>
        public virtual void UnloadGraphicsContent(bool unloadAllContent)
        {
            if (_spriteBatch != null)
            {
                _spriteBatch.Dispose();
                _dimTexture.Dispose();
                _spriteBatch = null;
                _dimTexture = null;
            }
        }

        /// <summary>The root covers the whole screen; open panels re-centre.</summary>
        public override void Resize()
        {
            if (_rootDispNode != null)
            {
                _rootDispNode.DispRect = theApp.ScreenRect;
            }
            base.Resize();
        }

        /// <summary>Brings the display up to date with the game.</summary>
        public virtual void Refresh()
        {
        }

        /// <summary>Shows the network state; the base has none to show.</summary>
        public virtual void ShowNetworkStatus()
        {
        }

        protected string NetworkStatusText()
        {
            return "";
        }

        /// <summary>Asks for quiet default clicks; no click sound depends on it.</summary>
        protected void SetSoftClick()
        {
        }

        /// <summary>X inside node for something width wide against its right edge.</summary>
        protected int XFromRight(DispNode node, int width)
        {
            return node.DispRect.Width - width;
        }

        protected int XFromRight(int width)
        {
            return theApp.ScreenRect.Width - width;
        }

        protected int YFromBottom(int height)
        {
            return theApp.ScreenRect.Height - height;
        }

        /// <summary>Begins a sprite batch the way every state draws: non-premultiplied alpha.</summary>
        public static void BeginSpriteBatch(SpriteBatch spriteBatch)
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearClamp,
                DepthStencilState.None, RasterizerState.CullNone);
        }

        /// <summary>
        /// Applies the effects, then passes newly pressed active keys to OnKeyDown, then handles
        /// the mouse: hover, click, right click and drag and drop.
        /// </summary>
        public virtual void Update(GameTime gameTime, KeyboardState kbdState, MouseState mouseState, GamePadState gamepad1State)
        {
            _lastUpdateTime = gameTime;
            ApplyEffects(gameTime);

            if (_activeKeys == null)
            {
                InitActiveKeys();
            }
            // A set, because MapBoard adds Escape again after the base keys: one press, one call.
            foreach (Keys key in new HashSet<Keys>(_activeKeys))
            {
                if (kbdState.IsKeyDown(key) && !_prevKeys.IsKeyDown(key))
                {
                    OnKeyDown(gameTime, key, kbdState, mouseState, gamepad1State);
                }
            }
            _prevKeys = kbdState;

            UpdateMouse(mouseState);
            _prevMouse = mouseState;
        }

        void UpdateMouse(MouseState ms)
        {
            Point pt = new Point(ms.X, ms.Y);
            bool leftDown = ms.LeftButton == ButtonState.Pressed;
            bool leftWasDown = _prevMouse.LeftButton == ButtonState.Pressed;
            bool rightDown = ms.RightButton == ButtonState.Pressed;
            bool rightWasDown = _prevMouse.RightButton == ButtonState.Pressed;

            if (OverrideHitTestTarget != null)
            {
                SetHover(null, pt);
                DispButton router = OverrideHitTestTarget as DispButton;
                if (leftDown && !leftWasDown && router != null && router.cmdTarget != null)
                {
                    router.cmdTarget.OnCommand(pt, router.cmdID, router.SubjectElement, router.ObjectElement);
                }
                return;
            }

            if (_dragButton != null)
            {
                Rectangle r = _dragStartRect;
                r.Offset(pt.X - _pressPoint.X, pt.Y - _pressPoint.Y);
                _dragButton.DispRect = r;
                if (!leftDown)
                {
                    DispButton dragged = _dragButton;
                    _dragButton = null;
                    dragged.IsPressed = false;
                    dragged.DispRect = _dragStartRect;
                    DispNode target = HitTestLayers(pt, dragged);
                    if (dragged.cmdTarget != null)
                    {
                        dragged.cmdTarget.OnDrop(pt, dragged, target);
                    }
                }
                return;
            }

            DispButton hitButton = HitTestLayers(pt, null) as DispButton;
            SetHover(hitButton, pt);

            if (leftDown && !leftWasDown)
            {
                SetPressed(hitButton != null && hitButton.Enabled ? hitButton : null);
                _pressPoint = pt;
            }
            else if (leftDown && _pressButton != null && _pressButton.Dragable
                && (Math.Abs(pt.X - _pressPoint.X) > DragThreshold || Math.Abs(pt.Y - _pressPoint.Y) > DragThreshold))
            {
                _dragButton = _pressButton;
                _dragStartRect = _dragButton.DispRect;
                _pressButton = null;
                SetHover(null, pt);
            }
            else if (!leftDown && leftWasDown)
            {
                DispButton pressed = _pressButton;
                SetPressed(null);
                if (pressed != null && pressed == hitButton && pressed.Enabled && pressed.cmdTarget != null)
                {
                    pressed.cmdTarget.OnCommand(pt, pressed.cmdID, pressed.SubjectElement, pressed.ObjectElement);
                }
            }

            if (rightDown && !rightWasDown)
            {
                _rightPressButton = hitButton;
            }
            else if (!rightDown && rightWasDown)
            {
                DropTarget dt = hitButton as DropTarget;
                if (dt != null && dt == _rightPressButton && dt.Enabled && dt.cmdTarget != null
                    && dt.CmdID_B != WPP.CommandID.None)
                {
                    dt.cmdTarget.OnCommand(pt, dt.CmdID_B, dt.SubjectElement, dt.ObjectElement);
                }
                _rightPressButton = null;
            }
        }

        void SetPressed(DispButton button)
        {
            if (_pressButton != null)
            {
                _pressButton.IsPressed = false;
            }
            _pressButton = button;
            if (button != null)
            {
                button.IsPressed = true;
            }
        }

        /// <summary>Highlights the button under the mouse and sends its hover command once on entry.</summary>
        void SetHover(DispButton button, Point pt)
        {
            if (button == _hoverButton)
            {
                return;
            }
            if (_hoverButton != null)
            {
                _hoverButton.IsHighlighted = false;
            }
            _hoverButton = button;
            if (button != null && button.Enabled)
            {
                button.IsHighlighted = true;
                if (button.hoverCmdID != WPP.CommandID.None && button.cmdTarget != null)
                {
                    button.cmdTarget.OnCommand(pt, button.hoverCmdID, button.SubjectElement, button.ObjectElement);
                }
            }
        }

        /// <summary>One sprite batch, z pass by z pass, with the self-drawing effects last.</summary>
        public virtual void Draw(GameTime gameTime)
        {
            if (_spriteBatch == null)
            {
                return;
            }
            BeginSpriteBatch(_spriteBatch);
            try
            {
                for (uint z = 0; z <= MaxZOrder; z++)
                {
                    DrawLayers(_spriteBatch, z, _dimTexture);
                }
                DrawEffects(_spriteBatch);
            }
            finally
            {
                _spriteBatch.End();
            }
        }
    }
}
