/*
 * A modal, dimmed panel shows a countdown ("in N sec.") and a Cancel button while missions
 * execute. Initialize sets the layout values before base.Initialize, then attaches the button and
 * text nodes to _menuBack. SetCountdownTimer and SetNetworkStatusMessage use networkStatusDisplay,
 * so Initialize has to run before them. Callers push the remaining count through SetCountdownTimer
 * and poll IsCountdownTimerDone, which reports completion once per activation.
 * OverrideCountdownMessage swaps the zero-count display for custom text, and Cancel notifies the
 * application and closes the panel.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WPPXNA.Disp;
using WPPXNA.Elements;

namespace WPPXNA.Engine
{
    public class ExecutePanel : Menu
    {
        /// <summary>
        /// Passed to SelfCenterOnScreen during Initialize.
        /// </summary>
        const int ScreenCenter = 209;


        GameNode gameNode;

        // End display attributes
        protected bool _useEndCountdownText;
        /// <summary>
        /// Text for countdownEndDisplay. If it is set before Initialize, AddCountdownDisplay copies
        /// it into the node. After that, OverrideCountdownMessage writes the node directly.
        /// </summary>
        protected string _endOfcountdownText;

        DispNode countdownInDisplay, countdownNumberDisplay, countdownSecDisplay,
                    countdownEndDisplay, networkStatusDisplay;

        /// <summary>
        /// The last count SetCountdownTimer saw. The tick and reactivation happen only when the
        /// count changes, so repeated calls with the same value do nothing extra. It starts at 0,
        /// so an initial call with 0 does not activate the panel.
        /// </summary>
        protected uint OldTimerValue;
        /// <summary>
        /// Enables the tick sound. SetCountdownTimer clears it when the count reaches 0, and it
        /// stays off until a caller sets it again.
        /// </summary>
        public bool bPlaySound;

        /// <summary>
        /// Set whenever a new count arrives and cleared when IsCountdownTimerDone reports
        /// completion, so completion is reported only once until the count changes again.
        /// </summary>
        protected bool _isActive;
      

        DispButton cancelButton;
        

        uint _countdownTimer;

        public ExecutePanel(WPP app) 
            : base(app)
        {
            gameNode = app.ActiveGame;
        }

        /// <summary>
        /// Builds the Cancel button at y 300, inset by the side margin. Clicking it routes
        /// CommandID.Back to this panel's OnCommand. It uses _menuBack and ButtonFont, so it runs
        /// after base.Initialize.
        /// </summary>
        void AddCancelButton()
        {
            cancelButton = new DispButton();
            cancelButton.DispRect = new Rectangle(Margin_Side, 300,
                                    ButtontWidth, _buttonHeight);
            cancelButton.Text = "Cancel";

            cancelButton.Picture = theApp.GameContent.Load<Texture2D>("Content\\Backgrounds\\NewButtonBack");
            cancelButton.PictureColor = Color.White;
            cancelButton.AlwaysUseNormalColorForPicture = true;

            cancelButton.NormalColor = theApp.MenuNormalColor;
            cancelButton.HighlightColor = theApp.MenuHighlightColor;
            cancelButton.SelectedColor = theApp.MenuSelectedColor;
            cancelButton.DisabledColor = theApp.MenuDisabledColor;

            cancelButton.Font = ButtonFont;
            cancelButton.cmdTarget = this;
            cancelButton.cmdID = WPP.CommandID.Back;
            cancelButton.SubjectElement = null;
            cancelButton.ObjectElement = null;

            _menuBack.AddChild(cancelButton);
        }

        /// <summary>
        /// Only one of two layouts is visible at a time. The end text shows only when the count is
        /// 0 and an override message was given; otherwise the "in / number / sec." trio shows. All
        /// four nodes must already exist.
        /// </summary>
        protected void SetEndDisplay()
        {
            // Set the end time to true if that's what's desired
            if (_countdownTimer == 0 && _useEndCountdownText)
            {
                countdownInDisplay.IsVisible = false;
                countdownNumberDisplay.IsVisible = false;
                countdownSecDisplay.IsVisible = false;
                countdownEndDisplay.IsVisible = true;
            }
            else
            {
                countdownInDisplay.IsVisible = true;
                countdownNumberDisplay.IsVisible = true;
                countdownSecDisplay.IsVisible = true;
                countdownEndDisplay.IsVisible = false;
            }
        }

        string countdownText()
        {
            // Pads the number with spaces, so 12 becomes " 12 ".
            return (" " + _countdownTimer.ToString() + " ");
        }


        void AddCountdownDisplay()
        {
            // do not put in table, since easier to align with numbers
            int centerX = (_menuBack.DispRect.Width - 232) / 2 + 43;

            // "in" area
            //
            int left = centerX - 43;
            // Layout is built from centerX = (panel width - 232) / 2 + 43. For width 400, centerX
            // is 127, so "in" spans 84 to 126, the number starts at 127 and "sec." runs from 208
            // to 316: a 232-wide block centred on the panel.
            countdownInDisplay = new DispNode();
            countdownInDisplay.DispRect = new Rectangle(left, 125, 43, 100);
            countdownInDisplay.Font = theApp.TitleFont;
            countdownInDisplay.TextColor = Color.Navy;
            countdownInDisplay.TextAlign = DispNode.Alignment.Center;
            countdownInDisplay.Text = "in";
            _menuBack.AddChild(countdownInDisplay);

            // Number
            //
            int numberWidth = 82;
            int numberLeft = centerX;
            int secLeft = numberLeft + 81; 
            countdownNumberDisplay = new DispNode();
            countdownNumberDisplay.DispRect = new Rectangle(numberLeft, 125,
                                                    numberWidth, 100);
            countdownNumberDisplay.Font = theApp.TitleFont;
            countdownNumberDisplay.TextColor = Color.Navy;
            countdownNumberDisplay.Text = countdownText();
            _menuBack.AddChild(countdownNumberDisplay);

            // "seconds" area
            //
            countdownSecDisplay = new DispNode();
            countdownSecDisplay.DispRect = new Rectangle(secLeft, 125, 108, 100);

            countdownSecDisplay.Font = theApp.TitleFont;
            countdownSecDisplay.TextColor = Color.Navy;
            countdownSecDisplay.TextAlign = DispNode.Alignment.Left;
            countdownSecDisplay.Text = "sec.";
            _menuBack.AddChild(countdownSecDisplay);

            // "End" area
            //
            countdownEndDisplay = new DispNode();
            // Covers the same block as the three countdown nodes, so the end text replaces them in
            // place.
            countdownEndDisplay.DispRect = new Rectangle(left, 125, 230, 100);

            countdownEndDisplay.Font = theApp.NormalFont;
            countdownEndDisplay.TextColor = Color.Navy;
            countdownEndDisplay.TextAlign = DispNode.Alignment.Center;
            countdownEndDisplay.Text = _endOfcountdownText;
            countdownEndDisplay.IsVisible = false;
            _menuBack.AddChild(countdownEndDisplay);

            // Network Status Message area
            //
            int netY = 225;
            networkStatusDisplay = new DispNode();
            networkStatusDisplay.DispRect = new Rectangle(left, netY, 230, 50);

            networkStatusDisplay.Font = theApp.NormalFont;
            networkStatusDisplay.TextColor = Color.Navy;
            networkStatusDisplay.TextAlign = DispNode.Alignment.Center;
            networkStatusDisplay.Text = "...network status...";
            // Hidden until SetNetworkStatusMessage is called. Any change of count hides it again.
            networkStatusDisplay.IsVisible = false;
            _menuBack.AddChild(networkStatusDisplay);
        }

        /// <summary>
        /// Margins, width, fonts and modality are set before base.Initialize. The background,
        /// Cancel button and countdown nodes come after it because they are attached to _menuBack.
        /// </summary>
        public override void Initialize()
        {
            Title = "Execute Missions";
            Margin_Top = 10;
            Margin_Side = 150;
            Margin_Title = 10;
            Margin_Bottom = 25;
            Margin_Button = 5;
            ButtontWidth = 200;
            SelfCenterOnScreen(ScreenCenter);
            Height = 350;

            TitleFont = theApp.PanelHeading;
            ButtonFont = theApp.MenuFont;

            bModal = true;
            DimBackground = true;
        
            // Call base version now that extra stuff is set up to reflect our
            // numbers of buttons, columns, etc.
            base.Initialize();

            _menuBack.Picture = theApp.GameContent.Load<Texture2D>("Content\\Backgrounds\\VictoryPanelBack");
            _menuBack.Alpha = 240;

            // Cancel button & countdown displays
            AddCancelButton();
            AddCountdownDisplay();

            // Tab Order
            //
            AddButtonToTabOrderList(cancelButton);

            // Focus
            //
            SetCurrentButton(null);
            GC.Collect();
        }

        /// <summary>
        /// Trace with bPlaySound true and calls 3, 3, 2, 1, 0: ticks play on the first 3, on 2 and
        /// on 1. The repeated 3 is ignored, and 0 clears bPlaySound without a tick. Each change
        /// also reactivates completion and hides the network status.
        /// </summary>
        public void SetCountdownTimer(uint countdown)
        {
            // Check timer ticks
            if (OldTimerValue != countdown)
            {
                _isActive = true;
                networkStatusDisplay.IsVisible = false;
                // Don't play sound last time
                if (countdown == 0)
                    bPlaySound = false;

                if (bPlaySound) theApp.PlayCue(WPP.AudioCues.TimerTick);

                OldTimerValue = countdown;
            }


            _countdownTimer = countdown;
            if (countdownNumberDisplay != null)
            {
                // Refreshes the label from the new count.
                countdownNumberDisplay.Text = countdownText();
            }

            // Toggle Type of display if desired
            SetEndDisplay();
        }

        /// <summary>
        /// Returns true once, on the first poll after a change that left the count at 0, then
        /// clears _isActive. For this unsigned count, &lt;= 0 means exactly 0. Before any
        /// SetCountdownTimer call it returns false.
        /// </summary>
        public bool IsCountdownTimerDone()
        {
            if (_isActive && _countdownTimer <= 0)
            {
                _isActive = false;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Stores the message for later and updates the node if it exists. Visibility changes only
        /// on the next SetCountdownTimer, through SetEndDisplay.
        /// </summary>
        public void OverrideCountdownMessage(string msg)
        {
            _endOfcountdownText = msg;
            _useEndCountdownText = true;

            if (countdownEndDisplay != null)
            {
                countdownEndDisplay.Text = msg;
            }

        }

        public void SetNetworkStatusMessage(string msg)
        {
            networkStatusDisplay.Text = msg;
            networkStatusDisplay.IsVisible = true;
        }

        /// <summary>
        /// Does nothing if the button has not been built yet.
        /// </summary>
        public void EnableCancelButton(bool bEnable)
        {
            if (cancelButton != null)
                cancelButton.Enabled = bEnable;
        }

        #region OnCommand Handlers

        /// <summary>
        /// Only Back is handled: the application is told first, then the cancel sound plays, then
        /// the owner closes the panel. Other commands are neither handled nor passed to the base.
        /// </summary>
        public override void OnCommand(Point mousePt, WPP.CommandID CommandID, Element eSubject, Element eObject)
        {
            switch (CommandID)
            {
                case WPP.CommandID.Back: // Go back to the touching buttons panel
                    // Let the application know and wrap up what needs to be done
                    theApp.OnCancelExecute();
                    OnAltMenuClick(WPP.AudioCues.Cancel);
                    TellOwnerToCloseUs();
                    break;
            }
        }

        #endregion

    }
}
