/*
 * Shows a modal menu for choosing the screen resolution from seven fixed sizes, plus a Back
 * button. Initialize sets the title, margins, fonts and size, calls the base Initialize, then adds
 * the buttons, puts them in tab order from top to bottom and labels them. SetButtonText wraps the
 * label of the resolution that matches the app's current screen rectangle in asterisks. Choosing a
 * size goes through OnCommand to HandleSetDisplaySize, which applies it and relabels the buttons
 * so the marker follows. Back leaves the menu and asks its owner to close it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WPPXNA.Elements;
using WPPXNA.Disp;

namespace WPPXNA.Engine
{
    public class SetScreenSizeMenu : Menu
    {
        /// <summary>
        /// The button references are kept so SetButtonText can relabel the buttons after each
        /// change.
        /// </summary>
        DispButton Set1600x1200;
        DispButton Set1920x1080;
        DispButton Set1440x1080;
        DispButton Set1366x1024;
        DispButton Set1365x768;
        DispButton Set1280x960;
        DispButton Set1024x768;
        DispButton backButton;
        /// <summary>
        /// Base labels; the extra spaces pad the shorter numbers and ratios so the labels line up.
        /// They are used when the buttons are added and again whenever the marker is set or
        /// cleared.
        /// </summary>
        private string s1600x1200 = "1600 x 1200  (4:3)";
        private string s1920x1080 = "1920 x 1080 (16:9)";
        private string s1440x1080 = "1440 x 1080  (4:3)";
        private string s1366x1024 = "1366 x 1024  (4:3)";
        private string s1280x960 =  "1280 x  960  (4:3)";
        private string s1365x768 =  "1365 x  768 (16:9)";
        private string s1024x768 =  "1024 x  768  (4:3)";

        public SetScreenSizeMenu(WPP game) : base(game)
        {
        }

        /// <summary>
        /// Every layout property is assigned before base.Initialize runs, and the buttons are added
        /// only after it returns.
        /// </summary>
        public override void Initialize()
        {
            Title = "Screen Resolution";

            TitleImage = theApp.GameContent.Load<Texture2D>("Content\\Titles\\ScreenRes");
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

            Set1600x1200 = AddButton(s1600x1200, WPP.CommandID.Res1600x1200, null, null);
            Set1920x1080 = AddButton(s1920x1080,WPP.CommandID.Res1920x1080, null, null);
            Set1440x1080 = AddButton(s1440x1080, WPP.CommandID.Res1440x1080, null, null);
            Set1366x1024 = AddButton(s1366x1024, WPP.CommandID.Res1366x1024, null, null);
            Set1365x768 = AddButton(s1365x768, WPP.CommandID.Res1365x768, null, null);
            Set1280x960 = AddButton(s1280x960, WPP.CommandID.Res1280x960, null, null);
            Set1024x768 = AddButton(s1024x768, WPP.CommandID.Res1024x768, null, null);
            backButton = AddButton("Back", WPP.CommandID.Back, null, null);
            // The tab order follows the list order, from the top size down to Back.
            AddButtonToTabOrderList(Set1600x1200);
            AddButtonToTabOrderList(Set1920x1080);
            AddButtonToTabOrderList(Set1440x1080);
            AddButtonToTabOrderList(Set1366x1024);
            AddButtonToTabOrderList(Set1365x768);
            AddButtonToTabOrderList(Set1280x960);
            AddButtonToTabOrderList(Set1024x768);
            AddButtonToTabOrderList(backButton);
            SetButtonText();
            SetCurrentButton(null);
        }
        /// <summary>
        /// Width and height must both match exactly. If the current size is none of the seven, no
        /// label carries asterisks. Example: a 1920 by 1080 screen shows "* 1920 x 1080 (16:9) *".
        /// </summary>
        protected void SetButtonText()
        {
            if (theApp.ScreenRect.Width == 1600 && theApp.ScreenRect.Height == 1200)
            {
                Set1600x1200.Text = "* " + s1600x1200 + " *";
            }
            else
            {
                Set1600x1200.Text = s1600x1200;
            }
            if (theApp.ScreenRect.Width == 1920 && theApp.ScreenRect.Height == 1080)
            {
                Set1920x1080.Text = "* " + s1920x1080 + " *";
            }
            else
            {
                Set1920x1080.Text = s1920x1080;
            }
            if (theApp.ScreenRect.Width == 1440 && theApp.ScreenRect.Height == 1080)
            {
                Set1440x1080.Text = "* " + s1440x1080 + " *";
            }
            else
            {
                Set1440x1080.Text = s1440x1080;
            }
            if (theApp.ScreenRect.Width == 1366 && theApp.ScreenRect.Height == 1024)
            {
                Set1366x1024.Text = "* " + s1366x1024 + " *";
            }
            else
            {
                Set1366x1024.Text = s1366x1024;
            }
            if (theApp.ScreenRect.Width == 1365 && theApp.ScreenRect.Height == 768)
            {
                Set1365x768.Text = "* " + s1365x768 + " *";
            }
            else
            {
                Set1365x768.Text = s1365x768;
            }
            if (theApp.ScreenRect.Width == 1280 && theApp.ScreenRect.Height == 960)
            {
                Set1280x960.Text = "* " + s1280x960 + " *";
            }
            else
            {
                Set1280x960.Text = s1280x960;
            }
            if (theApp.ScreenRect.Width == 1024 && theApp.ScreenRect.Height == 768)
            {
                Set1024x768.Text = "* " + s1024x768 + " *";
            }
            else
            {
                Set1024x768.Text = s1024x768;
            }
        }

        /// <summary>
        /// The labels are refreshed after SetDisplaySize because the marker depends on the new
        /// screen rectangle.
        /// </summary>
        protected void HandleSetDisplaySize(WPP.DisplaySize sizeToSet)
        {
            OnMenuClick();
            theApp.SetDisplaySize(sizeToSet);
            SetButtonText();
        }
        /// <summary>
        /// Each resolution command maps to the matching DisplaySize. Commands this menu does not
        /// list fall through and are ignored.
        /// </summary>
        public override void OnCommand(Point mousePt, WPP.CommandID CommandID, Element eSubject, Element eObject)
        {
            switch (CommandID)
            {
                case WPP.CommandID.Res1600x1200:
                    HandleSetDisplaySize(WPP.DisplaySize.m1600x1200);
                    break;

                case WPP.CommandID.Res1920x1080:
                    HandleSetDisplaySize(WPP.DisplaySize.m1920x1080);
                    break;

                case WPP.CommandID.Res1440x1080:
                    HandleSetDisplaySize(WPP.DisplaySize.m1440x1080);
                    break;

                case WPP.CommandID.Res1366x1024:
                    HandleSetDisplaySize(WPP.DisplaySize.m1366x1024);
                    break;

                case WPP.CommandID.Res1365x768:
                    HandleSetDisplaySize(WPP.DisplaySize.m1365x768);
                    break;

                case WPP.CommandID.Res1280x960:
                    HandleSetDisplaySize(WPP.DisplaySize.m1280x960);
                    break;

                case WPP.CommandID.Res1024x768:
                    HandleSetDisplaySize(WPP.DisplaySize.m1024x768);
                    break;

                // Menu exit handling runs before the owner is told to close the menu.
                case WPP.CommandID.Back:
                    OnMenuOut();
                    TellOwnerToCloseUs();
                    break;

            }
        }  
    }
}
