using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using WPPXNA.Disp;
using WPPXNA.Elements;

namespace WPPXNA.Engine
{
    /// <summary>
    /// Common base of State and Panel: a display tree, a tab order, a stack of panels opened on
    /// top of it, panels attached beside it, and display effects.
    /// </summary>
    public class Screen
    {
        protected WPP theApp;
        protected DispNode _rootDispNode;
        protected Stack<Panel> _MenuStack = new Stack<Panel>();
        protected List<Panel> _attachedPanels = new List<Panel>();
        protected List<DispButton> _tabOrder = new List<DispButton>();
        protected DispButton _currentButton;
        protected List<IDispEffect> _dispEffects = new List<IDispEffect>();

        public Screen(WPP app)
        {
            theApp = app;
        }

        public WPP TheApp
        {
            get { return theApp; }
        }

        /// <summary>The top stacked panel, or null.</summary>
        protected Panel curMenu
        {
            get { return _MenuStack.Count > 0 ? _MenuStack.Peek() : null; }
        }

        protected void CreateRootDispNode()
        {
            _rootDispNode = new DispNode();
        }

        /// <summary>Builds the display tree.</summary>
        public virtual void Initialize()
        {
        }

        /// <summary>Lets go of what Initialize bound.</summary>
        public virtual void DeInitialize()
        {
        }

        /// <summary>Re-lays out after a change of screen size; the base passes it to the panels.</summary>
        public virtual void Resize()
        {
            foreach (Panel p in _MenuStack.ToArray())
            {
                p.Resize();
            }
            foreach (Panel p in _attachedPanels.ToArray())
            {
                p.Resize();
            }
        }

        /// <summary>The target of every button built by this screen. The base ignores commands.</summary>
        public virtual void OnCommand(Point mousePt, WPP.CommandID CommandID, Element eSubject, Element eObject)
        {
        }

        /// <summary>
        /// A dragged button was let go over target (null when over nothing). It is called on the
        /// dragged button's cmdTarget. The base ignores it.
        /// </summary>
        public virtual void OnDrop(Point mousePt, DispButton dragged, DispNode target)
        {
        }

        /// <summary>
        /// The top stacked panel gets the key first; a modal one keeps it even when it does not
        /// use it. Otherwise Tab, Shift+Tab and the arrows move through the tab order and Enter or
        /// Space clicks the current button.
        /// </summary>
        public virtual bool OnKeyDown(GameTime gameTime, Keys keyDown, KeyboardState kbdState, MouseState mouseState, GamePadState gamepad1State)
        {
            Panel top = curMenu;
            if (top != null)
            {
                if (top.OnKeyDown(gameTime, keyDown, kbdState, mouseState, gamepad1State) || top.bModal)
                {
                    return true;
                }
            }
            switch (keyDown)
            {
                case Keys.Tab:
                    bool back = kbdState.IsKeyDown(Keys.LeftShift) || kbdState.IsKeyDown(Keys.RightShift);
                    return MoveFocus(back ? -1 : 1);
                case Keys.Down:
                case Keys.Right:
                    return MoveFocus(1);
                case Keys.Up:
                case Keys.Left:
                    return MoveFocus(-1);
                case Keys.Enter:
                case Keys.Space:
                    if (_currentButton != null && _currentButton.Enabled && _currentButton.IsVisible && _currentButton.cmdTarget != null)
                    {
                        _currentButton.cmdTarget.OnCommand(_currentButton.ScreenPos, _currentButton.cmdID,
                            _currentButton.SubjectElement, _currentButton.ObjectElement);
                        return true;
                    }
                    break;
            }
            return false;
        }

        /// <summary>Moves the focus to the next or previous visible, enabled button, wrapping round.</summary>
        protected bool MoveFocus(int step)
        {
            int count = _tabOrder.Count;
            int start = _tabOrder.IndexOf(_currentButton);
            if (start < 0)
            {
                start = step > 0 ? -1 : count;
            }
            for (int n = 1; n <= count; n++)
            {
                int i = ((start + step * n) % count + count) % count;
                DispButton b = _tabOrder[i];
                if (b.Enabled && b.IsVisible)
                {
                    SetCurrentButton(b);
                    return true;
                }
            }
            return false;
        }

        /// <summary>Puts a button at the end of the tab order (once).</summary>
        public void AddButtonToTabOrderList(DispButton button)
        {
            if (button != null && !_tabOrder.Contains(button))
            {
                _tabOrder.Add(button);
            }
        }

        /// <summary>Puts a button at the front of the tab order.</summary>
        public void InsertButtonInTabOrderList(DispButton button)
        {
            if (button != null)
            {
                _tabOrder.Remove(button);
                _tabOrder.Insert(0, button);
            }
        }

        /// <summary>Takes a button out of the tab order, and the focus from it.</summary>
        public void RemoveButtonFromTabOrderList(DispButton button)
        {
            _tabOrder.Remove(button);
            if (button != null && button == _currentButton)
            {
                SetCurrentButton(null);
            }
        }

        /// <summary>A standard menu button (button background, menu colours) that sends id to this screen.</summary>
        protected DispButton CreateMenuButton(string text, WPP.CommandID id, SpriteFont font)
        {
            DispButton button = new DispButton();
            button.Picture = theApp.GameContent.Load<Texture2D>("Content\\Backgrounds\\NewButtonBack");
            button.PictureColor = Color.White;
            button.AlwaysUseNormalColorForPicture = true;
            button.SetStandardColors(theApp);
            button.Font = font;
            button.Text = text;
            button.cmdID = id;
            button.cmdTarget = this;
            return button;
        }

        /// <summary>Gives a button the keyboard focus; null leaves no button focused.</summary>
        public void SetCurrentButton(DispButton button)
        {
            if (_currentButton != null)
            {
                _currentButton.HasFocus = false;
            }
            _currentButton = button;
            if (_currentButton != null)
            {
                _currentButton.HasFocus = true;
            }
        }

        /// <summary>Pushes a panel on top of this screen.</summary>
        public virtual void OpenStackedPanel(Panel panel)
        {
            if (panel == null)
            {
                return;
            }
            if (panel.OwningScreen != this)
            {
                panel.OwningScreen = this;
            }
            _attachedPanels.Remove(panel);
            if (!_MenuStack.Contains(panel))
            {
                _MenuStack.Push(panel);
            }
        }

        /// <summary>Closes the top stacked panel, uncovering the one below.</summary>
        public virtual void CloseStackedPanel()
        {
            if (_MenuStack.Count > 0)
            {
                _MenuStack.Pop().OwningScreen = null;
            }
        }

        /// <summary>Closes every stacked panel, without going through CloseStackedPanel.</summary>
        public virtual void ClosePanelStack()
        {
            while (_MenuStack.Count > 0)
            {
                _MenuStack.Pop().OwningScreen = null;
            }
        }

        internal bool IsTopPanel(Panel panel)
        {
            return panel != null && curMenu == panel;
        }

        /// <summary>Called by Panel.OwningScreen when a panel takes this screen as its owner.</summary>
        internal void AttachPanel(Panel panel)
        {
            if (!_MenuStack.Contains(panel) && !_attachedPanels.Contains(panel))
            {
                _attachedPanels.Add(panel);
            }
        }

        /// <summary>
        /// Called by Panel.OwningScreen when a panel leaves this screen: it comes off the stack or
        /// the attached list, and its buttons leave this screen's tab order.
        /// </summary>
        internal void DetachPanel(Panel panel)
        {
            _attachedPanels.Remove(panel);
            if (_MenuStack.Contains(panel))
            {
                Panel[] rest = _MenuStack.ToArray();
                _MenuStack.Clear();
                for (int i = rest.Length - 1; i >= 0; i--)
                {
                    if (rest[i] != panel)
                    {
                        _MenuStack.Push(rest[i]);
                    }
                }
            }
            foreach (DispButton b in _tabOrder.ToArray())
            {
                if (b.cmdTarget == panel)
                {
                    RemoveButtonFromTabOrderList(b);
                }
            }
        }

        /// <summary>Adds an effect to those applied every update (once).</summary>
        public void AddDispEffect(IDispEffect effect)
        {
            if (effect != null && !_dispEffects.Contains(effect))
            {
                _dispEffects.Add(effect);
                effect.SetParentState(this);
            }
        }

        /// <summary>Drops an effect.</summary>
        public void RemoveDispEffect(IDispEffect effect)
        {
            _dispEffects.Remove(effect);
        }

        /// <summary>Applies the effects of this screen and its panels; completed ones are dropped.</summary>
        internal void ApplyEffects(GameTime gameTime)
        {
            foreach (IDispEffect effect in _dispEffects.ToArray())
            {
                effect.Apply(gameTime);
                DispEffectObject deo = effect as DispEffectObject;
                if (deo != null && deo.IsComplete)
                {
                    _dispEffects.Remove(effect);
                }
            }
            foreach (Panel p in _attachedPanels.ToArray())
            {
                p.ApplyEffects(gameTime);
            }
            foreach (Panel p in _MenuStack.ToArray())
            {
                p.ApplyEffects(gameTime);
            }
        }

        /// <summary>
        /// Deepest node under the point: the stacked panels from the top (a modal one hides all
        /// below it), then the attached panels, then this screen's own tree.
        /// </summary>
        internal DispNode HitTestLayers(Point pt, DispNode ignoreNode)
        {
            DispNode hit;
            foreach (Panel p in _MenuStack.ToArray())
            {
                hit = p.HitTestLayers(pt, ignoreNode);
                if (hit != null || p.bModal)
                {
                    return hit;
                }
            }
            for (int i = _attachedPanels.Count - 1; i >= 0; i--)
            {
                hit = _attachedPanels[i].HitTestLayers(pt, ignoreNode);
                if (hit != null)
                {
                    return hit;
                }
            }
            return _rootDispNode != null ? _rootDispNode.HitTest(pt, ignoreNode) : null;
        }

        /// <summary>
        /// Draws one z pass: this screen's tree, the attached panels, then the stacked panels from
        /// the bottom up, each with a dark layer first if it dims what lies below.
        /// </summary>
        internal void DrawLayers(SpriteBatch spriteBatch, uint zOrder, Texture2D dimTexture)
        {
            if (_rootDispNode != null && _rootDispNode.IsVisible)
            {
                _rootDispNode.Draw(spriteBatch, zOrder);
            }
            foreach (Panel p in _attachedPanels.ToArray())
            {
                p.DrawLayers(spriteBatch, zOrder, dimTexture);
            }
            Panel[] stack = _MenuStack.ToArray();
            for (int i = stack.Length - 1; i >= 0; i--)
            {
                if (stack[i].DimBackground && zOrder == 0 && dimTexture != null)
                {
                    spriteBatch.Draw(dimTexture, theApp.ScreenRect, new Color(0, 0, 0, 140));
                }
                stack[i].DrawLayers(spriteBatch, zOrder, dimTexture);
            }
        }

        /// <summary>Draws the effects that draw themselves: nodes outside any tree.</summary>
        internal void DrawEffects(SpriteBatch spriteBatch)
        {
            foreach (IDispEffect effect in _dispEffects.ToArray())
            {
                DispNode node = effect as DispNode;
                if (node != null && node.Parent == null && node.IsVisible)
                {
                    effect.Draw(spriteBatch, 0, node.ScreenRect, Color.White);
                }
            }
            foreach (Panel p in _attachedPanels.ToArray())
            {
                p.DrawEffects(spriteBatch);
            }
            Panel[] stack = _MenuStack.ToArray();
            for (int i = stack.Length - 1; i >= 0; i--)
            {
                stack[i].DrawEffects(spriteBatch);
            }
        }

        protected void OnMenuIn()
        {
            theApp.PlayCue(WPP.AudioCues.MenuIn);
        }

        protected void OnMenuOut()
        {
            theApp.PlayCue(WPP.AudioCues.MenuOut);
        }

        protected void OnMenuClick()
        {
            theApp.PlayCue(WPP.AudioCues.StdClick);
        }

        protected void OnAltMenuClick(WPP.AudioCues cue)
        {
            theApp.PlayCue(cue);
        }
    }
}
