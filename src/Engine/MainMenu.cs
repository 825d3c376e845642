/*
 * Builds the modal main menu with six command buttons and routes their commands. Resume, Back and
 * Escape close the menu when there is a game to return to. New Game and Exit may first pass
 * through an abandon-game confirmation, Options opens a further menu, and the read-me and store
 * page open in external programs. Initialize sets the layout fields before the base initializer
 * and adds the buttons after it. Setting bActiveGameBogus makes an existing active game count as
 * absent for resuming and for Escape.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


using WPPXNA.Disp;
using WPPXNA.Elements;

namespace WPPXNA.Engine
{
    public class MainMenu : Menu
    {
        public bool bActiveGameBogus;

        DispButton resumeButton;
        DispButton newGameButton;
        DispButton optionsMenuButton;
        DispButton creditsMenuButton;
        DispButton buyFullGameButton;
        DispButton exitButton;



        public MainMenu(WPP app)
            : base(app)
        {
        }

        /// <summary>
        /// True only when an active, non-bogus game exists, the app is in orders mode and the game
        /// is not played as a network client.
        /// </summary>
        protected bool EnableSaveButton()
        {
            bool enabled = false;

            if (theApp != null)
            {
                if (theApp.ActiveGame != null)
                    if (!bActiveGameBogus)
                    {
                        enabled = theApp.IsOrdersMode && (theApp.ActiveGame._playType != GameNode.PlayType.networkClient);
                    }
                    
            }
            return enabled;
        }


        public override void Initialize()
        {
            Title = "Main Menu";

            TitleImage = theApp.GameContent.Load<Texture2D>("Content\\Titles\\MainMenu");



            Margin_Top = 10;
            Margin_Side = 30;
            Margin_Title = 10;
            Margin_Bottom = 25;
            Margin_Button = 5;

            ButtontWidth = 340;

            SelfCenterOnScreen(169);
            Height = 350;

            TitleFont = theApp.PanelHeading;
            ButtonFont = theApp.MenuFont;
            
            bModal = true;
            
            base.Initialize();

            bool haveActiveGame = (theApp.ActiveGame != null);

 
            resumeButton = AddButton("Resume", WPP.CommandID.Resume, null, null);

            // Resume is disabled when there is no game or the game is marked bogus, the same test
            // Escape uses.
            resumeButton.Enabled = haveActiveGame && !bActiveGameBogus;

            newGameButton = AddButton("New Game", WPP.CommandID.NewGame, null, null);

            creditsMenuButton = AddButton("View Read Me File", WPP.CommandID.ShowCredits, null, null);

            optionsMenuButton = AddButton("Options", WPP.CommandID.Options, null, null);

            exitButton = AddButton("Exit", WPP.CommandID.Exit, null, null);

            buyFullGameButton = AddButton("Buy Full Game", WPP.CommandID.BuyFullGame, null, null);


            // The tab order differs from the order the buttons are added: Options comes before the
            // read-me button.
            AddButtonToTabOrderList(resumeButton);
            AddButtonToTabOrderList(newGameButton);
            AddButtonToTabOrderList(optionsMenuButton);
            AddButtonToTabOrderList(creditsMenuButton);
            AddButtonToTabOrderList(exitButton);
            AddButtonToTabOrderList(buyFullGameButton);


            SetCurrentButton(null);
        }



        /// <summary>
        /// Sends the owner to a confirmation panel that is given newPanel to move to on Yes; Exit
        /// passes null.
        /// </summary>
        protected void AskToAbandonGame(Panel newPanel)
        {
            AbandonGamePanel abandonPanel = new AbandonGamePanel(theApp);

            abandonPanel.YesTransitionsToPanel = newPanel;
            abandonPanel.DimBackground = DimBackground;
            abandonPanel.Initialize();

            TellOwnerToTransitionTo(abandonPanel);
        }


        protected void HandleSaveGame()
        {
        }

        protected void HandleLoadGame()
        {
        }

        /// <summary>
        /// A null scenario is the menu path and may ask for confirmation first. In that case the
        /// new-game panel is handed over uninitialized and nothing is abandoned here. With a
        /// scenario, or when no confirmation is needed, the current game is abandoned before the
        /// new-game menu is initialized and shown.
        /// </summary>
        protected void HandleNewGame(GameNode scenario)
        {
            NewGameMenu newGamePanel = new NewGameMenu(theApp);

            newGamePanel._scenarioToPlay = scenario;

            if (scenario == null)
            {
                if (theApp.ShouldAskToAbandon())
                {
                    AskToAbandonGame(newGamePanel);
                    return;
                }
            }

            theApp.AbandonGame();

            newGamePanel.DimBackground = DimBackground;

            newGamePanel.Initialize();

            TellOwnerToTransitionTo(newGamePanel);
        }

        protected void HandleOptionsMenu()
        {
            OptionsMenu newOptMenu = new OptionsMenu(theApp);

            newOptMenu.DimBackground = DimBackground;

            newOptMenu.Initialize();

            TellOwnerToTransitionTo(newOptMenu);
        }




        protected void HandleShowCredits()
        {
            // ReadMe.htm is a relative path, resolved against the process's working directory.
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo("ReadMe.htm");
            // The shell opens it with the default program, as Process.Start did on .NET Framework.
            startInfo.UseShellExecute = true;
            System.Diagnostics.Process.Start(startInfo);
        }

        protected void HandleExitGame()
        {
            // When confirmation is needed, the abandon panel gets no follow-up panel; otherwise
            // the game exits at once.
            if ( theApp.ShouldAskToAbandon() )
            {
                AskToAbandonGame(null);
            }
            else
            {
                theApp.ExitGame();

            }

        }

        protected void HandleBuyGame()
        {
            // Opens the store page in the default browser through the shell.
            string BrowserURL = @"http://www.game-publisher.example/store/game_page.html";
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(BrowserURL);
            // The shell opens it with the default program, as Process.Start did on .NET Framework.
            startInfo.UseShellExecute = true;
            System.Diagnostics.Process.Start(startInfo);
        }







        public override void OnCommand(Point mousePt, WPP.CommandID CommandID, Element eSubject, Element eObject)
        {


            // LoadGame, SaveGame and any command not listed are ignored; none of them reach the
            // owner.
            switch (CommandID)
            {
                case WPP.CommandID.Resume:
                case WPP.CommandID.Back:
                    {
                        OnMenuOut();
                        TellOwnerToCloseUs();
                    }
                    break;


                // Actions that move to another panel or window are preceded by OnMenuIn, while
                // closing, exiting and the store page are preceded by OnMenuOut.
                case WPP.CommandID.NewGame:
                    OnMenuIn();
                    HandleNewGame(null);
                    break;


                case WPP.CommandID.LoadGame:
                    break;

                case WPP.CommandID.SaveGame:
                    break;

                case WPP.CommandID.ShowCredits:
                    OnMenuIn();
                    HandleShowCredits();
                    break;
                case WPP.CommandID.BuyFullGame:
                    OnMenuOut();
                    HandleBuyGame();
                    break;

                case WPP.CommandID.Options:
                    OnMenuIn();
                    HandleOptionsMenu();
                    break;

                case WPP.CommandID.Exit:
                    OnMenuOut();
                    HandleExitGame();
                    break;
            }
        }


        public override bool OnKeyDown(GameTime gameTime, Keys keyDown, Microsoft.Xna.Framework.Input.KeyboardState kbdState, MouseState mouseState, GamePadState gamepad1State)
        {
            switch (keyDown)
            {
                case Keys.Escape:
                    // Escape closes the main menu only when there is a game to return to, as
                    // Resume does; otherwise the key falls through and is reported as not handled.
                    if (theApp.ActiveGame != null && !bActiveGameBogus)
                    {
                        OnMenuOut();
                        TellOwnerToCloseUs();
                        return true;
                    }
                   break;

                default:
                    // Other keys are left to the Menu base class.
                    return base.OnKeyDown(gameTime, keyDown, kbdState, mouseState, gamepad1State);
            }


            // Reached only for Escape when there is no game to return to.
            return false;
        }


    }
}
