/*
 * Builds a modal end-of-demo panel with a summary message and two buttons. Initialize sets the
 * layout fields, runs the base menu setup, and then adds the text and the buttons to _menuBack.
 * OnCommand routes the buttons' command IDs. Yes opens a web page through the shell and then, like
 * No, abandons the game and replaces the menu stack with a fresh main menu. Resume and Back only
 * close the panel.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WPPXNA.Disp;
using WPPXNA.Elements;

namespace WPPXNA.Engine
{
    public class BuyFullGame : Menu
    {
        #region member list

        private DispButton yesButton;
        private DispButton noButton;
        
        /// <summary>
        /// Filled by SetSummaryMsg during Initialize and copied into SummaryNode's text once.
        /// </summary>
        public string SummaryMsg;
        private StaticText SummaryNode;

        #endregion

        public BuyFullGame(WPP app)
            : base(app)
        {
            
        }

        #region interface tools

        /// <summary>
        /// Both buttons are 80 px from the left (Margin_Side 10 + 70) and 440 px wide (580 - 140).
        /// If _buttonHeight were 40, Yes would sit at y 170 and No at y 230, leaving a 20 px gap
        /// between them. Their commands come back to this panel's OnCommand through cmdTarget.
        /// </summary>
        protected DispButton AddYesOrNoButton(bool bYes)
        {
            DispButton btn = new DispButton();
            //background images for the button
            btn.Picture = theApp.GameContent.Load<Texture2D>("Content\\Backgrounds\\NewButtonBack");
            btn.PictureColor = Color.White;
            // The background picture keeps its normal tint while the text colors change with
            // highlight and selection.
            btn.AlwaysUseNormalColorForPicture = true;

            btn.NormalColor = theApp.MenuNormalColor;
            btn.HighlightColor = theApp.MenuHighlightColor;
            btn.SelectedColor = theApp.MenuSelectedColor;
            btn.DisabledColor = theApp.MenuDisabledColor;
            btn.Font = ButtonFont;
            btn.cmdTarget = this;
            btn.SubjectElement = null;
            btn.ObjectElement = null;
            if (bYes)
            {
                btn.Text = "Buy Full Game";
                btn.DispRect = new Rectangle(Margin_Side + 70, 230 - (int)(1.5 * _buttonHeight), ButtontWidth - 140, _buttonHeight);
                btn.cmdID = WPP.CommandID.CofirmYes;
            }
            else
            {
                btn.Text = "Main Menu";
                btn.DispRect = new Rectangle(Margin_Side + 70, 230, ButtontWidth - 140, _buttonHeight);
                btn.cmdID = WPP.CommandID.ConfirmNo;
            }
            _menuBack.AddChild(btn);

            return btn;
        }

        #endregion

        protected void SetSummaryMsg()
        {
            SummaryMsg =
                "This demo version of War Plan Pacific is fully featured, but only plays 4 turns.  Those four turns are up.  If you would like to experience the entire sweep of the Pacific War, you must purchase the full version.  Thank you for giving War Plan Pacific a test drive.";
        }

        #region commands

        public override void Initialize()
        {
            Title = "End Of Demo";
            MenuFontColor = Color.White;
            SetSummaryMsg();

            // The margins, width, height and fonts are set before base.Initialize, and the later
            // code then works on _menuBack and _rootDispNode.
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

            // The root node covers the full screen rectangle, so the modal panel spans the whole
            // display.
            _rootDispNode.DispRect = theApp.ScreenRect;
            yesButton = AddYesOrNoButton(true);

            noButton = AddYesOrNoButton(false);


        }

        /// <summary>
        /// Runs the menu-out step and then clears OwningScreen, in that order.
        /// </summary>
        protected void ClosePanel()
        {
            OnMenuOut();
            OwningScreen = null;
        }

        protected void BuyGame()
        {
            // The address is fixed here, and the page is opened before the panel leaves the game.
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo("http://www.games-publisher.example/studio/WPP/WPP_page.html");
            // The shell opens it with the default program, as Process.Start did on .NET Framework.
            startInfo.UseShellExecute = true;
            System.Diagnostics.Process.Start(startInfo);
            ReturnToMainMenu();
        }

        /// <summary>
        /// The game is abandoned before the new MainMenu is built. The whole menu stack is closed
        /// instead of just this panel, so no earlier menu is left open under the main menu.
        /// </summary>
        protected void ReturnToMainMenu()
        {
            theApp.AbandonGame();

            theApp.GotoSplashScreen();

            MainMenu menu = new MainMenu(theApp);
            menu.DimBackground = true;
            menu.Initialize();
            TellOwnerToCloseStackAndTransitionTo((Menu)menu);
        }

        /// <summary>
        /// Command IDs not listed here are ignored.
        /// </summary>
        public override void OnCommand(Point mousePt, WPP.CommandID CommandID, Element eSubject, Element eObject)
        {
            switch (CommandID)
            {
                case WPP.CommandID.Resume:
                case WPP.CommandID.Back:
                    ClosePanel();
                    break;

                case WPP.CommandID.CofirmYes:
                    BuyGame();
                    break;

                case WPP.CommandID.ConfirmNo:
                    ReturnToMainMenu();
                    break;

            }
        }

        #endregion

    }
}
