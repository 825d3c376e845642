/*
 * Shows a modal help panel explaining how base size decides which ships may base at a port and how
 * well they fight. Initialize fills the message text, sets layout values, runs the base Menu
 * setup, and then adds a background, a StaticText with the message and a single Continue button to
 * _menuBack. Clicking the button sends the Resume command back to this panel's OnCommand, which
 * closes it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WPPXNA.Disp;


namespace WPPXNA.Engine
{
    public class PortSizeDesc : Menu
    {
        private LocationPanel _locPanel;
        private DispButton okButton;
        /// <summary>
        /// Public, but read only once in Initialize, where it is copied into SummaryNode.Text.
        /// Changing it afterwards does not change the text on screen.
        /// </summary>
        public string SummaryMsg;
        private StaticText SummaryNode;

        public PortSizeDesc(WPP app, LocationPanel locPanel) : base(app)
        {
            _locPanel = locPanel;
        }

        protected DispButton AddOkButton()
        {
            DispButton button = new DispButton();
            button.Picture = theApp.GameContent.Load<Texture2D>("Content\\Backgrounds\\NewButtonBack");
            button.PictureColor = Color.White;
            button.AlwaysUseNormalColorForPicture = true;
            button.NormalColor = theApp.MenuNormalColor;
            button.HighlightColor = theApp.MenuHighlightColor;
            button.SelectedColor = theApp.MenuSelectedColor;
            button.DisabledColor = theApp.MenuDisabledColor;
            button.Font = ButtonFont;
            // cmdTarget and cmdID make a click deliver CommandID.Resume to this panel's OnCommand,
            // which closes the panel.
            button.cmdTarget = this;
            button.SubjectElement = null;
            button.ObjectElement = null;
            button.Text = "Continue";
            button.cmdID = WPP.CommandID.Resume;

            // With Margin_Side 10 and ButtontWidth 580 from Initialize, this gives x 80 and width
            // 440, centred in the 10 to 590 row. The y of 280 sits below the text box (60 to 260)
            // and inside the panel height of 350.
            button.DispRect = new Rectangle(Margin_Side + 70, 280, ButtontWidth - 140, _buttonHeight);
            _menuBack.AddChild(button);
            return button;
        }

        protected void SetSummaryMsg()
        {
            // Rebuilt each time Initialize runs. The doubled line breaks separate the three
            // paragraphs.
            SummaryMsg =
                "The size of a base determines what type of ships may base there, and what their Combat Efficiency will be when sent on missions.\r\n\r\n" +
                "CVs, BBs and BCs may only base at Major ports, or the four Home Ports (Home Islands, West Coast, Brisbane, and Cyelon).  Smaller ships may base at any functional port for their side.\r\n\r\n" +
                "The larger the base size, the higher the Combat Efficiency of ships based there.";
        }

        public override void Initialize()
        {
            // Layout values are assigned before base.Initialize runs. The background picture and
            // the child nodes are set up only after it.
            Title = "Base Size";
            MenuFontColor = Color.White;
            SetSummaryMsg();
            Margin_Top = 10;
            Margin_Side = 10;
            Margin_Title = 10;
            Margin_Bottom = 15;
            Margin_Button = 5;
            ButtontWidth = 580;
            SelfCenterOnScreen(149);
            Height = 350;
            TitleFont = theApp.PanelHeading;
            ButtonFont = theApp.MenuFont;
            bModal = true;

            base.Initialize();

            _menuBack.Picture = theApp.GameContent.Load<Texture2D>("Content\\Backgrounds\\VictoryPanelBack");
            _menuBack.Alpha = 240;
            SummaryNode = new StaticText();
            SummaryNode.DispRect = new Rectangle(50, 60, 500, 200);
            SummaryNode.Text = SummaryMsg;
            SummaryNode.TextColor = Color.White;
            SummaryNode.Font = theApp.SmallFont;
            _menuBack.AddChild(SummaryNode);
            _rootDispNode.DispRect = theApp.ScreenRect;

            okButton = AddOkButton();
        }

        /// <summary>
        /// Shared exit path for every command handled in OnCommand. OnMenuOut is called before
        /// OwningScreen is cleared.
        /// </summary>
        protected void ClosePanel()
        {
            OnMenuOut();
            OwningScreen = null;
        }

        public override void OnCommand(Point mousePt, WPP.CommandID CommandID, WPPXNA.Elements.Element eSubject,
                                       WPPXNA.Elements.Element eObject)
        {
            // Resume (the Continue button), CofirmYes and Back all close the panel the same way.
            // Any other command is ignored.
            switch (CommandID)
            {
                case (WPP.CommandID.Resume):
                    ClosePanel();
                    break;
                case (WPP.CommandID.CofirmYes):
                    ClosePanel();
                    break;
                case (WPP.CommandID.Back):
                    ClosePanel();
                    break;
            }
        }
    }
}
