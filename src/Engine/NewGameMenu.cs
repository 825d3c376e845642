/*
 * A modal "New Game" menu that starts local games. Initialize sets the layout and fonts, calls
 * base.Initialize, and then adds the Back button and two demo-scenario buttons to the tab order.
 * OnCommand turns each button's command ID into an action. A play command plays an audio cue and
 * closes the whole panel stack. It then loads a scenario XML file into a GameNode and starts a
 * local game for one side.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WPPXNA.Elements;
using WPPXNA.Disp;
using System.IO;

namespace WPPXNA.Engine
{
    public class NewGameMenu : Menu
    {

        /// <summary>
        /// Game node passed to StartNewLocalGame when the PlayBoth command arrives. The constructor
        /// leaves it null, and it is public so a caller can assign it.
        /// </summary>
        public GameNode _scenarioToPlay;
        private DispButton playAlliesButton;
        private DispButton playJapanButton;
        private DispButton playBothButton;
        private DispButton backButton;
 
        public NewGameMenu(WPP game)
            : base(game)
        {
            _scenarioToPlay = null;
        }

        public override void Initialize()
        {

            // Layout values, fonts and modality are set before base.Initialize() runs, and buttons
            // are added only after it.
            Title = "New Game";
            TitleImage = theApp.GameContent.Load<Texture2D>(@"Content\Titles\NewGame");
            Margin_Top = 10;
            Margin_Side = 30;
            Margin_Title = 10;
            Margin_Bottom = 25;
            Margin_Button = 5;
            ButtontWidth = 340;
            SelfCenterOnScreen(209);
            Height = 350;
            TitleFont = theApp.PanelHeading;
            ButtonFont = theApp.MenuFont;
            bModal = true;

            base.Initialize();

            // Buttons are entered into the tab order in the same order they are created: Back,
            // then Allies, then Japan.
            backButton = AddButton("Back", WPP.CommandID.Back, null, null);
            playAlliesButton = AddButton("Allies Aug 1942 Demo", WPP.CommandID.PlayAllies, null, null);
            playJapanButton = AddButton("Japan Dec 1941 Demo", WPP.CommandID.PlayJapan, null, null);
            
            AddButtonToTabOrderList(backButton);
            AddButtonToTabOrderList(playAlliesButton);
            AddButtonToTabOrderList(playJapanButton);

            // Starts with no button selected.
            SetCurrentButton(null);
        }

        protected void HandleNetworkPlay()
        {
        }

        protected void PlayJapan41()
        {
            // Opens the Japan 1941 scenario read-only. LoadGameFromStream builds a GameNode from
            // it, and the game starts with the player on the Japan side.
            Stream stream = System.IO.File.Open("Content/Scenarios/Japan41.xml", System.IO.FileMode.Open, System.IO.FileAccess.Read);
            GameNode lGameNode = theApp.LoadGameFromStream(stream);
            theApp.StartNewLocalGame(sides.Japan, lGameNode);
        }

        protected void PlayAllies42()
        {
            // Same sequence as PlayJapan41, but with the Allied 1942 scenario file and the Allies
            // side.
            Stream stream = System.IO.File.Open("Content/Scenarios/Allied42.xml", System.IO.FileMode.Open, System.IO.FileAccess.Read);
            GameNode lGameNode = theApp.LoadGameFromStream(stream);
            theApp.StartNewLocalGame(sides.Allies, lGameNode);
        }

        /// <summary>
        /// Each play case closes the whole panel stack before starting the game. Back asks only the
        /// owner to close this menu, so the menus underneath remain. Command IDs not listed here
        /// are ignored.
        /// </summary>
        public override void OnCommand(Point mousePt, WPP.CommandID CommandID, Element eSubject, Element eObject)
        {
            switch (CommandID)
            {
                case WPP.CommandID.PlayAllies:
                    OnAltMenuClick(WPP.AudioCues.Allies);
                    _owningScreen.ClosePanelStack();
                    PlayAllies42();
                    break;

                case WPP.CommandID.PlayJapan:
                    OnAltMenuClick(WPP.AudioCues.Japanese);
                    _owningScreen.ClosePanelStack();
                    PlayJapan41();
                    break;

                case WPP.CommandID.PlayBoth:
                    OnAltMenuClick(WPP.AudioCues.Japanese);
                    _owningScreen.ClosePanelStack();
                    theApp.StartNewLocalGame(sides.Both, _scenarioToPlay);
                    break;

                case WPP.CommandID.NetworkPlay:
                    HandleNetworkPlay();
                    break;

                case WPP.CommandID.Back:
                    OnAltMenuClick(WPP.AudioCues.Cancel);
                    TellOwnerToCloseUs();
                    break;
            }
        }
    }
}
