using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using WPPXNA.Elements;
using WPPXNA.Disp;
using WPPXNA.Engine.Resolution;

namespace WPPXNA.Engine
{
    /// <summary>
    /// Full-screen display of a battle at one location: the opponent's forces on top, the
    /// player's below, and between them a command bar with the base, the tactical information,
    /// the player's close/hold/withdraw choice, reaction moves and the Go (Launch / Continue)
    /// button. The resolution steps drive it: InvokingStep is completed by the player's decision
    /// or by Continue, CurrentStep receives SkipAnimation. Used as is for invasions and as the
    /// base of the air strike and surface action boards.
    /// </summary>
    public class BattleBoard : State
    {
        protected const int MenuBarHeight = 224;
        protected const int ActionButtonWidth = 190;
        protected const int ActionButtonHeight = 36;
        protected const int MaxReactionButtons = 4;

        protected Location _location;
        public IList<Ship> _AlliedShips;
        public IList<Ship> _JapaneseShips;
        protected ShipGrid mainAttackerGrid;
        protected ShipGrid mainDefenderGrid;

        protected DispNode _MenuBarFore;
        protected int _yMenuBarTop;
        protected int _yLowerAreaTop;

        /// <summary>Set by the air strike board's Launch: the strike is over.</summary>
        public bool bForceMarkComplete;

        private bool _bFirstInitialize = true;
        private DispNode _baseNameNode;
        private DispNode _baseNode;
        private DispNode _oddsNode;
        private DispNode _bannerNode;
        private List<DispNode> _infoLines = new List<DispNode>();
        private DispButton _closeButton;
        private DispButton _holdButton;
        private DispButton _withdrawButton;
        private DispButton _goButton;
        private List<DispButton> _optionButtons = new List<DispButton>();
        private List<DispButton> _reactionButtons = new List<DispButton>();
        private ShipGrid _upperGrid;
        private ShipGrid _lowerGrid;
        private string _oddsString = "";
        private FlashEffect _flash;
        private bool _flashStartPending;
        private TimeSpan _flashEnd;
        private ResolutionStep _invokingStep;
        private ResolutionStep _currentStep;
        private bool _inputFrozen;

        public BattleBoard(WPP app)
            : base(app)
        {
        }

        /// <summary>The location of the battle (the same value as _location).</summary>
        public Location location
        {
            get { return _location; }
            set { _location = value; }
        }

        /// <summary>The step waiting for the player's decision or for Continue.</summary>
        public ResolutionStep InvokingStep
        {
            get { return _invokingStep; }
            set { _invokingStep = value; }
        }

        /// <summary>The step now animating; SkipAnimation goes to it.</summary>
        public ResolutionStep CurrentStep
        {
            get { return _currentStep; }
            set { _currentStep = value; }
        }

        /// <summary>
        /// While set, the player's clicks and keys are ignored, except that clicks still reach
        /// OverrideHitTestTarget (the skip-animation router).
        /// </summary>
        public bool InputFrozen
        {
            get { return _inputFrozen; }
            set { _inputFrozen = value; }
        }

        /// <summary>Ignores the player's input while the step animates.</summary>
        public void FreezeInput()
        {
            InputFrozen = true;
        }

        /// <summary>Takes the player's input again.</summary>
        public void UnfreezeInput()
        {
            InputFrozen = false;
        }

        /// <summary>The side the human player has in this battle.</summary>
        protected sides PlayerSide
        {
            get { return IsPlayerDefending() ? _location.side : GameNode.Enemy(_location.side); }
        }

        protected static string SideName(sides side)
        {
            return side == sides.Japan ? "Japanese" : "Allied";
        }

        protected static string DecisionText(Location.ActionDecision ad)
        {
            switch (ad)
            {
                case Location.ActionDecision.close:
                    return "closing";
                case Location.ActionDecision.hold:
                    return "holding";
                case Location.ActionDecision.withdraw:
                    return "withdrawing";
                default:
                    return "undecided";
            }
        }

        /// <summary>The owner of the location defends; true when that is the player.</summary>
        public bool IsPlayerDefending()
        {
            return theApp.IsPlayingSide(_location.side);
        }

        protected Location.ActionOptions PlayerActionOptions
        {
            get { return IsPlayerDefending() ? _location.DefenderActionOptions : _location.AttackerActionOptions; }
        }

        public bool PlayerMustWithdraw
        {
            get { return PlayerActionOptions == Location.ActionOptions.mustWithdraw; }
        }

        /// <summary>Screen position of the centre of the base picture on the command bar.</summary>
        public Point GetCenterOfBase()
        {
            Point bar = _MenuBarFore.ScreenPos;
            return new Point(bar.X + _baseNode.DispRect.Center.X, bar.Y + _baseNode.DispRect.Center.Y);
        }

        //////
        // SET UP AND LAYOUT
        /////

        /// <summary>
        /// Builds the board once: background, command bar, base picture, information box, buttons,
        /// then the ship grids.
        /// </summary>
        public virtual void OnFirstInitialize()
        {
            CreateRootDispNode();
            _rootDispNode.Picture = theApp.GameContent.Load<Texture2D>("Content\\Backgrounds\\PacificMap");
            _rootDispNode.PictureColor = new Color(70, 70, 90);

            _MenuBarFore = new DispNode();
            _MenuBarFore.Picture = theApp.BlueGradient1Texture;
            _MenuBarFore.PictureColor = Color.White;
            _rootDispNode.AddChild(_MenuBarFore);

            _baseNameNode = CreateTextNode(theApp.PanelHeading, DispNode.Alignment.Center, Color.White);
            _baseNode = CreateTextNode(null, DispNode.Alignment.Center, Color.White);
            for (int i = 0; i < 8; i++)
            {
                _infoLines.Add(CreateTextNode(theApp.SmallFont, DispNode.Alignment.Left, Color.White));
            }

            _oddsNode = CreateTextNode(theApp.NormalFont, DispNode.Alignment.Left, Color.Yellow);
            _bannerNode = CreateTextNode(theApp.PanelHeading, DispNode.Alignment.Center, Color.Red);
            _bannerNode.IsVisible = false;

            _closeButton = CreateActionButton("Close Range", WPP.CommandID.CloseRange);
            _holdButton = CreateActionButton("Hold Range", WPP.CommandID.HoldRange);
            _withdrawButton = CreateActionButton("Withdraw", WPP.CommandID.Withdraw);
            _optionButtons.AddRange(new DispButton[] { _closeButton, _holdButton, _withdrawButton });
            _goButton = CreateActionButton("Continue", WPP.CommandID.ExecuteMissions);
            for (int i = 0; i < MaxReactionButtons; i++)
            {
                _reactionButtons.Add(CreateActionButton("", WPP.CommandID.ReactionMove));
            }

            LayoutBoard();
            CreateShipGrids();
        }

        private DispNode CreateTextNode(SpriteFont font, DispNode.Alignment align, Color color)
        {
            DispNode node = new DispNode();
            node.Font = font;
            node.TextAlign = align;
            node.TextColor = color;
            node.PictureColor = Color.White;
            _MenuBarFore.AddChild(node);
            return node;
        }

        private DispButton CreateActionButton(string text, WPP.CommandID cmd)
        {
            DispButton b = CreateMenuButton(text, cmd, theApp.SmallMenuFont);
            b.IsVisible = false;
            _MenuBarFore.AddChild(b);
            return b;
        }

        /// <summary>
        /// Places the command bar in the middle of the screen (the halves above and below hold the
        /// forces) and its contents in a centred 1024-wide layout.
        /// </summary>
        protected void LayoutBoard()
        {
            Rectangle screen = theApp.ScreenRect;
            int xC = (screen.Width - 1024) / 2;
            _yMenuBarTop = (screen.Height - MenuBarHeight) / 2;
            _yLowerAreaTop = _yMenuBarTop + MenuBarHeight;

            _rootDispNode.DispRect = new Rectangle(0, 0, screen.Width, screen.Height);
            _MenuBarFore.DispRect = new Rectangle(0, _yMenuBarTop, screen.Width, MenuBarHeight);
            _baseNameNode.DispRect = new Rectangle(xC + 362, 4, 300, 28);
            _baseNode.DispRect = new Rectangle(xC + 464, 34, 96, 64);
            for (int i = 0; i < _infoLines.Count; i++)
            {
                _infoLines[i].DispRect = new Rectangle(xC + 12, 6 + i * 22, 340, 22);
            }

            _oddsNode.DispRect = new Rectangle(xC + 12, 186, 400, 30);
            _bannerNode.DispRect = new Rectangle(xC + 312, 176, 400, 40);

            int xButtons = xC + 1024 - 12 - ActionButtonWidth;
            _closeButton.DispRect = new Rectangle(xButtons, 8, ActionButtonWidth, ActionButtonHeight);
            _holdButton.DispRect = new Rectangle(xButtons, 50, ActionButtonWidth, ActionButtonHeight);
            _withdrawButton.DispRect = new Rectangle(xButtons, 92, ActionButtonWidth, ActionButtonHeight);
            _goButton.DispRect = new Rectangle(xButtons, 176, ActionButtonWidth, ActionButtonHeight);
            for (int i = 0; i < _reactionButtons.Count; i++)
            {
                _reactionButtons[i].DispRect = new Rectangle(xButtons - 8 - ActionButtonWidth, 8 + i * 42,
                    ActionButtonWidth, ActionButtonHeight);
            }

            if (_upperGrid != null)
            {
                _upperGrid.SetWidthAndColumns(screen.Width);
                _lowerGrid.Position = new Point(0, screen.Height - 150);
                _lowerGrid.SetWidthAndColumns(screen.Width);
            }
        }

        /// <summary>
        /// The plain board (invasions) shows the opponent's ships in a strip on top and the
        /// player's at the bottom. Subclasses build their own grids.
        /// </summary>
        protected virtual void CreateShipGrids()
        {
            _upperGrid = CreateStrip(0, true);
            _lowerGrid = CreateStrip(theApp.ScreenRect.Height - 150, true);
            UpdateShipGrids();
        }

        /// <summary>A full-width grid at y on this board: a one-row battle line (bLine) or a plain ship grid.</summary>
        protected ShipGrid CreateStrip(int y, bool bLine)
        {
            ShipGrid grid = bLine ? new ShipGrid5x2(theApp) : new ShipGrid(theApp);
            grid.Position = new Point(0, y);
            grid.Initialize();
            grid.SetWidthAndColumns(theApp.ScreenRect.Width);
            grid.OwningScreen = this;
            return grid;
        }

        /// <summary>
        /// Refreshes the attacker and defender grids: their ship lists, and a header naming the
        /// side and its decision.
        /// </summary>
        public virtual void UpdateShipGrids()
        {
            if (_upperGrid != null)
            {
                mainAttackerGrid = IsPlayerDefending() ? _upperGrid : _lowerGrid;
                mainDefenderGrid = IsPlayerDefending() ? _lowerGrid : _upperGrid;
            }
            bool bAlliedBase = _location.side == sides.Allies;
            if (mainAttackerGrid != null)
            {
                mainAttackerGrid.Caption = SideName(GameNode.Enemy(_location.side)) + " attackers - "
                    + DecisionText(_location.AttackerActionDecision);
                mainAttackerGrid.ShipList = bAlliedBase ? _JapaneseShips : _AlliedShips;
            }
            if (mainDefenderGrid != null)
            {
                mainDefenderGrid.Caption = SideName(_location.side) + " defenders - "
                    + DecisionText(_location.DefenderActionDecision);
                mainDefenderGrid.ShipList = bAlliedBase ? _AlliedShips : _JapaneseShips;
            }
        }

        //////
        // OVERRIDES
        /////

        /// <summary>
        /// Each entry takes the ships now present at the location; the first also builds the
        /// board. The options and the Go button start hidden.
        /// </summary>
        public override void Initialize()
        {
            _AlliedShips = _location.AlliedShipsPresent;
            _JapaneseShips = _location.JapaneseShipsPresent;
            if (_bFirstInitialize)
            {
                _bFirstInitialize = false;
                OnFirstInitialize();
            }
            base.Initialize();
            foreach (DispButton b in _optionButtons)
            {
                AddButtonToTabOrderList(b);
            }

            foreach (DispButton b in _reactionButtons)
            {
                AddButtonToTabOrderList(b);
            }

            AddButtonToTabOrderList(_goButton);
            SetCurrentButton(null);

            _baseNameNode.Text = _location.name;
            _baseNode.Picture = theApp.GetControlFlagTextureByNationality(
                _location.side == sides.Japan ? nationality.IJN : nationality.MIXED);
            HideActionOptions();
            _goButton.IsVisible = false;
            UpdateShipGrids();
            UpdateLocationInfoBox();
        }

        public override void DeInitialize()
        {
            if (_upperGrid != null)
            {
                _upperGrid.DeInitialize();
                _lowerGrid.DeInitialize();
            }
            base.DeInitialize();
        }

        public override void Resize()
        {
            base.Resize();
            if (_MenuBarFore != null)
            {
                LayoutBoard();
            }
        }

        /// <summary>
        /// Ends the battle display: options, Go button and banner go away, the step links are
        /// dropped and the ships lose their buttons.
        /// </summary>
        public virtual void WrapUp()
        {
            if (_MenuBarFore != null)
            {
                HideActionOptions();
                SetGoButtonDisplay("", false);
                StopFlash();
                _bannerNode.IsVisible = false;
            }
            InvokingStep = null;
            CurrentStep = null;
            OverrideHitTestTarget = null;
            InputFrozen = false;
            if (mainAttackerGrid != null)
            {
                mainAttackerGrid.DeInitialize();
            }

            if (mainDefenderGrid != null)
            {
                mainDefenderGrid.DeInitialize();
            }
        }

        /// <summary>
        /// Frozen input reaches the base class as a released mouse off the screen and no keys, so
        /// effects still run but nothing is clicked. The skip-animation router still gets clicks.
        /// </summary>
        public override void Update(GameTime gameTime, KeyboardState kbdState, MouseState mouseState, GamePadState gamepad1State)
        {
            if (_flash != null)
            {
                if (_flashStartPending)
                {
                    _flashStartPending = false;
                    _flashEnd = gameTime.TotalGameTime + TimeSpan.FromMilliseconds(2500);
                }
                else if (gameTime.TotalGameTime > _flashEnd)
                {
                    StopFlash();
                    _bannerNode.IsVisible = false;
                }
            }
            if (InputFrozen && OverrideHitTestTarget == null)
            {
                kbdState = new KeyboardState();
                mouseState = new MouseState(-1, -1, mouseState.ScrollWheelValue, ButtonState.Released,
                    ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
                gamepad1State = new GamePadState();
            }
            base.Update(gameTime, kbdState, mouseState, gamepad1State);
        }

        //////
        // INFORMATION
        /////

        /// <summary>Rewrites the tactical information beside the base.</summary>
        public void UpdateLocationInfoBox()
        {
            if (_MenuBarFore == null)
            {
                return;
            }

            sides attacker = GameNode.Enemy(_location.side);
            string[] lines = new string[]
            {
                SideName(_location.side) + " base, size " + _location.PortValue,
                "Action day " + _location.CurrentDayOfAction + ", distance " + _location.DistanceOfAction + " nm",
                "Attackers (" + SideName(attacker) + "): " + DecisionText(_location.AttackerActionDecision),
                "Defenders (" + SideName(_location.side) + "): " + DecisionText(_location.DefenderActionDecision),
                "Land based aircraft: " + _location.Airplanes,
                "Base damage: " + _location.BaseDamage + ", bomb hits: " + _location.BombHits,
                _location.Captured ? "Base captured" :
                    (_location.InvasionProgress > 0 ? "Troops ashore: " + _location.InvasionProgress : ""),
                IsPlayerDefending() ? "You are defending" : "You are attacking",
            };
            for (int i = 0; i < _infoLines.Count; i++)
            {
                _infoLines[i].Text = lines[i];
            }

            _oddsNode.Text = _oddsString;
        }

        /// <summary>Works out the odds for the player's side, shows them and returns the text.</summary>
        public string OddsMessage()
        {
            double odds = _location.Odds(PlayerSide);
            string msg;
            if (odds >= 1)
            {
                msg = "Odds " + odds.ToString("0.0") + " to 1 in your favour";
            }
            else if (odds > 0)
            {
                msg = "Odds 1 to " + (1 / odds).ToString("0.0") + " against you";
            }
            else
            {
                msg = "Odds overwhelmingly against you";
            }

            SetOddsString(msg);
            return msg;
        }

        /// <summary>Clears the odds line.</summary>
        public void ClearOddsString()
        {
            SetOddsString("");
        }

        /// <summary>Sets the odds line.</summary>
        public void SetOddsString(string odds)
        {
            if (null != odds)
            {
                _oddsString = odds;
            }
            else
            {
                _oddsString = "";
            }

            if (_oddsNode != null)
            {
                _oddsNode.Text = _oddsString;
            }
        }

        private void ShowBanner(string text, Color color)
        {
            _bannerNode.Text = text;
            _bannerNode.TextColor = color;
            _bannerNode.Alpha = 255;
            _bannerNode.IsVisible = true;
        }

        /// <summary>Shows the bombardment's effect on the base, kept until the board goes on.</summary>
        public void DisplayBombardmentDamage()
        {
            if (_MenuBarFore == null)
            {
                return;
            }

            ShowBanner("Bombardment! Base damage " + _location.BaseDamage, Color.Orange);
            UpdateLocationInfoBox();
        }

        /// <summary>A red flashing torpedo warning for about 2.5 seconds.</summary>
        public virtual void FlashTorpedoAttack()
        {
            if (_MenuBarFore == null)
            {
                return;
            }

            StopFlash();
            ShowBanner("TORPEDO ATTACK!", Color.Red);
            _flash = new FlashEffect(_bannerNode, theApp.LastRealTime, TimeSpan.FromMilliseconds(500), 255, 60);
            _flash.bIsActive = true;
            _flashStartPending = true;
            AddDispEffect(_flash);
        }

        private void StopFlash()
        {
            if (_flash != null)
            {
                RemoveDispEffect(_flash);
                _flash = null;
                _bannerNode.Alpha = 255;
            }
        }

        //////
        // PLAYER CHOICES
        /////

        /// <summary>
        /// Offers the player's choices for this round: Close, Hold and Withdraw as the options
        /// allow (hold: all three; withdraw: close or withdraw; must withdraw: withdraw only), or
        /// Launch/Continue when there is no choice, plus a reaction move for each friendly group
        /// that may divert here when the player owns the base.
        /// </summary>
        public void ShowActionOptions()
        {
            InputFrozen = false;
            Location.ActionOptions options = PlayerActionOptions;
            bool bChoice = options != Location.ActionOptions.none;
            _closeButton.IsVisible = IsDecisionOffered(options, Location.ActionDecision.close);
            _holdButton.IsVisible = IsDecisionOffered(options, Location.ActionDecision.hold);
            _withdrawButton.IsVisible = IsDecisionOffered(options, Location.ActionDecision.withdraw);
            foreach (DispButton b in _optionButtons)
            {
                b.Enabled = b.IsVisible;
            }

            if (!bChoice)
            {
                SetGoButtonDisplay(this is AirStrikePanel ? "Launch" : "Continue", true);
                _goButton.cmdID = WPP.CommandID.Launch;
            }

            int next = 0;
            if (IsPlayerDefending() && _location.ReactionPossible() && _location._reactionChioces != null)
            {
                foreach (ShipGroup group in _location._reactionChioces)
                {
                    if (next >= _reactionButtons.Count)
                    {
                        break;
                    }

                    DispButton b = _reactionButtons[next++];
                    b.Text = "React: " + group.name;
                    b.SubjectElement = group;
                    b.IsVisible = true;
                    b.Enabled = true;
                }
            }
            for (; next < _reactionButtons.Count; next++)
            {
                _reactionButtons[next].IsVisible = false;
                _reactionButtons[next].Enabled = false;
            }
            UpdateLocationInfoBox();
        }

        /// <summary>
        /// The choices each option set gives: hold allows close, hold and withdraw; withdraw
        /// allows close and withdraw; must withdraw only withdraw; none no choice at all.
        /// </summary>
        public static bool IsDecisionOffered(Location.ActionOptions options, Location.ActionDecision decision)
        {
            switch (decision)
            {
                case Location.ActionDecision.close:
                    return options == Location.ActionOptions.hold || options == Location.ActionOptions.withdraw;
                case Location.ActionDecision.hold:
                    return options == Location.ActionOptions.hold;
                case Location.ActionDecision.withdraw:
                    return options != Location.ActionOptions.none;
                default:
                    return false;
            }
        }

        protected void HideActionOptions()
        {
            foreach (DispButton b in _optionButtons)
            {
                b.IsVisible = false;
                b.Enabled = false;
            }
            foreach (DispButton b in _reactionButtons)
            {
                b.IsVisible = false;
                b.Enabled = false;
            }
        }

        /// <summary>
        /// Shows or hides the Go button, which completes the invoking step ("Continue"). Showing
        /// it gives the player the input back.
        /// </summary>
        public void SetGoButtonDisplay(string text, bool visible)
        {
            if (visible)
            {
                InputFrozen = false;
            }

            if (_goButton == null)
            {
                return;
            }

            _goButton.Text = text;
            _goButton.cmdID = WPP.CommandID.ExecuteMissions;
            _goButton.IsVisible = visible;
            _goButton.Enabled = visible;
        }

        /// <summary>Hands control back to the step that waits on the board.</summary>
        protected void CompleteInvokingStep()
        {
            ResolutionStep step = InvokingStep;
            InvokingStep = null;
            SetGoButtonDisplay("", false);
            if (step != null)
            {
                step.MarkComplete();
            }
        }

        /// <summary>
        /// Records the player's decision under the player's role, shows it and lets the waiting
        /// step go on.
        /// </summary>
        protected void MakePlayerDecision(Location.ActionDecision decision)
        {
            if (IsPlayerDefending())
            {
                _location.DefenderActionDecision = decision;
            }
            else
            {
                _location.AttackerActionDecision = decision;
            }

            HideActionOptions();
            UpdateShipGrids();
            UpdateLocationInfoBox();
            CompleteInvokingStep();
        }

        /// <summary>Launch without a choice: close in, or withdraw when that is forced.</summary>
        protected virtual void HandleLaunchButton()
        {
            if (PlayerMustWithdraw)
            {
                HandleWithdraw();
            }
            else
            {
                HandleCloseRange();
            }
        }

        protected virtual void HandleCloseRange()
        {
            MakePlayerDecision(Location.ActionDecision.close);
        }

        protected virtual void HandleHoldRange()
        {
            MakePlayerDecision(Location.ActionDecision.hold);
        }

        protected virtual void HandleWithdraw()
        {
            MakePlayerDecision(Location.ActionDecision.withdraw);
        }

        /// <summary>Sends a friendly group heading elsewhere to this battle, arriving the next day.</summary>
        protected void HandleReactionMove(ShipGroup group)
        {
            if (group == null)
            {
                return;
            }

            group.ReactionDestination = _location;
            group.DoReactionMove();

            theApp.PlayCue(WPP.AudioCues.MissionAccepted);
            foreach (DispButton b in _reactionButtons)
            {
                if (b.SubjectElement == group)
                {
                    b.IsVisible = false;
                    b.Enabled = false;
                }
            }
            UpdateLocationInfoBox();
        }

        /// <summary>
        /// Net play: the player's lower grid assignments. None on this board; AirStrikePanel
        /// overrides it.
        /// </summary>
        public virtual MemoryStream GridAssignmentsToMemoryStream()
        {
            return null;
        }

        /// <summary>
        /// Net play: the other player's grid assignments, which WPP's network handler passes in.
        /// None on this board; AirStrikePanel overrides it.
        /// </summary>
        public virtual void MakeNetGridAssignmentsFromMemoryStream(MemoryStream stream)
        {
        }

        //////
        // INPUT EVENT HANDLER
        /////
        public override void OnCommand(Point mousePt, WPP.CommandID CommandID, Element eSubject, Element eObject)
        {
            switch (CommandID)
            {
                case WPP.CommandID.CloseRange:
                    OnMenuOut();
                    HandleCloseRange();
                    break;
                case WPP.CommandID.HoldRange:
                    OnMenuOut();
                    HandleHoldRange();
                    break;
                case WPP.CommandID.Withdraw:
                    OnMenuOut();
                    HandleWithdraw();
                    break;
                case WPP.CommandID.Launch:
                    OnMenuOut();
                    HandleLaunchButton();
                    break;
                case WPP.CommandID.ExecuteMissions:
                    OnMenuOut();
                    CompleteInvokingStep();
                    break;
                case WPP.CommandID.ReactionMove:
                    HandleReactionMove(eSubject as ShipGroup);
                    break;
                case WPP.CommandID.SkipAnimation:
                    if (CurrentStep != null)
                    {
                        CurrentStep.SkipAnimation();
                    }

                    break;
                default:
                    base.OnCommand(mousePt, CommandID, eSubject, eObject);
                    break;
            }
        }
    }
}
