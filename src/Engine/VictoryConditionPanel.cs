/*
 * Builds a modal panel that explains one victory condition and closes when the player resumes.
 * Initialize fills in the layout defaults and calls base.Initialize. It then adds a summary line
 * and an overview block to _menuBack, taking their text from the virtual Summary and OverviewText,
 * and places the Resume button at _resumeButtonYPos. OnCommand closes the panel on Resume or Back.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WPPXNA.Disp;
using WPPXNA.Elements;

namespace WPPXNA.Engine
{
    /// <summary>
    /// Modal panel about one victory condition: the title, a one-line summary, an overview text
    /// and a Resume button at _resumeButtonYPos. Subclasses set Title and Height before
    /// Initialize and supply Summary and OverviewText.
    /// </summary>
    public class VictoryConditionPanel : Menu
    {
        /// <summary>
        /// Also sets the height of the overview block, which is this value minus 105. The default
        /// 300 gives a block from y 95 to y 290, ten pixels above the button.
        /// </summary>
        protected int _resumeButtonYPos = 300;
        protected GameNode gameNode;
        protected DispButton _resumeButton;

        public VictoryConditionPanel(WPP app)
            : base(app)
        {
            gameNode = app.ActiveGame;
        }

        protected virtual string Summary()
        {
            return "";
        }

        protected virtual string OverviewText()
        {
            return "";
        }

        public override void Initialize()
        {
            // Zero means no subclass set a height, so 350 is used. VictoryPanel sets 350 itself
            // before calling this.
            if (Height == 0)
            {
                Height = 350;
            }
            Margin_Top = 10;
            Margin_Side = 10;
            Margin_Title = 10;
            Margin_Bottom = 15;
            Margin_Button = 5;
            ButtontWidth = 580;
            SelfCenterOnScreen(149);
            TitleFont = theApp.PanelHeading;
            ButtonFont = theApp.MenuFont;
            MenuFontColor = Color.White;
            bModal = true;
            base.Initialize();
            // These steps use _menuBack, so they come after base.Initialize.
            _menuBack.Picture = theApp.GameContent.Load<Texture2D>("Content\\Backgrounds\\VictoryPanelBack");
            _menuBack.Alpha = 240;

            DispNode summaryNode = new DispNode();
            summaryNode.DispRect = new Rectangle(50, 55, 500, 30);
            summaryNode.Font = theApp.NormalFont;
            summaryNode.TextColor = Color.White;
            summaryNode.Text = Summary();
            _menuBack.AddChild(summaryNode);

            StaticText overviewNode = new StaticText();
            overviewNode.DispRect = new Rectangle(50, 95, 500, _resumeButtonYPos - 105);
            string overview = OverviewText();
            // OverviewText may return null, as VictoryPanel does when SummaryMsg was never set;
            // the block then shows an empty string.
            if (null != overview)
            {
                overviewNode.Text = overview;
            }
            else
            {
                overviewNode.Text = "";
            }
            overviewNode.TextColor = Color.White;
            overviewNode.Font = theApp.SmallFont;
            _menuBack.AddChild(overviewNode);

            _nextButtonY = _resumeButtonYPos;
            _resumeButton = AddButton("Resume", WPP.CommandID.Resume, null, null);
            // Replaces the button's rectangle with one inset 70 pixels on each side of the button
            // column: x is 10 + 70 = 80 and the width is 580 − 140 = 440.
            _resumeButton.DispRect = new Rectangle(Margin_Side + 70, _resumeButtonYPos, ButtontWidth - 140, _buttonHeight);
            AddButtonToTabOrderList(_resumeButton);
            SetCurrentButton(null);
            // Stretched over the screen so the modal panel covers every click outside itself.
            _rootDispNode.DispRect = theApp.ScreenRect;
        }

        public override void OnCommand(Point mousePt, WPP.CommandID CommandID, Element eSubject, Element eObject)
        {
            // Resume and Back both close the panel. Every other command is ignored and is not
            // passed to the base class.
            switch (CommandID)
            {
                case WPP.CommandID.Resume:
                case WPP.CommandID.Back:
                    OnMenuOut();
                    TellOwnerToCloseUs();
                    break;
            }
        }
    }
}
