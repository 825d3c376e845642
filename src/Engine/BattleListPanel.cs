/*
 * Shows the battle reports as a non-modal, standalone ListPanel whose pooled buttons are
 * BattleButtons. CreateButtons fills the pool before calling the base method, so the base only
 * adds the scroll arrows. Initialize places the panel, lets the base build the frame and lay out
 * the list, then widens the frame for a vertical title column and a Resume button. Assigning
 * BattleList re-lays out the buttons. Choosing a button opens a BattleReportPanel stacked over
 * this one, and Resume or Back closes the panel.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System.Collections.Generic;
using WPPXNA.Elements;
using WPPXNA.Disp;

namespace WPPXNA.Engine
{
    public class BattleListPanel : ListPanel
    {
        protected IList<BattleReport> _battleList;
        public Texture2D Background;
        public int BackgroundAlpha;

        private DispNode _titleDisplay;

        private DispButton resumeButton;

        public BattleListPanel(WPP app) : base(app) 
        {
            _isModal = false;

            ButtonWidth = 250;
            ButtonHeight = 83;
            
            // Fits as many 83-pixel rows as the screen height minus 30 allows; a 768-high screen
            // gives 738 / 83 = 8 rows.
            MaxVisibleEntries = (theApp.ScreenRect.Height - 30) / ButtonHeight;
            
            ButtonXMargin = 5;

            // Shifts every button right by 45 pixels, the width of the vertical title column added
            // in Initialize.
            titleXOff = 45;

            _isStandalone = true;
        }

        /// <summary>
        /// Fills _buttons once with BattleButtons. The base call then finds the pool non-empty and
        /// only sets PanelBottom and the scroll arrows. Nothing happens until Initialize has
        /// created _menuBack.
        /// </summary>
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
                    BattleButton nextButton = new BattleButton(theApp);

                    
                    // The starting Y of 0 is provisional, because AttachItemsToButtons restacks
                    // the Y of each shown button.
                    nextButton.DispRect = new Rectangle(ButtonXMargin + titleXOff, ypos, ButtonWidth, ButtonHeight - 5);

                    nextButton.IsVisible = false;
                    nextButton.Enabled = false;
                    nextButton.Dragable = true;

                    nextButton.cmdID = WPP.CommandID.SelectBattleReport;
                    nextButton.cmdTarget = this;

                    _menuBack.AddChild(nextButton);
                    _buttons.Add(nextButton);

                    ypos += ButtonHeight;
                }
            }


			base.CreateButtons();
            
        }




        public override void DeInitialize()
        {
            base.DeInitialize();
        }


        protected override int NumListItems()
        {
            int count = 0;
            if (_battleList != null)
            {
                count = _battleList.Count;
            }

            return count;
        }

        protected override void AttachItem(DispButton db, int listIdx)
        {
            // AttachItem runs for every shown button, so a button bound to a report is never
            // draggable even though it was created draggable. The cast relies on the pool holding
            // only BattleButtons, which CreateButtons here ensures.
            BattleButton b = db as BattleButton;

            b.Battle = _battleList[listIdx];
            b.Dragable = false;
        }


        protected void RefreshButtonDisplays()
        {
            BattleButton b;

            // Visits the whole pool, including hidden buttons that still hold a report from an
            // earlier layout.
            foreach (DispButton db in _buttons)
            {
                b = db as BattleButton;
                b.RefreshDisplay();
            }

        }





        /// <summary>
        /// Centres the panel horizontally on the button width plus both margins, and scales the
        /// vertical position from a 768-pixel-high layout. On a 1024 x 720 screen,
        /// SelfCenterOnScreen(10) gives x = (1024 - 250 - 10) / 2 = 382 and y = (int)(10 / 768.0 *
        /// 720) = 9. Without an app the position stays (0, 0).
        /// </summary>
        public void SelfCenterOnScreen(int yRelativePos)
        {
            int posx = 0;
            int posy = 0;

            if (theApp != null)
            {
                int diff = theApp.ScreenRect.Width - ButtonWidth - (2 * ButtonXMargin);

                if (diff > 0)
                {
                    posx = diff / 2;
                }

                // rel 768 pix ht display
                double yFraction = ((yRelativePos) / 768.0);

                posy = (int)(yFraction * theApp.ScreenRect.Height);
            }

            Position = new Point(posx, posy);

        }



        public override void Initialize()
        {
            // Must run before base.Initialize, which reads the position when it sizes _menuBack.
            SelfCenterOnScreen(10);

            base.Initialize();

            // Resume is placed from the frame size before the frame grows, so it sits at the old
            // bottom edge, inside the 50 pixels added below. With the base width 250 + 14 + 45 =
            // 309, resumeX = 25 + 109 / 2 = 79.
            int resumeY = _menuBack.DispRect.Height;

            int buttonWidth = 200;

            int resumeX = 25 + ((_menuBack.DispRect.Width - buttonWidth) / 2);

            if (_menuBack != null)
            {

                _menuBack.DispRect = new Rectangle(_menuBack.DispRect.X, _menuBack.DispRect.Y, _menuBack.DispRect.Width + 55, _menuBack.DispRect.Height + 50);

                _titleDisplay = new DispNode();
                // Fills the 45-pixel column that titleXOff reserves to the left of the buttons.
                _titleDisplay.DispRect = new Rectangle(0, 0, 45, 530);
                _titleDisplay.Font = theApp.PanelHeading;
                _titleDisplay.TextColor = Color.White;
                _titleDisplay.VerticalText = true;
                _titleDisplay.Text = "Battles Of The War";

                _menuBack.AddChild(_titleDisplay);

            }

            // The panel is not modal, so the base made _menuBack the root node, and this picture
            // replaces the list background loaded in base.Initialize.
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



        public IList<BattleReport> BattleList
        {
            get
            {
                return _battleList;
            }
            set
            {
                // Before Initialize, RecalcList returns without any layout; Initialize's own
                // RecalcList then lays out whatever list was assigned.
                _battleList = value;
                RecalcList();
            }
        }


        protected void HandleSelectBattle(Element eSubject)
        {
            // Commands whose subject is not a BattleReport are ignored. The report panel is
            // initialized before it is stacked.
            if (eSubject is BattleReport)
            {
                BattleReportPanel brp = new BattleReportPanel(theApp);

                brp.Position = new Point(4, 10);
                brp.BattleReport = eSubject as BattleReport;

                brp.Initialize();

                OpenStackedPanel(brp);
            }

        }




        /// <summary>
        /// Replaces the base dismissal, which only clears OwningScreen, with the menu-out step and
        /// a request to the owner to close this panel.
        /// </summary>
        protected override void HandleDismiss()
        {
            OnMenuOut();
            TellOwnerToCloseUs();
        }

        public override void OnCommand(Point mousePt, WPP.CommandID CommandID, Element eSubject, Element eObject)
        {


            switch (CommandID)
            {
                case WPP.CommandID.Resume:
                case WPP.CommandID.Back:
                    HandleDismiss();
                    break;

                case WPP.CommandID.SelectBattleReport:
                    HandleSelectBattle(eSubject);
                    break;

                default:
                    // ListPanel handles Dismiss and the scroll commands, and passes everything
                    // else on to the owning screen.
                    base.OnCommand(mousePt, CommandID, eSubject, eObject);
                    break;
            }
        }


    }


}
