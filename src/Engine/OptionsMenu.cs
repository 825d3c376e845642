/*
 * Builds a modal options menu whose buttons toggle sound, music and full-screen mode or open a
 * screen-size menu. Initialize creates the buttons with placeholder labels, puts them in the tab
 * order in the same sequence, and then calls the Set*Text helpers, which rewrite the labels and
 * enabled state from the app's current settings. Each toggle handler flips one setting on the app
 * and then refreshes the labels it affects. Back closes this menu, while Set Resolution moves to
 * another menu through the owner.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WPPXNA.Disp;
using WPPXNA.Elements;

namespace WPPXNA.Engine
{
    public class OptionsMenu:Menu
    {
        DispButton SoundToggleButton;
        DispButton MusicToggleButton;
        DispButton FullScreenToggleButton;
        DispButton SetScreenResolutionButton;
        DispButton backButton;

        public OptionsMenu(WPP game)
            :
            base(game)
        {
        }

        public override void Initialize()
        {
            Title = "Options";
            TitleImage = theApp.GameContent.Load<Texture2D>("Content\\Titles\\Options");
            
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

            // These labels are replaced a few lines later by the Set*Text calls, which read the
            // actual settings.
            backButton = AddButton("Back", WPP.CommandID.Back, null, null);
            SoundToggleButton = AddButton("Sound (on)", WPP.CommandID.SoundToggle, null, null);
            MusicToggleButton = AddButton("Music (on)", WPP.CommandID.MusicToggle, null, null);
            FullScreenToggleButton = AddButton("Full Screen", WPP.CommandID.FullScreenToggle, null, null);
            SetScreenResolutionButton = AddButton("Set Resolution", WPP.CommandID.SetScreenSize, null, null);

            AddButtonToTabOrderList(backButton);
            AddButtonToTabOrderList(SoundToggleButton);
            AddButtonToTabOrderList(MusicToggleButton);
            AddButtonToTabOrderList(FullScreenToggleButton);
            AddButtonToTabOrderList(SetScreenResolutionButton);

            SetSoundButtonText();
            SetMusicButtonText();
            SetFullScreenButtonText();
            SetResolutionButtonText();

            SetCurrentButton(null);
        }

        /// <summary>
        /// Without an audio device the button is disabled and its label says so. Otherwise the
        /// label shows the current state and the button stays enabled.
        /// </summary>
        protected void SetSoundButtonText()
        {
            if (theApp.IsAudioAvailable)
            {
                if (theApp.SoundsOn)
                {
                    SoundToggleButton.Text = "Sound (on)";
                    SoundToggleButton.Enabled = true;
                }
                else
                {
                    SoundToggleButton.Text = "Sound (off)";
                    SoundToggleButton.Enabled = true;
                }
            }
            else
            {
                SoundToggleButton.Text = "(no sound device)";
                SoundToggleButton.Enabled = false;
            }
        }

        protected void SetMusicButtonText()
        {
            if (theApp.IsAudioAvailable)
            {
                if (theApp.MusicOn)
                {
                    MusicToggleButton.Text = "Music (on)";
                    MusicToggleButton.Enabled = true;
                }
                else
                {
                    MusicToggleButton.Text = "Music (off)";
                    MusicToggleButton.Enabled = true;
                }
            }
            else
            {
                MusicToggleButton.Text = "(no music device)";
                MusicToggleButton.Enabled = false;
            }
        }

        /// <summary>
        /// The label names the mode a click switches to, not the current one.
        /// </summary>
        protected void SetFullScreenButtonText()
        {
            if (theApp.IsFullScreen)
            {
                FullScreenToggleButton.Text = "Run Windowed Mode";
            }
            else
            {
                FullScreenToggleButton.Text = "Run Full Screen Mode";
            }
        }

        /// <summary>
        /// Disabled in full screen, where the label is left unchanged. In a window it shows the
        /// current size, e.g. a 1024x768 ScreenRect gives "Set Size (1024 x 768)".
        /// </summary>
        protected void SetResolutionButtonText()
        {
            if (theApp.IsFullScreen)
            {
                SetScreenResolutionButton.Enabled = false;
            }
            else
            {
                SetScreenResolutionButton.Enabled = true;
                string txt = theApp.ScreenRect.Width.ToString() + " x " + theApp.ScreenRect.Height.ToString();
                SetScreenResolutionButton.Text = "Set Size (" + txt + ")";
            }
         }

        protected void HandleSoundToggle()
        {
            OnMenuClick();
            theApp.SoundsOn = !theApp.SoundsOn;
            SetSoundButtonText();
        } // HandleSoundToggle

        protected void HandleMusicToggle()
        {
            OnMenuClick();
            theApp.MusicOn = !theApp.MusicOn;
            SetMusicButtonText();
        } // HandleMusicToggle


        /// <summary>
        /// Both labels are refreshed because the enabled state of the resolution button depends on
        /// the full-screen mode.
        /// </summary>
        protected void HandleFullScreenToggle()
        {
            OnMenuClick();

            theApp.ToggleFullScreen();

            SetFullScreenButtonText();
            SetResolutionButtonText();
        } // HandleFullScreenToggle

        /// <summary>
        /// The new menu takes over this menu's DimBackground setting. The owner is asked to
        /// transition rather than to close this menu.
        /// </summary>
        protected void HandleSetScreenSize()
        {
            SetScreenSizeMenu menu = new SetScreenSizeMenu(theApp);
            menu.DimBackground = DimBackground;
            menu.Initialize();
            TellOwnerToTransitionTo(menu);
        } // HandleSetScreenSize

        public override void OnCommand(Point mousePt, WPP.CommandID CommandID, Element eSubject, Element eObject)
        {
            switch (CommandID)
            {
                case WPP.CommandID.SoundToggle:
                    HandleSoundToggle();
                    break;

                case WPP.CommandID.MusicToggle:
                    HandleMusicToggle();
                    break;

                case WPP.CommandID.FullScreenToggle:
                    HandleFullScreenToggle();
                    break;

                case WPP.CommandID.SetScreenSize:
                    HandleSetScreenSize();
                    break;

                // Back is the only command that closes this menu itself. Command IDs not listed
                // here are ignored.
                case WPP.CommandID.Back:
                    OnMenuOut();
                    TellOwnerToCloseUs();
                    break;
            }
        }

    }
}
