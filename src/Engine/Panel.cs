using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace WPPXNA.Engine
{
    /// <summary>
    /// A sub-screen owned by a State (or another screen): stacked on top of it through
    /// OpenStackedPanel, or attached beside it by setting OwningScreen.
    /// </summary>
    public class Panel : Screen
    {
        protected Screen _owningScreen;
        /// <summary>A modal panel takes all input meant for what lies below it.</summary>
        public bool bModal;
        /// <summary>Draws a dark layer over what lies below the panel.</summary>
        public bool DimBackground;

        public Panel(WPP app)
            : base(app)
        {
        }

        /// <summary>
        /// Setting it leaves the old owner (its stack included) and attaches the panel to the new
        /// one beside its tree; null closes the panel.
        /// </summary>
        public Screen OwningScreen
        {
            get { return _owningScreen; }
            set
            {
                if (_owningScreen != null && _owningScreen != value)
                {
                    _owningScreen.DetachPanel(this);
                }
                _owningScreen = value;
                if (_owningScreen != null)
                {
                    _owningScreen.AttachPanel(this);
                }
                OnSetOwningScreen();
            }
        }

        protected virtual void OnSetOwningScreen()
        {
        }

        /// <summary>Creates a fresh root node; repeating it starts the panel over.</summary>
        public override void Initialize()
        {
            CreateRootDispNode();
            _tabOrder.Clear();
            _currentButton = null;
        }

        /// <summary>Takes the panel off its owner.</summary>
        public override void DeInitialize()
        {
            OwningScreen = null;
        }

        /// <summary>A panel opens further panels on its owner, on top of itself.</summary>
        public override void OpenStackedPanel(Panel panel)
        {
            if (_owningScreen != null)
            {
                _owningScreen.OpenStackedPanel(panel);
            }
            else
            {
                base.OpenStackedPanel(panel);
            }
        }

        /// <summary>Escape acts as Back; other keys navigate the panel's own buttons.</summary>
        public override bool OnKeyDown(GameTime gameTime, Keys keyDown, KeyboardState kbdState, MouseState mouseState, GamePadState gamepad1State)
        {
            if (keyDown == Keys.Escape)
            {
                OnCommand(Point.Zero, WPP.CommandID.Back, null, null);
                return true;
            }
            return base.OnKeyDown(gameTime, keyDown, kbdState, mouseState, gamepad1State);
        }

        /// <summary>Closes this panel through the owner's CloseStackedPanel when it is on top.</summary>
        protected void TellOwnerToCloseUs()
        {
            if (_owningScreen == null)
            {
                return;
            }
            if (_owningScreen.IsTopPanel(this))
            {
                _owningScreen.CloseStackedPanel();
            }
            else
            {
                OwningScreen = null;
            }
        }

        /// <summary>Opens a panel on top of this one, so closing it comes back here.</summary>
        protected void TellOwnerToTransitionTo(Panel panel)
        {
            if (_owningScreen != null)
            {
                _owningScreen.OpenStackedPanel(panel);
            }
        }

        protected void TellOwnerToCloseStackAndTransitionTo(Panel panel)
        {
            Screen owner = _owningScreen;
            if (owner != null)
            {
                owner.ClosePanelStack();
                owner.OpenStackedPanel(panel);
            }
        }
    }
}
