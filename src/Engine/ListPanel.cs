/*
 * Shows a scrollable list through a fixed pool of MaxVisibleEntries buttons that are rebound to
 * list items as the view moves. Subclasses supply the item count through NumListItems and bind an
 * item to a button in AttachItem. Initialize builds the frame, optionally inside a full-screen
 * dismiss target, adds the title and calls RecalcList. RecalcList creates the pool and the arrows
 * on first use, hides everything, then shows and binds buttons for the current scroll position.
 * After every rebinding, the enabled buttons are re-registered in the owning screen's tab order.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System.Collections.Generic;
using WPPXNA.Elements;
using WPPXNA.Disp;

namespace WPPXNA.Engine
{
    public class ListPanel : Panel
    {
        protected bool _isModal;
        protected bool _isStandalone;

        /// <summary>
        /// The vertical space above the first button: 40 when the title shows and 0 otherwise.
        /// titleXOff shifts the buttons and arrows to the right.
        /// </summary>
        protected int titleYOff;
        protected int titleXOff;
        protected bool _showTitle;
        
        protected Point _position;
        
        protected int ButtonWidth;
        protected int ButtonHeight;
        protected int ButtonXMargin;

        /// <summary>
        /// The bottom edge of the button area: titleYOff plus one ButtonHeight for each visible
        /// entry.
        /// </summary>
        protected int PanelBottom;
        protected int MaxVisibleEntries;

        protected DispNode _titleDispNode;
        protected string _titleText;
        
        protected DispNode _menuBack;
        protected bool _bNeedScrolls;
        protected DispButton _scrollUp;
        protected DispButton _scrollDown;
        protected List<DispButton> _buttons;
        
        /// <summary>
        /// _scrollPos is the list index bound to the first button and runs from 0 to _maxScrollPos.
        /// Both are 0 when the list fits without arrows.
        /// </summary>
        protected int _scrollPos;
        protected int _maxScrollPos;



        
        /// <summary>
        /// The buttons this panel last inserted into the owning screen's tab order, kept so the
        /// next sync can remove exactly those before adding the current ones.
        /// </summary>
        private List<DispButton> attachedButtons = new List<DispButton>();

        public ListPanel(WPP app)
            : base(app)
        {
            _buttons = new List<DispButton>();

            _isModal = false;
            _showTitle = true;

            _isStandalone = true;

            titleYOff = 40;
            titleXOff = 0;

            _showTitle = true;
        }

        public bool IsModal
        {
            get
            {
                return _isModal;
            }
            set
            {
                _isModal = value;
            }
        }

        public bool IsStandalone
        {
            get
            {
                return _isStandalone;
            }
            set
            {
                _isStandalone = value;
            }
        }

        /// <summary>
        /// A new offset moves the list buttons only at the next AttachItemsToButtons. The scroll
        /// arrows and the frame height are fixed when they are created and do not move.
        /// </summary>
        public bool ShowTitle
        {
            get
            {
                return _showTitle;
            }
            set
            {
                _showTitle = value;
                if (_titleDispNode != null)
                {
                    _titleDispNode.IsVisible = _showTitle;
                }

                if (_showTitle)
                {
                    titleYOff = 40;
                }
                else
                {
                    titleYOff = 0;
                }
            }
        }
        public Point Position
        {
            get
            {
                return _position;
            }
            set
            {
                _position = value;
            }
        }

        /// <summary>
        /// Before Initialize the text is only stored; Initialize copies it into the title node.
        /// </summary>
        public string Title
        {
            get
            {
                return _titleText;
            }
            set
            {
                _titleText = value;
                if (_titleDispNode != null)
                {
                    _titleDispNode.Text = value;
                }
            }
        }



        /// <summary>
        /// Returns until Initialize has created _menuBack. The pool is built only while _buttons is
        /// empty, so a subclass that fills _buttons first keeps its own buttons. Each arrow is
        /// created once. PanelBottom is recomputed on every call.
        /// </summary>
        protected virtual void CreateButtons()
        {
            if (_menuBack == null)
            {
                return;
            }



            PanelBottom = titleYOff + (ButtonHeight * MaxVisibleEntries);

            if (_buttons.Count == 0)
            {

                // Buttons start hidden and stacked from titleYOff; AttachItemsToButtons later
                // shows them and resets their Y.
                int ypos = titleYOff;

                for (int i = 0; i < MaxVisibleEntries; i++)
                {
                    DispButton nextButton = new DispButton();

                    nextButton.DispRect = new Rectangle(ButtonXMargin + titleXOff, ypos, ButtonWidth, ButtonHeight - 5);
                    nextButton.IsVisible = false;
                    nextButton.TextColor = Color.White;
                    nextButton.Font = theApp.MenuFont;
                    nextButton.SetStandardColors(theApp);
                    nextButton.cmdTarget = this;

                    _menuBack.AddChild(nextButton);
                    _buttons.Add(nextButton);

                    ypos += ButtonHeight;
                }
            }

            if (_scrollUp == null)
            {
                _scrollUp = new DispButton();
                // The up arrow is half a button tall at the top of the button area, and the down
                // arrow ends just above PanelBottom. With ButtonHeight 70, titleYOff 40 and 8
                // entries, PanelBottom is 600. The up arrow then spans y 40 to 70 and the down
                // arrow y 565 to 595.
                _scrollUp.DispRect = new Rectangle(ButtonXMargin + titleXOff, titleYOff, ButtonWidth, ButtonHeight / 2 - 5);
                _scrollUp.IsVisible = false;

                _scrollUp.Picture = theApp.GameContent.Load<Texture2D>("Content\\Graphics\\ScrollUp");
                    _scrollUp.TextColor = Color.White;
                    _scrollUp.NormalColor = Color.White;
                    _scrollUp.HighlightColor = Color.Yellow;
                    _scrollUp.SelectedColor = Color.Red;
                    _scrollUp.DisabledColor = Color.Gray;

                _scrollUp.cmdID = WPP.CommandID.ScrollUp;
                _scrollUp.cmdTarget = this;
                _scrollUp.SetStandardColors(theApp);

                _menuBack.AddChild(_scrollUp);

            }

            if (_scrollDown == null)
            {
                _scrollDown = new DispButton();
                _scrollDown.DispRect = new Rectangle(ButtonXMargin + titleXOff, PanelBottom - (ButtonHeight / 2), ButtonWidth, ButtonHeight / 2 - 5);
                _scrollDown.IsVisible = false;
                _scrollDown.Picture = theApp.GameContent.Load<Texture2D>("Content\\Graphics\\ScrollDown");
                    _scrollDown.TextColor = Color.White;
                    _scrollDown.NormalColor = Color.White;
                    _scrollDown.HighlightColor = Color.Yellow;
                    _scrollDown.SelectedColor = Color.Red;
                    _scrollDown.DisabledColor = Color.Gray;

                _scrollDown.cmdID = WPP.CommandID.ScrollDown;
                _scrollDown.cmdTarget = this;
                _scrollDown.SetStandardColors(theApp);

                _menuBack.AddChild(_scrollDown);
            }

        }


        protected virtual void HideButtons()
        {
            foreach (DispButton nextButton in _buttons)
            {
                nextButton.IsVisible = false;
            }
            if (_scrollUp != null)
            {
                _scrollUp.IsVisible = false;
            }
            if (_scrollDown != null)
            {
                _scrollDown.IsVisible = false;
            }

        }

        /// <summary>
        /// Full re-layout: hides the pool, decides whether arrows are needed, clamps the scroll
        /// position and rebinds buttons with fresh Y positions. With 8 entries and 12 items, arrows
        /// show and _maxScrollPos = 12 - 8 + 1 = 5. Seven buttons start half a row down, so two
        /// half-height arrows and 7 rows fill the 8-row area, and scroll position 5 shows items 5
        /// to 11.
        /// </summary>
        public virtual void RecalcList()
        {

            CreateButtons();

            // Before Initialize there are no buttons or scroll arrows to lay out.
            if (_menuBack == null)
            {
                return;
            }

            HideButtons();

            int numItems = NumListItems();

            _bNeedScrolls = (numItems > MaxVisibleEntries);

            if (_bNeedScrolls)
            {
                _scrollUp.IsVisible = true;
                _scrollDown.IsVisible = true;

                _maxScrollPos = numItems - MaxVisibleEntries + 1;

                // Keeps the view in range when the list has shrunk since the last layout.
                if (_scrollPos > _maxScrollPos)
                {
                    _scrollPos = _maxScrollPos;
                }

                AttachItemsToButtons(MaxVisibleEntries - 1, titleYOff + (ButtonHeight / 2));

                SetScrollButtonEnabledState();
            }
            else
            {
                _scrollUp.IsVisible = false;
                _scrollDown.IsVisible = false;

                // A list that fits always shows from its first item.
                _scrollPos = 0;
                _maxScrollPos = 0;

                AttachItemsToButtons(MaxVisibleEntries, titleYOff);
            }

        }

        protected virtual void AttachItem(DispButton db, int listIdx)
        {

        }

        /// <summary>
        /// Shows and enables the first min(iNumVisibleButtons, item count) buttons, stacks them one
        /// ButtonHeight apart from iFirstButtonYPos and binds button i to item i + _scrollPos. The
        /// remaining buttons are hidden and disabled, so an empty list leaves every button hidden.
        /// </summary>
        protected virtual void AttachItemsToButtons(int iNumVisibleButtons, int iFirstButtonYPos)
        {
            int ypos = iFirstButtonYPos;

            int buttonIdx = 0;

            int maxButtonIdx = iNumVisibleButtons;

            int numItems = NumListItems();

            if (numItems < iNumVisibleButtons)
            {
                maxButtonIdx = numItems;
            }

            foreach (DispButton db in _buttons)
            {

                if (buttonIdx < maxButtonIdx)
                {
                    db.IsVisible = true;
                    db.Enabled = true;

                    Rectangle bounds = db.DispRect;
                    bounds.Y = ypos;
                    db.DispRect = bounds;

                    ypos += ButtonHeight;

                    AttachItem(db, buttonIdx + _scrollPos);
                }
                else
                {
                    db.IsVisible = false;
                    db.Enabled = false;
                }

                buttonIdx++;
            }

            // The tab order is rebuilt because the set of enabled buttons may have changed.
            AddButtonsToTabOrder();
        }


        /// <summary>
        /// Rebinds after a scroll without moving any button. It relies on the scrolling layout of
        /// MaxVisibleEntries - 1 shown buttons that RecalcList set up.
        /// </summary>
        protected virtual void ReattachItemsToButtonsAfterScroll()
        {

            int buttonIdx = 0;

            int maxButtonIdx = MaxVisibleEntries - 1;

            int numItems = NumListItems();

            if (numItems < maxButtonIdx)
            {
                maxButtonIdx = numItems;
            }

            foreach (DispButton db in _buttons)
            {

                if (buttonIdx < maxButtonIdx)
                {
                    db.IsVisible = true;
                    db.Enabled = true;

                    AttachItem(db, buttonIdx + _scrollPos);
                }
                else
                {
                    db.IsVisible = false;
                    db.Enabled = false;
                }

                buttonIdx++;
            }

            AddButtonsToTabOrder();
        }


        /// <summary>
        /// ButtonWidth, ButtonHeight, MaxVisibleEntries, the margins and the position must be set
        /// before this runs, since the frame size and the pool are derived from them here.
        /// </summary>
        public override void Initialize()
        {
            if (_isModal)
            {
                // A modal panel is rooted in a full-screen background target whose click sends
                // Dismiss to this panel, with the frame as its child. Otherwise the base root node
                // is the frame itself.
                DropTarget backgroundTarget = new DropTarget();
                backgroundTarget.BackgroundButton = true;
                backgroundTarget.cmdID = WPP.CommandID.Dismiss;
                backgroundTarget.DispRect = theApp.ScreenRect;
                backgroundTarget.cmdTarget = this;

                _rootDispNode = backgroundTarget;

                _menuBack = new DispNode();
                _rootDispNode.AddChild(_menuBack);
            }
            else
            {
                base.Initialize();
                _menuBack = _rootDispNode;
            }
            
            PanelBottom = (ButtonHeight * MaxVisibleEntries) + titleYOff;

            // The frame is the button width plus, only when there is a side margin, both margins,
            // 4 pixels and the title column. ShipReportList gets 320 + 100 + 4 + 0 = 424.
            int width = ButtonWidth;

            if (ButtonXMargin > 0)
            {
                width += ((2 * ButtonXMargin) + 4) + titleXOff;
            }

            _menuBack.DispRect = new Rectangle(_position.X, _position.Y, width, PanelBottom);

            if (_isStandalone)
            {
                _menuBack.Picture = theApp.GameContent.Load<Texture2D>("Content\\Backgrounds\\TFListBackground");
                _menuBack.TextColor = Color.White;
            }

            

            _titleDispNode = new DispNode();
            _titleDispNode.Text = Title;
            _titleDispNode.Font = theApp.PanelHeading;
             
            // The title strip is 40 pixels high, matching the titleYOff used while the title
            // shows.
            _titleDispNode.DispRect = new Rectangle(ButtonXMargin, 0, ButtonWidth, 40);
            _titleDispNode.TextColor = Color.White;
            _titleDispNode.IsVisible = _showTitle;

            _menuBack.AddChild(_titleDispNode);

            // Runs last so the frame, title and position exist when the buttons are created and
            // placed.
            RecalcList();
        }




        /// <summary>
        /// Down is disabled at _maxScrollPos and up at 0, so neither arrow can move the view out of
        /// range.
        /// </summary>
        protected virtual void SetScrollButtonEnabledState()
        {
            if (_scrollPos == _maxScrollPos)
            {
                _scrollDown.Enabled = false;
            }
            else
            {
                _scrollDown.Enabled = true;
            }

            if (_scrollPos == 0)
            {
                _scrollUp.Enabled = false;
            }
            else
            {
                _scrollUp.Enabled = true;
            }

        }

        /// <summary>
        /// Each step moves the view by one item and rebinds in place; at either end the command
        /// does nothing.
        /// </summary>
        protected virtual void HandleScrollUp()
        {
            if (_scrollPos > 0)
            {
                _scrollPos--;

                ReattachItemsToButtonsAfterScroll();

                SetScrollButtonEnabledState();
            }
        }

        protected virtual void HandleScrollDown()
        {
            if (_scrollPos < _maxScrollPos)
            {
                _scrollPos++;

                ReattachItemsToButtonsAfterScroll();

                SetScrollButtonEnabledState();
            }
        }

        /// <summary>
        /// Jumps straight to the last position. When the list fits, both positions are 0 and
        /// nothing changes.
        /// </summary>
        public void ScrollToBottom()
        {
            if (_scrollPos != _maxScrollPos)
            {
                _scrollPos = _maxScrollPos;

                ReattachItemsToButtonsAfterScroll();
                SetScrollButtonEnabledState();
            }
        }


        /// <summary>
        /// Commands this panel does not handle go to the owning screen and are dropped when there
        /// is none.
        /// </summary>
        void PassCommandToOwner(Point mousePt, WPP.CommandID CommandID, Element eSubject, Element eObject)
        {
            if (_owningScreen != null)
            {
                _owningScreen.OnCommand(mousePt, CommandID, eSubject, eObject);
            }

        }


        /// <summary>
        /// Removes the buttons this panel added last time, gathers the currently enabled buttons in
        /// reverse pool order and inserts each into the owning screen's list. Does nothing without
        /// an owning screen, so buttons laid out before the panel has an owner are registered only
        /// at a later layout or scroll.
        /// </summary>
        public void AddButtonsToTabOrder()
        {
            if ((_buttons != null) && (_owningScreen != null))
            {
                foreach (DispButton db in attachedButtons)
                {
                    _owningScreen.RemoveButtonFromTabOrderList(db);
                }

                attachedButtons.Clear();

                foreach (DispButton db in _buttons) 
				{
					if (db.Enabled)
					{
						attachedButtons.Insert(0, db);
					}
				}

                foreach (DispButton db in attachedButtons)
                {
                    _owningScreen.InsertButtonInTabOrderList(db);
                }
            }
        }

        /// <summary>
        /// The default dismissal only detaches the panel from its owning screen.
        /// </summary>
        protected virtual void HandleDismiss()
        {
            OwningScreen = null;
        }

        public void Dismiss()
        {
            HandleDismiss();
        }

        public override void OnCommand(Point mousePt, WPP.CommandID CommandID, Element eSubject, Element eObject)
        {

            switch (CommandID)
            {
                case WPP.CommandID.Dismiss:
                    HandleDismiss();
                    break;
                case WPP.CommandID.ScrollUp:
                    HandleScrollUp();
                    break;
                case WPP.CommandID.ScrollDown:
                    HandleScrollDown();
                    break;
                default:
                    PassCommandToOwner(mousePt, CommandID, eSubject, eObject);
                    break;
            }

        }

        /// <summary>
        /// The default is an empty list, so a ListPanel without an override shows no buttons and no
        /// arrows.
        /// </summary>
        protected virtual int NumListItems()
        {
            return 0;
        }



    }

    /// <summary>
    /// A standalone ship list whose pooled entries come from the CreateButton hook. It uses the
    /// same vertical title column, frosted background and Resume button arrangement as the battle
    /// list.
    /// </summary>
    public class ShipReportList : ListPanel
    {
        protected IList<Ship> _shipList;
        public Texture2D Background;
        public int BackgroundAlpha;
        

        private DispNode _titleDisplay;

        private DispButton resumeButton;

        protected string _title;

        public ShipReportList(WPP app) : base(app) 
        {
            ButtonWidth = 320;
            ButtonHeight = 70;
            // Leaves 120 pixels of the screen height free; a 720-high screen gives 600 / 70 = 8
            // rows.
            MaxVisibleEntries = (theApp.ScreenRect.Height - 120) / ButtonHeight;
            ButtonXMargin = 50;

            _isStandalone = true;
        }


        public IList<Ship> ShipList
        {
            get 
            {
                return _shipList;
            }
            set
            {
                _shipList = value;
                RecalcList();
            }
        }

        protected override int NumListItems()
        {
            int count = 0;
            if (_shipList != null)
            {
                count = _shipList.Count;
            }

            return count;
        }

        /// <summary>
        /// A subclass uses this hook to add one entry at the given Y to _menuBack and _buttons. If
        /// it adds nothing, _buttons stays empty and the base CreateButtons builds plain
        /// DispButtons instead.
        /// </summary>
        protected virtual void CreateButton(int nextY)
        {

        }

        protected override void CreateButtons()
        {
            if (_menuBack == null)
            {
                return;
            }    

            if (_buttons.Count == 0)
            {
                int ypos = 0;
                for (int i=0; i < MaxVisibleEntries; i++)
                {

                    CreateButton(ypos);

                    ypos += ButtonHeight;
                }
            }

			base.CreateButtons();
        }

        /// <summary>
        /// Binds the ship at listIdx to the entry; the cast expects entries created by
        /// CreateButton.
        /// </summary>
        protected override void AttachItem(DispButton db, int listIdx)
        {
            ShipReportEntry sre = db as ShipReportEntry;

            sre.ship = _shipList[listIdx];
        }

        /// <summary>
        /// This panel does not place itself, so Position must be set before Initialize. Resume is
        /// placed from the frame size before the frame grows by 55 by 50, so with a 424-wide frame,
        /// resumeX = 25 + 224 / 2 = 137.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            int resumeY = _menuBack.DispRect.Height;

            int buttonWidth = 200;

            int resumeX = 25 + ((_menuBack.DispRect.Width - buttonWidth) / 2);

            if (_menuBack != null)
            {

                _menuBack.DispRect = new Rectangle(_menuBack.DispRect.X, _menuBack.DispRect.Y, _menuBack.DispRect.Width + 55, _menuBack.DispRect.Height + 50);

                _titleDisplay = new DispNode();
                _titleDisplay.DispRect = new Rectangle(0, 0, 45, 530);
                _titleDisplay.Font = theApp.PanelHeading;
                _titleDisplay.TextColor = Color.White;
                _titleDisplay.VerticalText = true;
                _titleDisplay.Text = _title;

                _menuBack.AddChild(_titleDisplay);
            }

            // The panel is not modal, so the root is the frame and this picture replaces the
            // standalone list background.
            _rootDispNode.Picture = theApp.GameContent.Load<Texture2D>("Content\\Backgrounds\\FrostedBack");
            _rootDispNode.TextColor = Color.White;

            resumeButton = new DispButton();

            resumeButton.DispRect = new Rectangle(resumeX, resumeY, buttonWidth, 35);
            resumeButton.Text = "Resume";


			resumeButton.Picture = theApp.GameContent.Load<Texture2D>("Content\\Backgrounds\\NewButtonBack");



            resumeButton.PictureColor = Color.White;
            resumeButton.AlwaysUseNormalColorForPicture = true;

            resumeButton.NormalColor = theApp.MenuNormalColor;
            resumeButton.HighlightColor = theApp.MenuHighlightColor;
            resumeButton.SelectedColor = theApp.MenuSelectedColor;
            resumeButton.DisabledColor = theApp.MenuDisabledColor;
            resumeButton.Font = theApp.MenuFont;


            resumeButton.cmdTarget = this;
            resumeButton.cmdID = WPP.CommandID.Resume;
            resumeButton.SubjectElement = null;
            resumeButton.ObjectElement = null;

			
            _menuBack.AddChild(resumeButton);
        }

        /// <summary>
        /// Declared apart from ListPanel.Title. This one sets the vertical title column, while the
        /// base title node keeps any text given through a ListPanel reference.
        /// </summary>
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                if (_titleDisplay != null)
                {
                    _titleDisplay.Text = _title;
                }
            }
        }




        /// <summary>
        /// Closes through the owner instead of only clearing OwningScreen.
        /// </summary>
        protected override void HandleDismiss()
        {
            OnMenuOut();
            TellOwnerToCloseUs();
        }

        /// <summary>
        /// Resume and Back close the list. SelectShip from the entries, and other commands, pass
        /// through ListPanel to the owning screen.
        /// </summary>
        public override void OnCommand(Point mousePt, WPP.CommandID CommandID, Element eSubject, Element eObject)
        {


            switch (CommandID)
            {
                case WPP.CommandID.Resume:
                case WPP.CommandID.Back:
                    HandleDismiss();
                    break;

                default:
                    base.OnCommand(mousePt, CommandID, eSubject, eObject);
                    break;
            }
        }

    }

    public class ReinforcementShipReportList : ShipReportList
    {
        public ReinforcementShipReportList(WPP app)
            : base(app)
        {
        }

        /// <summary>
        /// Entries start hidden and disabled until a layout binds a ship to them, and each one
        /// sends SelectShip to this panel when chosen.
        /// </summary>
        protected override void CreateButton(int nextY)
        {
            ReinforcementShipReportEntry nextButton = new ReinforcementShipReportEntry(theApp);

            nextButton.DispRect = new Rectangle(ButtonXMargin, nextY, ButtonWidth, ButtonHeight - 5);
            nextButton.IsVisible = false;
            nextButton.Enabled = false;
            nextButton.cmdTarget = this;
            nextButton.UseNameBackground = false;
            nextButton.cmdID = WPP.CommandID.SelectShip;
            nextButton.ObjectElement = null;
            nextButton.cmdTarget = this;

            nextButton.Dragable = false;
            nextButton.ParentGrid = null;

            _menuBack.AddChild(nextButton);
            _buttons.Add(nextButton);
        }
    }
}
