/*
 * Runs the main map screen: the map is sized to a 4:3 width for the screen height, centred with
 * side images in any spare width, and everything is scaled by dXScale and dYScale from a 1024x768
 * layout. Initialize builds the map node, the control overlay, the route-line layers, the status
 * and quick buttons, and per-location display nodes and click targets; Resize removes and rebuilds
 * the per-location nodes after rescaling. Clicks and keys arrive through OnCommand and OnKeyDown.
 * Selecting a task force sets _missionMode, hovering a base draws a path toward it, and clicking a
 * base assigns a patrol, raid or invasion. Update runs the overlay, hover, flash, refresh and
 * execute-countdown steps each frame, and route highlights are counted per segment so several
 * paths can share one line.
 */
namespace WPPXNA.Engine {
    using WPPXNA.Elements;
    using WPPXNA.Disp;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework;
    using System.Collections.Generic;
    using WPPXNA.AI.AStar;
    using System;
    using System.Text;

    /// <summary>
    /// Screen state for the map board: it owns the display-node tree under MapDispNode, the
    /// mission-selection state of the chosen task force, and the countdown that hands the turn to
    /// the game when the player presses Go.
    /// </summary>
    public class MapBoard : State {
        /// <summary>
        /// Pixel layout of the left-hand stack of status buttons, which starts buttonYMargin from
        /// the top, with buttonYMargin between buttons.
        /// </summary>
        int buttonXMargin = 10;
        int buttonYMargin = 5;
        int buttonWidth = 250;
        int buttonHeight = 30;
        /// <summary>
        /// Y position for the next stacked button; Initialize resets it to buttonYMargin, and every
        /// button creator adds buttonHeight + buttonYMargin (35 px), so the stack sits at 5, 40,
        /// 75, 110, 145 and 180.
        /// </summary>
        int buttonNextY;

        /// <summary>
        /// Node that draws the Pacific map; buttons, location nodes, route layers and path lines
        /// are its children, so their rectangles are relative to the map's left offset and not to
        /// the screen.
        /// </summary>
        private DispNode MapDispNode;
        /// <summary>
        /// Side images that fill the spare width left and right of the map; they are created only
        /// when the screen is wider than the map and are hidden otherwise.
        /// </summary>
        private DispNode LeftBuffer;
        private DispNode RightBuffer;
        /// <summary>
        /// Map placement in screen pixels, set by PositionAndScaleMap: iXOffMap is the left margin
        /// and the width and height are the map's drawn size.
        /// </summary>
        private int iXOffMap;
        private int iWidthOfMap;
        private int iHeightOfMap;
        /// <summary>
        /// Ratio of the drawn map to the 1024x768 layout that map points are written in; for
        /// example 1440x1080 gives 1.40625 on both axes.
        /// </summary>
        private double dXScale;
        private double dYScale;

        /// <summary>
        /// Animated sprites shared by every location; CreateBaseClickTargets hands the same
        /// instances to all locations and staggers them with a different sprite phase on each
        /// target node.
        /// </summary>
        private PictureSprite spiningTargetCircle;
        private PictureSprite arrowTargetAnim;
        private PictureSprite PatrolTargetAnim;
        public PictureSprite PatrolRequiredAnim;
        public PictureSprite PatrolRequiredMetAnim;
        private Texture2D redDot;
        private Texture2D blueDot;
        /// <summary>
        /// State of the single target that is currently blinking, set by SetFlashingTargetNode and
        /// cleared by FlashTargetNode once the blink ends.
        /// </summary>
        protected Location _flashingLoc;
        protected TimeSpan _flashStartTime;
        protected DispNode _flashTargetNode;
        /// <summary>
        /// Drop targets over each location's name and task-force area; while this is null the next
        /// CreateBaseClickTargets reloads the sprites and also makes the name-click targets.
        /// </summary>
        private List<DropTarget> _baseClickTargets;
        /// <summary>
        /// Holds the anchor icon of the last location that got one in CreateBaseClickTargets.
        /// </summary>
        private DispNode ShipsInPortIcon;
        /// <summary>
        /// Turn number at which the status buttons were last relabelled; Refresh rewrites them only
        /// when the game turn exceeds it.
        /// </summary>
        protected uint _lastRefreshTurnNumber;
        private Texture2D IJNRed;
        private Texture2D IJNFlag;
        private Texture2D IJNAnimatedFlag;
        private Texture2D AlliedFlag;
        private Texture2D IJNCarrierTF;
        private Texture2D IJNSurfaceTF;
        private Texture2D IJNTT;
        private Texture2D AlliedCarrierTF;
        private Texture2D AlliedSurfaceTF;
        private Texture2D AlliedTT;
        /// <summary>
        /// Game time in seconds at which the next countdown tick is due.
        /// </summary>
        private double countdownNextTock;
        private StencilOverlay ControlOverlay;
        /// <summary>
        /// Last IJN control sequence number copied into the overlay; InitVertexInfo rebuilds the
        /// fans only when the game's number is higher, and setting it to 0 forces a rebuild.
        /// </summary>
        private uint _lastGameNodeSequenceNum;
        private MissionListPanel _mlPanel;
        /// <summary>
        /// Results of CalcAllowedMissions for the selected task force and target; they are read
        /// straight after that call.
        /// </summary>
        private bool RaidAllowed;
        private bool InvasionAllowed;
        /// <summary>
        /// List panel that is reopened whenever a panel stacked over it is closed, unless a mission
        /// is being chosen.
        /// </summary>
        private ListPanel _stickyListPanel;
        /// <summary>
        /// Location the mouse is hovering; Update clears it and its highlight once the mouse leaves
        /// both its name and task-force rectangles.
        /// </summary>
        protected Location _hoverLoc;
        private TFListPanel _tfList;
        /// <summary>
        /// Set while the victory panel is shown; it also makes the Go command restart the app
        /// instead of starting the countdown.
        /// </summary>
        private bool bVictoryPanelActive;
        private ActiveShipReportList activeShipReportList;
        public GameNode gameNode;
        public SpriteFont NormalFont;
        public SpriteFont TitleFont;
        protected Texture2D PacificMap;
        private TaskForce _selectedTF;
        /// <summary>
        /// True from selecting a task force until a target is chosen or the choice is cancelled;
        /// while it is set, hovering draws paths and clicking a base sets a mission.
        /// </summary>
        private bool _missionMode;
        private Location _missionDest;
        /// <summary>
        /// Result of the last FindMissionPath; _missionPath can be non-null while this is false,
        /// because a nearest partial path is kept for drawing.
        /// </summary>
        private bool IsMissionPathValid;
        private List<IPathable> _missionPath;
        private AStar _aStar;
        private bool _countdownMode;
        private bool _executeMode;
        /// <summary>
        /// Figures for the hovered mission path, filled by GetMissionDetails and shown by
        /// ShowMissionDetailsMsg.
        /// </summary>
        private uint _missionDistance;
        private uint _missionDays;
        private uint _missionCE;
        private ExecutePanel executePanel;
        /// <summary>
        /// Seconds left on the execute countdown; HandleExecuteButton sets it to 3 and Update
        /// lowers it once per game second.
        /// </summary>
        private uint countdownTimer;
        private DispButton MainMenuButton;
        private DispButton ReportsButton;
        private DispButton OilButton;
        private DispButton SeaLanesButton;
        private DispButton B29Button;
        private DispButton DateButton;
        private DispButton GoButton;
        private DispButton RouteToggle;
        private DispButton MessageReplay;
        private DispButton AllTFListButton;
        private DispButton ActiveListButton;
        /// <summary>
        /// Lines of the path being shown for the hovered base or mission; they are removed and
        /// rebuilt on each hover.
        /// </summary>
        private List<LineDraw> PathDrawingNodes;
        /// <summary>
        /// One faint white line per route, drawn under RouteWebParentNode, which the route toggle
        /// shows or hides.
        /// </summary>
        private List<LineDraw> RouteDrawingNodes;
        /// <summary>
        /// One line per route under PathDisplayParentNode; these start invisible and are tinted by
        /// the highlight counters when task force paths use the route.
        /// </summary>
        private List<LineDraw> SavedPathDrawingNodes;
        /// <summary>
        /// Parents of the two route-line layers; both cover the whole map, and the web layer's
        /// visibility follows gameNode.ShowRouteLines.
        /// </summary>
        private DispNode RouteWebParentNode;
        private DispNode PathDisplayParentNode;
        protected AutoFadeMessage lowrightMsg;
        protected AutoFadeMessage StartOfTurnMsg;
        /// <summary>
        /// Last turn whose start-of-turn message was shown, so the message appears once per turn
        /// unless it is forced.
        /// </summary>
        protected uint _lastTurnBeginTurnMsgShown;
        private DispNode _NetworkStatusDispNode;
       
        /// <summary>
        /// Only sets up flags and empty lists; display nodes are built later by Initialize, and
        /// _baseClickTargets stays null so the first CreateBaseClickTargets loads the target
        /// sprites.
        /// </summary>
        public MapBoard(WPP app) : base(app) {
            _missionMode = false;
            _aStar = new AStar();
            PathDrawingNodes = new List<LineDraw>(10);
            _countdownMode = false;
            _executeMode = false;
            _lastGameNodeSequenceNum = 0;
            bVictoryPanelActive = false;
            _hoverLoc = null;
            RouteDrawingNodes = new List<LineDraw>(70);
            SavedPathDrawingNodes = new List<LineDraw>(70);
        }

        /// <summary>
        /// Recomputes map placement and scale for the new screen size, moves every fixed-position
        /// control to match, then rebuilds the per-location nodes so they are placed at the new
        /// scale.
        /// </summary>
        public override void Resize() {
            base.Resize();

            // This must come before the moves below, because XFromRight and the overlay both use
            // the new map size and offset.
            PositionAndScaleMap();

            if(ControlOverlay != null) {
                ControlOverlay.SetScaleFactors(dXScale, dYScale, iXOffMap);
            }
            // The button sits at (0,0) inside its parent node, so the parent is the one that gets
            // moved.
            if(GoButton != null && GoButton.Parent != null) {
                GoButton.Parent.DispRect = new Rectangle(
                    XFromRight(MapDispNode, buttonWidth / 2 + buttonXMargin), 
                    buttonYMargin,
                    buttonWidth / 2, 
                    buttonHeight);
            }
            // The four small quick buttons sit in a row 1.5 button heights (45 px) above the
            // bottom, at 40, 80, 120 and 160 px from the map's right edge, each 30 px wide.
            if (RouteToggle != null && RouteToggle.Parent != null) {
                RouteToggle.Parent.DispRect = new Rectangle(
                    XFromRight(MapDispNode, 40),
                    YFromBottom((int) (1.5 * buttonHeight)),
                    30,
                    buttonHeight);
            }
            if (MessageReplay != null && MessageReplay.Parent != null) {
                MessageReplay.Parent.DispRect = new Rectangle(
                    XFromRight(MapDispNode, 80),
                    YFromBottom((int)(1.5 * buttonHeight)),
                    30,
                    buttonHeight);
            }
            if (AllTFListButton != null && AllTFListButton.Parent != null) {
                AllTFListButton.Parent.DispRect = new Rectangle(
                    XFromRight(MapDispNode, 120),
                    YFromBottom((int)(1.5 * buttonHeight)),
                    30,
                    buttonHeight);
            }
            if (ActiveListButton != null && ActiveListButton.Parent != null) {
                ActiveListButton.Parent.DispRect = new Rectangle(
                    XFromRight(MapDispNode, 160),
                    YFromBottom((int)(1.5 * buttonHeight)),
                    30,
                    buttonHeight);
            }
            // The network status box shares the bottom row, 500 px from the right and 300 px wide.
            if (_NetworkStatusDispNode != null) {
                _NetworkStatusDispNode.DispRect = new Rectangle(
                    XFromRight(MapDispNode, 500),
                    YFromBottom((int)(1.5 * buttonHeight)),
                    300,
                    buttonHeight
                    );
            }
            // The mission details message, 324 px from the right and 138 px from the bottom, the
            // same place used when it is created in ShowMissionDetailsMsg.
            if (lowrightMsg != null) {
                lowrightMsg.Reposition(
                    iXOffMap + XFromRight(MapDispNode, 324),
                    YFromBottom(138));
            }
            if (StartOfTurnMsg != null) {
                // Both messages are placed with iXOffMap added to the XFromRight result, as
                // when they were created.
                StartOfTurnMsg.Reposition(
                    iXOffMap + XFromRight(MapDispNode, 324),
                    YFromBottom(138));
            }

            //
            // now recreate the map graphics that are supposed to scale with the map
            // this will pick up any proper scaling based on ScreenRect
            //

            // the repaint on MapBoard will correctly place this.  need to reset the button targets
            if (_baseClickTargets != null && gameNode != null && MapDispNode != null) {

                // remove nodes from dispNode tree that just got moved and scaled
                LocationList locs = gameNode.GetLocationList();
                // Each location's map nodes are detached and nulled, so CreateBaseClickTargets
                // sees null fields and makes fresh nodes at the new size instead of adding the old
                // ones a second time.
                foreach (Location curLoc in locs) {
                   MapDispNode.RemoveChild(curLoc.MapTargetUndernode);
                   MapDispNode.RemoveChild(curLoc.MapTargetNode);
                   MapDispNode.RemoveChild(curLoc.MapTextNode);
                   MapDispNode.RemoveChild(curLoc.MapSizeUnderNode);
                   MapDispNode.RemoveChild(curLoc.MapSizeNode);
                   MapDispNode.RemoveChild(curLoc.LSTDisplay);
                   MapDispNode.RemoveChild(curLoc.AnchorIcon);
                   curLoc.MapTargetUndernode = null;
                   curLoc.MapTargetNode = null;
                   curLoc.MapTextNode = null;
                   curLoc.MapSizeUnderNode = null;
                   curLoc.MapSizeNode = null;
                   curLoc.LSTDisplay = null;
                   curLoc.AnchorIcon = null;
                   curLoc.TFDisplay = null; // let this be removed in the button target clear
                }

                // The task-force targets were nulled on the locations above; they are removed here
                // through this list, which also holds the name targets.
                foreach (DropTarget tag in _baseClickTargets) {
                    MapDispNode.RemoveChild(tag);
                }
                // Nulling the list makes CreateBaseClickTargets take its first-time branch, which
                // reloads the sprites and rebuilds the name-click targets as well.
                _baseClickTargets.Clear();
                _baseClickTargets = null;
                CreateBaseClickTargets();
            }
        }

        /// <summary>
        /// Converts a rectangle from the 1024x768 layout to screen scale; with bScaleSize false
        /// only the position moves. For example (100,50,32,32) at scale 1.40625 becomes
        /// (140,70,45,45), or (140,70,32,32) when the size is kept.
        /// </summary>
        protected Rectangle ScaleRectangle(Rectangle rec1024, bool bScaleSize) {
            Rectangle rScaled = new Rectangle();
            rScaled.X = (int) (rec1024.X * dXScale);
            rScaled.Y = (int) (rec1024.Y * dYScale);
            if(bScaleSize) {
                rScaled.Width = (int) (rec1024.Width * dXScale);
                rScaled.Height = (int) (rec1024.Height * dYScale);
            } else {
                rScaled.Width = rec1024.Width;
                rScaled.Height = rec1024.Height;
            }
            return rScaled;
        }

        /// <summary>
        /// Scales a point from the 1024x768 layout, truncating toward zero; (512,384) at 1.40625
        /// becomes (720,540).
        /// </summary>
        protected Point ScalePoint(Point pt1024) {
            return new Point((int) (pt1024.X * dXScale), (int) (pt1024.Y * dYScale));
        }

        /// <summary>
        /// Map width for a given screen height: four common heights have fixed widths, and any
        /// other height uses 1.333 times the height, truncated, so 900 gives 1199.
        /// </summary>
        int Pick4by3WidthBasedOnHeight(int iHeight) {
            if(iHeight == 768) {
                return 1024;
            } else if (iHeight == 1024) {
                return 1366;
            } else if (iHeight == 1080) {
                return 1440;
            } else if (iHeight == 1200) {
                return 1600;
            } else {
                return (int) (1.333 * iHeight);
            }
        }
        /// <summary>
        /// Places the map at a 4:3 width for the current screen height and sets the scale factors
        /// that every later layout call uses; it can run before MapDispNode and the route layers
        /// exist, and it skips them while they are null.
        /// </summary>
        protected void PositionAndScaleMap() {
            iXOffMap = 0;
            iWidthOfMap = 1024;
            iHeightOfMap = theApp.ScreenRect.Height;

            iWidthOfMap = Pick4by3WidthBasedOnHeight(iHeightOfMap);
            // Worked case: a 1920x1080 screen gives a map width of 1440, 480 px spare, iXOffMap
            // 240, a left buffer over 0..240 and a right buffer over 1680..1920.
            int iExtraWidth = theApp.ScreenRect.Width - iWidthOfMap; 
            // With zero or negative spare width, for example 1280x1024, which asks for 1366, the
            // map starts at x=0 and the side buffers are hidden.
            if(iExtraWidth > 0) {
                iXOffMap = iExtraWidth / 2;
                // The buffers are created once and added to the root node, not to the map, so they
                // are not moved by the map offset.
                if(LeftBuffer == null) {
                    LeftBuffer = new DispNode();
                    _rootDispNode.AddChild(LeftBuffer);
                }
                LeftBuffer.DispRect = new Rectangle(0, 0, iXOffMap, iHeightOfMap);
                LeftBuffer.Picture = theApp.GameContent.Load<Texture2D>("Content\\Backgrounds\\IJNSidebar");
                LeftBuffer.PictureColor = Color.White;
                LeftBuffer.IsVisible = true;
                if(RightBuffer == null) {
                    RightBuffer = new DispNode();
                    _rootDispNode.AddChild(RightBuffer);
                }
                // The right buffer starts where the map ends and is given the same width as the
                // left one.
                RightBuffer.DispRect = new Rectangle(iXOffMap + iWidthOfMap, 0, iExtraWidth / 2, iHeightOfMap);
                RightBuffer.Picture = theApp.GameContent.Load<Texture2D>("Content\\Backgrounds\\AlliedSidebar");
                RightBuffer.PictureColor = Color.White;
                RightBuffer.IsVisible = true;
            }
            else {
                iXOffMap = 0;
                if (RightBuffer != null)
                    RightBuffer.IsVisible = false;
                if (LeftBuffer != null)
                    LeftBuffer.IsVisible = false;
            }
            // Null during the first call from Initialize, which then sets the map rectangle
            // itself.
            if(MapDispNode != null) {
                MapDispNode.DispRect = new Rectangle(iXOffMap, 0, iWidthOfMap, iHeightOfMap);
            }
            // These scales are relative to the 1024x768 layout that map points, routes and button
            // layouts are written in.
            dXScale = ((double) iWidthOfMap) / 1024;
            dYScale = ((double) iHeightOfMap) / 768;
            // Passes the same placement to the game so its control-area geometry lines up with the
            // drawn map.
            if (gameNode != null) {
                gameNode.InitControlTransforms(iXOffMap, iWidthOfMap, iHeightOfMap);
            }
            // The route lines are rebuilt from scratch so they follow the new map size;
            // PathDisplayParentNode is created together with RouteWebParentNode, so it is not null
            // here.
            if (RouteWebParentNode != null) {
                RouteWebParentNode.DispRect = new Rectangle(0, 0, iWidthOfMap, iHeightOfMap);
                PathDisplayParentNode.DispRect = new Rectangle(0, 0, iWidthOfMap, iHeightOfMap);
                CreateRouteDrawingList();
            }
        }

        /// <summary>
        /// Makes a left-stack button: a background node at the current buttonNextY holds a
        /// DispButton at (0,0) that sends cmdID to this screen, and the stack position then moves
        /// down one slot.
        /// </summary>
        DispButton CreateStandardButton(string initialText, WPP.CommandID cmdID) {
            DispNode dn =  new DispNode();
            dn.DispRect = new Rectangle(buttonXMargin, buttonNextY, buttonWidth, buttonHeight);
            dn.Picture = theApp.GameContent.Load<Texture2D>("Content\\Backgrounds\\NewButtonBack");
            dn.PictureColor = Color.White;
            dn.TextColor = Color.White;
            MapDispNode.AddChild(dn);
            DispButton b = new DispButton();
            b.DispRect = new Rectangle(0, 0, buttonWidth, buttonHeight);
            b.Text = initialText;
            b.cmdID = cmdID;
            b.cmdTarget = this;
            b.SetStandardColors(theApp);
            b.Font = theApp.SmallMenuFont;
            dn.AddChild(b);
            // Each call moves the stack down 35 px; creation order is therefore the top-to-bottom
            // order.
            buttonNextY += buttonHeight + buttonYMargin;
            return b;
        }

        /// <summary>
        /// Creates the Go button once, at the top right of the map, half the width of a stack
        /// button; it sends ExecuteMissions to this screen.
        /// </summary>
        void CreateGoButton() {
            if (GoButton == null) {
                DispNode dn = new DispNode();
                dn.DispRect = new Rectangle(XFromRight(MapDispNode, buttonWidth / 2 + buttonXMargin), buttonYMargin, buttonWidth / 2, buttonHeight);
                dn.Picture = theApp.GameContent.Load<Texture2D>("Content\\Backgrounds\\NewButtonBack");
                dn.TextColor = Color.White;
                MapDispNode.AddChild(dn);
                GoButton = new DispButton();
                GoButton.DispRect = new Rectangle(0, 0, buttonWidth / 2, buttonHeight);
                GoButton.Text = "Go";
                GoButton.cmdID = WPP.CommandID.ExecuteMissions;
                GoButton.cmdTarget = this;
                GoButton.SetStandardColors(theApp);
                GoButton.Font = theApp.NormalFont;
                dn.AddChild(GoButton);
                // Moves the stack position even though Go is not in the stack; Go is created after
                // the last stack button, so no button is placed with this value.
                buttonNextY += buttonHeight + buttonYMargin;
            }
        }

        void CreateMainMenuButton() {
            if(MainMenuButton == null) {
                MainMenuButton = CreateStandardButton("Main Menu", WPP.CommandID.MainMenu);
            }
        }

        /// <summary>
        /// Builds the oil button label from the reserve and the supply change; for example a
        /// reserve of 5 with a change of -1 gives "Oil Reserves: 5 mo/-1".
        /// </summary>
        string OilDisplay() {
            StringBuilder sbTxt = new StringBuilder("Oil Reserves: ");
            sbTxt.Append(gameNode.OilScore);
            sbTxt.Append(" mo/");
            int iChange = gameNode.OilSupplyChange(false);
            // Zero and positive changes get an explicit plus sign, because int.ToString only
            // prints a sign for negative numbers.
            if(iChange == 0) {
                sbTxt.Append("+0");
            } else if(iChange > 0) {
                sbTxt.Append("+");
                sbTxt.Append(iChange.ToString());
            } else {
                sbTxt.Append(iChange.ToString());
            }
            return sbTxt.ToString();
        }

        void CreateReportsButton() {
            if(ReportsButton == null) {
                ReportsButton = CreateStandardButton("Reports", WPP.CommandID.Reports);
            }
        }

        void CreateOilButton() {
            if(OilButton == null) {
                OilButton = CreateStandardButton(OilDisplay(), WPP.CommandID.OilReservesPanel);
            }
        }

        /// <summary>
        /// Label for the sea-lanes button: "Sea Lanes: open", or "cut" followed by the sea-lanes
        /// score in months.
        /// </summary>
        string SeaLanesDisplay() {
            StringBuilder sbDisp = new StringBuilder("Sea Lanes: ");
            // The false argument is passed the same way as to the other gameNode queries used for
            // labels on this screen.
            if(gameNode.AreSeaLanesOpen(false)) {
                sbDisp.Append("open");
            } else {
                sbDisp.Append("cut ");
                sbDisp.Append(gameNode.SeaLanesScore);
                sbDisp.Append(" mo");
            }
            return sbDisp.ToString();
        }

        void CreateSeaLanesButton() {
            if(SeaLanesButton == null) {
                SeaLanesButton = CreateStandardButton(SeaLanesDisplay(), WPP.CommandID.SeaLanesPanel);
            }
        }

        /// <summary>
        /// B-29 label: "unavailable" before FirstB29Turn, then the bombing score over the score
        /// needed, plus the number of bomber bases, for example "12/25 +3".
        /// </summary>
        string B29Display() {
            StringBuilder sbDisp = new StringBuilder("B-29s: ");
            if (gameNode.turn < GameNode.FirstB29Turn) {
                sbDisp.Append("unavailable");
            } else {
                // The "#" format prints nothing for zero, so a zero score and zero bases are
                // written out as "0" in their own branches.
                if(gameNode.StrategicBombingScore > 0) {
                    sbDisp.Append(string.Format("{0:#}/{1:#} +", gameNode.StrategicBombingScore, gameNode._BombingScoreNeeded));
                } else {
                    sbDisp.Append(string.Format("0/{0:#} +", gameNode._BombingScoreNeeded));
                }
                if (gameNode.CurrentBomberBases(false) > 0) {
                    sbDisp.Append(string.Format("{0:#}", gameNode.CurrentBomberBases(false)));
                } else {
                    sbDisp.Append("0");
                }
            }
            return sbDisp.ToString();
        }

        void CreateB29Button() {
            if(B29Button == null) {
                B29Button = CreateStandardButton(B29Display(), WPP.CommandID.B29Panel);
            }
        }

        string DateDisplay() {
            return "Date: " + gameNode.DateDisplay();
        }

        /// <summary>
        /// Colour for the date button that goes from white toward orange-red as the adjusted
        /// survival percentage rises, capped at 18. Level 0 stays white; level 1 gives green 191
        /// and blue 101; level 18 gives green 140 and blue 8.
        /// </summary>
        Color DateDisplayColor() {
            byte Red = 255;
            byte Green = 255;
            byte Blue = 255;
            // The cap keeps the byte arithmetic from going below zero: at 18, blue is 107 - 99 =
            // 8.
            uint Level = Math.Min(gameNode.AdjustedIJNSurvivalPct, 18);
            if(Level > 0) {
                Green = (byte) (194 - 3 * Level);
                Blue = (byte)(107 - 5.5 * Level);
            }
            return new Color(Red, Green, Blue);
        }
        void CreateDateButton() {
            if(DateButton == null) {
                DateButton = CreateStandardButton(DateDisplay(), WPP.CommandID.DatePanel);
            }
        }

        /// <summary>
        /// Marks a status button orange when its condition is critical and white otherwise; a null
        /// button is ignored.
        /// </summary>
        private void SetButtonCriticality(DispButton b, bool isCritical) {
            if (b != null) {
                if (isCritical) {
                    b.TextColor = Color.DarkOrange;
                    b.NormalColor = Color.DarkOrange;
                } else {
                    b.TextColor = Color.White;
                    b.NormalColor = Color.White;
                }
            }
        }

        /// <summary>
        /// Creates the "N" quick button once; it sends ToggleRouteLines. Its position must match
        /// the one Resize sets.
        /// </summary>
        void CreateRouteToggle() {
            if (RouteToggle == null) {
                DispNode dn = new DispNode();
                dn.DispRect = new Rectangle(XFromRight(MapDispNode, 40),
                    YFromBottom((int) (1.5 * buttonHeight)),
                    30,
                    buttonHeight);
                dn.Picture = theApp.GameContent.Load<Texture2D>("Content\\Backgrounds\\NewButtonBack");
                dn.TextColor = Color.White;
                MapDispNode.AddChild(dn);
                RouteToggle = new DispButton();
                RouteToggle.DispRect = new Rectangle(0, 0, 30, buttonHeight);
                RouteToggle.Text = "N";
                RouteToggle.cmdID = WPP.CommandID.ToggleRouteLines;
                RouteToggle.cmdTarget = this;
                RouteToggle.SetStandardColors(theApp);
                RouteToggle.Font = theApp.SmallMenuFont;
                dn.AddChild(RouteToggle);
            }

        }

        /// <summary>
        /// Creates the "V" quick button once, 80 px from the right edge; it sends ReplayMessages,
        /// which forces the start-of-turn message to show again.
        /// </summary>
        void CreateMessageReplay() {
            if(MessageReplay == null) {
                DispNode dn = new DispNode();
                dn.DispRect = new Rectangle(XFromRight(MapDispNode, 80),
                    YFromBottom((int) (1.5 * buttonHeight)),
                    30,
                    buttonHeight
                    );
                dn.Picture = theApp.GameContent.Load<Texture2D>("Content\\Backgrounds\\NewButtonBack");
                dn.TextColor = Color.White;
                MapDispNode.AddChild(dn);
                MessageReplay = new DispButton();
                MessageReplay.DispRect = new Rectangle(0, 0, 30, buttonHeight);
                MessageReplay.Text = "V";
                MessageReplay.cmdID = WPP.CommandID.ReplayMessages;
                MessageReplay.cmdTarget = this;
                MessageReplay.SetStandardColors(theApp);
                MessageReplay.Font = theApp.SmallMenuFont;
                dn.AddChild(MessageReplay);
            }

        }

        /// <summary>
        /// Creates the "T" quick button once, 120 px from the right edge; it opens or closes the
        /// list of all the player's task forces.
        /// </summary>
        void CreateAllTFListButton() {
            if(AllTFListButton == null) {
                DispNode dn = new DispNode();
                dn.DispRect = new Rectangle(XFromRight(MapDispNode, 120),
                 YFromBottom((int) (1.5 * buttonHeight)),
                 30,
                 buttonHeight
                 );
                dn.Picture = theApp.GameContent.Load<Texture2D>("Content\\Backgrounds\\NewButtonBack");
                dn.TextColor = Color.White;
                MapDispNode.AddChild(dn);
                AllTFListButton = new DispButton();
                AllTFListButton.DispRect = new Rectangle(0, 0, 30, buttonHeight);
                AllTFListButton.Text = "T";
                AllTFListButton.cmdID = WPP.CommandID.AllTaskForces;
                AllTFListButton.cmdTarget = this;
                AllTFListButton.SetStandardColors(theApp);
                AllTFListButton.Font = theApp.SmallMenuFont;
                dn.AddChild(AllTFListButton);
            }
        }

        /// <summary>
        /// Creates the "A" quick button once, 160 px from the right edge; it toggles the active
        /// ships list.
        /// </summary>
        void CreateActiveListButton() {
            if(ActiveListButton == null) {
                DispNode dn = new DispNode();
                dn.DispRect = new Rectangle(XFromRight(MapDispNode, 160),
                 YFromBottom((int) (1.5 * buttonHeight)),
                 30,
                 buttonHeight
                 );
                dn.Picture = theApp.GameContent.Load<Texture2D>("Content\\Backgrounds\\NewButtonBack");
                dn.TextColor = Color.White;
                MapDispNode.AddChild(dn);
                ActiveListButton = new DispButton();
                ActiveListButton.DispRect = new Rectangle(0, 0, 30, buttonHeight);
                ActiveListButton.Text = "A";
                ActiveListButton.cmdID = WPP.CommandID.ActiveForces;
                ActiveListButton.cmdTarget = this;
                ActiveListButton.SetStandardColors(theApp);
                ActiveListButton.Font = theApp.SmallMenuFont;
                dn.AddChild(ActiveListButton);
            }
        }

        /// <summary>
        /// Starts the blink on a location's target underlay; FlashTargetNode drives it from Update
        /// until it ends.
        /// </summary>
        protected void SetFlashingTargetNode(Location loc, TimeSpan startTime) {
            // The previous flashing location is refreshed first, so its underlay is set back to
            // its normal state even if its blink was cut short.
            if (_flashingLoc != null) {
                _flashingLoc.UpdateTargetDisplays();
            }
            // A null location only does the refresh above and leaves the current flash state in
            // place.
            if (loc != null) {
                _flashingLoc = loc;
                _flashTargetNode = loc.MapTargetUndernode;
                _flashingLoc.UpdateTargetDisplays();
                // The blink starts hidden; it is hidden after UpdateTargetDisplays, which runs
                // first on the line above.
                _flashTargetNode.IsVisible = false;
                _flashStartTime = startTime;
            }
        }
        /// <summary>
        /// Blinks in 250 ms phases measured in game time: hidden, shown, hidden, shown, hidden.
        /// From 1250 ms on the node stays visible and the flash state is cleared, so this stops
        /// being called.
        /// </summary>
        protected void FlashTargetNode(GameTime curTime) {
            // Worked case: 600 ms after the start, the third branch hides the node; at 1300 ms the
            // last branch shows it and clears both fields, so Update stops calling this.
            if (_flashTargetNode != null) {
                TimeSpan tsDuration = curTime.TotalGameTime - _flashStartTime;
                double dAbsMilli = tsDuration.TotalMilliseconds;
                if (dAbsMilli < 250) {
                    _flashTargetNode.IsVisible = false;
                    return;
                } else if (dAbsMilli < 500) {
                    _flashTargetNode.IsVisible = true;
                    return;
                } else if (dAbsMilli < 750) {
                    _flashTargetNode.IsVisible = false;
                    return;
                } else if (dAbsMilli < 1000) {
                    _flashTargetNode.IsVisible = true;
                    return;
                } else if (dAbsMilli < 1250) {
                    _flashTargetNode.IsVisible = false;
                    return;
                } else {
                    _flashTargetNode.IsVisible = true;
                    _flashingLoc = null;
                    _flashTargetNode = null;
                }
            }
        }
        /// <summary>
        /// Builds or refreshes every location's map nodes: target underlays and animated targets
        /// centred on the map point, the name image, a size bar under the name, troop and anchor
        /// icons, and click targets for the task-force area and the name. It then rebuilds the
        /// control geometry and pushes it into the overlay. Fields that are already set are reused,
        /// so after Resize has nulled them they are made again.
        /// </summary>
        protected void CreateBaseClickTargets() {
            bool bCalcUseTargs = false;

            // First call for this list: the shared target sprites and the side dot textures are
            // loaded, and bCalcUseTargs enables the name-click targets below.
            if (_baseClickTargets == null) {
                _baseClickTargets = new List<DropTarget>();
                Texture2D picRaid = theApp.GameContent.Load<Texture2D>("Content\\Graphics\\raid");
                spiningTargetCircle = new PictureSprite(picRaid, 32, 32, 19);
                spiningTargetCircle.FramesPerSecond = 12;
                spiningTargetCircle.Activate(this);

                Texture2D picInvade = theApp.GameContent.Load<Texture2D>("Content\\Graphics\\invade");
                arrowTargetAnim = new PictureSprite(picInvade, 32, 32, 9);
                arrowTargetAnim.FramesPerSecond = 12;
                arrowTargetAnim.Activate(this);

                Texture2D picPatrol = theApp.GameContent.Load<Texture2D>("Content\\Graphics\\patrol");
                PatrolTargetAnim = new PictureSprite(picPatrol, 32, 32, 1);
                PatrolTargetAnim.FramesPerSecond = 12;
                PatrolTargetAnim.Activate(this);

                Texture2D picReqPatrol = theApp.GameContent.Load<Texture2D>("Content\\Graphics\\mustpatrol");
                PatrolRequiredAnim = new PictureSprite(picReqPatrol, 32, 32, 6);
                PatrolRequiredAnim.FramesPerSecond = 8;
                PatrolRequiredAnim.Activate(this);

                Texture2D picReqMetPatrol = theApp.GameContent.Load<Texture2D>("Content\\Graphics\\mustpatrol_done");
                PatrolRequiredMetAnim = new PictureSprite(picReqMetPatrol, 32, 32, 1);
                PatrolRequiredMetAnim.FramesPerSecond = 12;
                PatrolRequiredMetAnim.Activate(this);
                        
                redDot = theApp.GameContent.Load<Texture2D>("Content\\Graphics\\dot_red");
                blueDot = theApp.GameContent.Load<Texture2D>("Content\\Graphics\\dot_blue");

                // Name targets are made only on this first pass, so calls that reuse the list do
                // not add a second set.
                bCalcUseTargs = true;
            }
            
            // Locations are taken from the location list's children and cast one by one; children
            // that are not Locations are skipped.
            if(gameNode != null) {
                LocationList allLocs = gameNode.GetLocationList();
                if(allLocs != null) {
                    int iTargSpritePhase = 0;

                    // iTargSpritePhase rises by one for each new target node, so the shared
                    // animations do not all show the same frame across the map.
                    foreach(Element e in allLocs.children) {
                        Location l = e as Location;
                        if(l != null) {
                            l.IJNFlag = IJNFlag;
                            l.AlliedFlag = AlliedFlag;
                            l.IJNCTF = IJNCarrierTF;
                            l.IJNSTF = IJNSurfaceTF;
                            l.IJNTT = IJNTT;
                            l.AlliedCTF = AlliedCarrierTF;
                            l.AlliedSTF = AlliedSurfaceTF;
                            l.AlliedTT = AlliedTT;
                            // Both target nodes start hidden and are shown later by the location's
                            // own target display update.
                            if (l.MapTargetUndernode == null) {
                                l.MapTargetUndernode = new DispNode();
                                l.MapTargetUndernode.IsVisible = false; // hide until target in range
                                l.MapTargetUndernode.PictureColor = Color.White;
                            }
                            if (l.MapTargetNode == null) {
                                l.MapTargetNode = new DispNode();
                                l.MapTargetNode.IsVisible = false; // hide until target in range
                                l.MapTargetNode.PictureColor = Color.White;
                                l.MapTargetNode.PictureSpritePhase = iTargSpritePhase++;
                            }
                            l.InvasionAnim = arrowTargetAnim;
                            l.RaidAnim = spiningTargetCircle;
                            l.PatrolAnim = PatrolTargetAnim;
                            l.PatrolCompleteAnim = PatrolRequiredMetAnim;
                            l.PatrolRequiredAnim = PatrolRequiredAnim;
                            l.AlliedBackground = blueDot;
                            l.JapaneseBackground = redDot;
                            // The 32x32 target is centred on the location's map point; a point at
                            // (200,150) gives the rectangle (184,134,32,32).
                            l.MapTargetUndernode.DispRect = new Rectangle(l.MapPoint.X - 16, l.MapPoint.Y - 16, 32, 32);
                            l.MapTargetNode.DispRect = new Rectangle(l.MapPoint.X - 16, l.MapPoint.Y - 16, 32, 32);
                            MapDispNode.AddChild(l.MapTargetUndernode);
                            MapDispNode.AddChild(l.MapTargetNode);
                            // The name node is created only once per location; SetMapText(false)
                            // draws the plain name image, and the node takes that image's size,
                            // unscaled.
                            if(l.MapTextNode == null) {
                                l.MapTextNode = new DispNode();
                                l.SetMapText(false);
                                if (l.MapTextNode.Picture != null) {
                                    l.MapTextNode.DispRect = new Rectangle(l.MapNamePoint.X, l.MapNamePoint.Y, l.MapTextNode.Picture.Width, l.MapTextNode.Picture.Height);
                                }
                                l.MapTextNode.DontScalePicture = true;
                                l.MapTextNode.TextColor = Color.White;
                                MapDispNode.AddChild(l.MapTextNode);
                            }
                            // The 50 px size bar is centred under the name: a name at X=300 that
                            // is 80 px wide gives 300 + 40 - 25 = 315, so the bar covers 315..365.
                            int iSizeUnderlineX = 0;
                            if (l.MapTextNode.Picture != null) {
                                iSizeUnderlineX = l.MapNamePoint.X + l.MapTextNode.Picture.Width / 2 - 25;
                            }
                            // The underlay and the bar need the name image for their position, so
                            // they are skipped for a location whose name has no picture.
                            if (l.MapSizeUnderNode == null && l.MapTextNode.Picture != null) {
                                l.MapSizeUnderNode = new DispNode();
                                l.MapSizeUnderNode.DispRect = new Rectangle(iSizeUnderlineX, l.MapNamePoint.Y + l.MapTextNode.Picture.Height, 50, 3);
                                l.MapSizeUnderNode.Picture = theApp.GameContent.Load<Texture2D>("Content\\Graphics\\SizeBar");
                                l.MapSizeUnderNode.DontScalePicture = false;
                                l.MapSizeUnderNode.TextColor = Color.Gray;
                                l.MapSizeUnderNode.Alpha = 190;
                                MapDispNode.AddChild(l.MapSizeUnderNode);
                            }
                            if (l.MapSizeNode == null && l.MapTextNode.Picture != null) {
                                l.MapSizeNode = new DispNode();
                                // The bar lies on its underlay, in the same map coordinates as the
                                // name image.
                                l.MapSizeNode.DispRect = new Rectangle(iSizeUnderlineX, l.MapNamePoint.Y + l.MapTextNode.Picture.Height, 50, 3);
                                l.MapSizeNode.Picture = theApp.GameContent.Load<Texture2D>("Content\\Graphics\\RouteWhite");
                                l.MapSizeNode.DontScalePicture = false;
                                l.MapSizeNode.TextColor = Color.Gray;
                                l.MapSizeNode.Alpha = 210;
                                MapDispNode.AddChild(l.MapSizeNode);
                            }
                            // Sets the bar's length for the base's current size on top of the grey
                            // underlay.
                            l.SetMapBaseSizeBar();
                            // A null TFDisplay means this location has no task-force target or
                            // icons yet; they are all created together in this block.
                            if(l.TFDisplay == null) {
                                DropTarget tfTarget = new DropTarget();
                                tfTarget.DispRect = l.MapTFRectangle;
                                tfTarget.TextColor = Color.White;
                                l.TFDisplay = tfTarget;

                                // Both the primary and secondary commands open the task force
                                // list, and hovering counts as hovering the base.
                                tfTarget.cmdTarget = this;
                                tfTarget.cmdID = WPP.CommandID.InvokeTFList;
                                tfTarget.CmdID_B = WPP.CommandID.InvokeTFList;
                                tfTarget.hoverCmdID = WPP.CommandID.HoverBase;
                                tfTarget.SubjectElement = l;
                                tfTarget.DisabledColor = Color.White;
                                tfTarget.HighlightColor = Color.White;
                                tfTarget.NormalColor = Color.White;
                                _baseClickTargets.Add(tfTarget);
                                MapDispNode.AddChild(tfTarget);

                                DispNode lstIcon = new DispNode();
                                lstIcon.DispRect = new Rectangle(l.MapNamePoint.X, l.MapNamePoint.Y, 16, 16);
                                lstIcon.TextColor = Color.White;
                                lstIcon.Alpha = 160;
                                lstIcon.Picture = theApp.GameContent.Load<Texture2D>("Content\\Graphics\\troops");
                                // The troop and anchor icons ignore hit tests, so clicks over the
                                // name still reach the drop targets below them.
                                lstIcon.IgnoreHitTest = true;
                                l.LSTDisplay = lstIcon;
                                MapDispNode.AddChild(lstIcon);

                                DispNode anchorIcon = new DispNode();
                                ShipsInPortIcon = anchorIcon;
                                anchorIcon.DispRect = new Rectangle(l.MapNamePoint.X, l.MapNamePoint.Y, 16, 16);
                                anchorIcon.TextColor = Color.White;
                                anchorIcon.Alpha = 160;
                                anchorIcon.Picture = theApp.GameContent.Load<Texture2D>("Content\\Graphics\\anchor");
                                anchorIcon.DontScalePicture = true;
                                anchorIcon.IgnoreHitTest = true;
                                l.AnchorIcon = anchorIcon;
                                MapDispNode.AddChild(anchorIcon);
                            }
                            // Clicking the name selects the base, which opens its panel or sets
                            // the mission target; the secondary command opens its task force list.
                            if(bCalcUseTargs) {
                                DropTarget dt = new DropTarget();
                                // The name text is set before MapTextRectangle is read, so the
                                // target covers the plain name.
                                l.SetMapText(false);
                                dt.DispRect = l.MapTextRectangle;
                                dt.cmdTarget = this;
                                dt.cmdID = WPP.CommandID.SelectBase;
                                dt.CmdID_B = WPP.CommandID.InvokeTFList;
                                dt.hoverCmdID = WPP.CommandID.HoverBase;
                                dt.SubjectElement = l;
                                _baseClickTargets.Add(dt);
                                MapDispNode.AddChild(dt);
                            }
                        }
                    }
                }
            }


            // The control mesh and vectors are rebuilt after the location nodes are placed;
            // InitVertexInfo then copies them to the overlay if the game's sequence number has
            // risen.
            gameNode.CreateControlMeshList();
            gameNode.CalcIJNControlVectors();
            InitVertexInfo();
        }


        /// <summary>
        /// Makes a new stencil overlay that draws the IJN flag over the area Japan controls, using
        /// the current map scale and offset, and attaches it to the map node.
        /// </summary>
        private void CreateControlOverlay() {
            ControlOverlay = new StencilOverlay(theApp);
            ControlOverlay.SetScaleFactors(dXScale, dYScale, iXOffMap);
            if (IJNAnimatedFlag != null) {
                ControlOverlay.OverlayImage = IJNAnimatedFlag;
                // The animated flag is a sprite sheet played at 10 frames per second; the static
                // flag is used when the animated one did not load.
                ControlOverlay.SetAnimationParams(150, 100, 30);
                ControlOverlay.FramesPerSecond = 10;
                ControlOverlay.testfont = theApp.PanelHeading;
            } else {
                ControlOverlay.OverlayImage = IJNFlag;
            }
            ControlOverlay.InitVertexInfo(gameNode.IJNControlRect, theApp.ScreenAspectRatio);
            MapDispNode.StenciledOverlay = ControlOverlay;
            // Resetting the sequence number makes the next InitVertexInfo copy the control fans
            // into this new overlay, which starts without any.
            _lastGameNodeSequenceNum = 0;
        }


        /// <summary>
        /// Builds the screen the first time, then creates any missing buttons and targets,
        /// registers tab order and leaves no button selected. Each creator is null-guarded, so
        /// calling it again adds nothing twice.
        /// </summary>
        public override void Initialize() {
            if(_rootDispNode == null) {
                CreateRootDispNode();
                _rootDispNode.DispRect = theApp.ScreenRect;
                // Scales the map before MapDispNode exists, so the map rectangle and the overlay's
                // scale factors can use the computed size.
                PositionAndScaleMap();

                // The map picture comes from LoadGraphicsContent; if that has not run yet,
                // PacificMap is null here and is set on the node when it does.
                MapDispNode = new DispNode();
                MapDispNode.DispRect = new Rectangle(iXOffMap, 0, iWidthOfMap, iHeightOfMap);
                MapDispNode.Picture = PacificMap;
                MapDispNode.TextColor = Color.White;
                _rootDispNode.AddChild(MapDispNode);

                CreateControlOverlay();
            }
            // The route web starts hidden and the path layer visible; both are filled by
            // CreateRouteDrawingList, which needs gameNode.
            if (RouteWebParentNode == null) {
                RouteWebParentNode = new DispNode();
                RouteWebParentNode.DispRect = new Rectangle(0, 0, iWidthOfMap, iHeightOfMap);
                RouteWebParentNode.TextColor = Color.White;
                RouteWebParentNode.IsVisible = false;
                MapDispNode.AddChild(RouteWebParentNode);

                PathDisplayParentNode = new DispNode();
                PathDisplayParentNode.DispRect = new Rectangle(0, 0, iWidthOfMap, iHeightOfMap);
                PathDisplayParentNode.TextColor = Color.White;
                PathDisplayParentNode.IsVisible = true;
                MapDispNode.AddChild(PathDisplayParentNode);
                CreateRouteDrawingList();
            }
            // Route visibility is stored on the game, so a loaded game keeps the player's
            // route-lines setting.
            if (gameNode != null) {
                RouteWebParentNode.IsVisible = gameNode.ShowRouteLines;
            } else {
                RouteWebParentNode.IsVisible = false;
            }

            // The stack of left buttons restarts at the top margin before the button creators run.
            buttonNextY = buttonYMargin;
            CreateMainMenuButton();
            CreateReportsButton();
            CreateOilButton();
            CreateSeaLanesButton();
            CreateB29Button();
            CreateDateButton();
            CreateGoButton();
            CreateRouteToggle();
            CreateMessageReplay();
            CreateAllTFListButton();
            CreateActiveListButton();
            CreateBaseClickTargets();

            // Tab order runs down the left stack, then Go, then the bottom quick buttons from left
            // to right (A, T, V, N), which is not the order they were created in.
            base.Initialize();
            AddButtonToTabOrderList(MainMenuButton);
            AddButtonToTabOrderList(ReportsButton);
            AddButtonToTabOrderList(OilButton);
            AddButtonToTabOrderList(SeaLanesButton);
            AddButtonToTabOrderList(B29Button);
            AddButtonToTabOrderList(DateButton);
            AddButtonToTabOrderList(GoButton);
            AddButtonToTabOrderList(ActiveListButton);
            AddButtonToTabOrderList(AllTFListButton);
            AddButtonToTabOrderList(MessageReplay);
            AddButtonToTabOrderList(RouteToggle);

            SetCurrentButton(null); // specifically _NO_ top level button should be default
            SetSoftClick();
        }

        public override void DeInitialize() {
            base.DeInitialize();
        }

        /// <summary>
        /// Runs every frame from Update but only relabels the status buttons when a new turn has
        /// begun; _lastRefreshTurnNumber starts at 0, so the first call on turn 1 or later relabels
        /// them.
        /// </summary>
        public override void Refresh() {
            // ReportsButton is set back to "Reports" together with the other labels.
            if (_rootDispNode != null && _lastRefreshTurnNumber < gameNode.turn) {
                ReportsButton.Text = "Reports";
                OilButton.Text = OilDisplay();
                SetButtonCriticality(OilButton, gameNode.IsOilSupplyCritical());
                SeaLanesButton.Text = SeaLanesDisplay();
                SetButtonCriticality(SeaLanesButton, gameNode.IsSeaLanesCritical());
                B29Button.Text = B29Display();
                SetButtonCriticality(B29Button, gameNode.IsBombingCriticalForJapan());
                DateButton.Text = DateDisplay();
                DateButton.TextColor = DateDisplayColor();
                DateButton.NormalColor = DateDisplayColor();
                _lastRefreshTurnNumber = gameNode.turn;
            }
            base.Refresh();
        }

        /// <summary>
        /// Asks every location to redraw its ship icons and target markers from the current game
        /// state.
        /// </summary>
        public void UpdateTaskForceIcons() {
            if (gameNode != null) {
                LocationList allLocs = gameNode.GetLocationList();
                if(allLocs != null) {
                    foreach(Location loc in allLocs) {
                        loc.UpdateShips();
                        loc.UpdateTargetDisplays();
                    }
                }
            }
        }

        /// <summary>
        /// Loads fonts, the map and all flag and task force textures once, using a null field as
        /// the "already loaded" test; when the screen already exists it also reattaches the map and
        /// makes a new overlay.
        /// </summary>
        public override void LoadGraphicsContent(bool loadAllContent) {
            base.LoadGraphicsContent(loadAllContent);
            // Fonts and the map picture load on the first call only; TitleFont doubles as the
            // marker.
            if (TitleFont == null) {
                TitleFont = theApp.TitleFont;
                NormalFont = theApp.NormalFont;
                PacificMap = theApp.GameContent.Load<Texture2D>("Content\\Backgrounds\\PacificMap");
            }

            // On a later load the map node gets its picture again and the control overlay is
            // rebuilt.
            if (_rootDispNode != null) {
                MapDispNode.Picture = PacificMap;
                CreateControlOverlay();
            }

            // The animated flag load sits in a try block; if it throws, the overlay falls back to
            // the static flag and IJNAnimatedFlag stays null, which CreateControlOverlay also
            // checks.
            if (IJNFlag == null) {
                IJNFlag = theApp.GameContent.Load<Texture2D>("Content\\Graphics\\IJNFlag");
                try {
                    IJNAnimatedFlag = theApp.GameContent.Load<Texture2D>("Content\\Graphics\\IJNAnimatedFlag");
                    if (ControlOverlay != null) {
                        ControlOverlay.OverlayImage = IJNAnimatedFlag;
                    }
                } catch {
                    IJNAnimatedFlag = null;
                    if (ControlOverlay != null) {
                        ControlOverlay.OverlayImage = IJNFlag;
                    }
                }
            }

            // The Allied side uses the USN flag texture.
            if (AlliedFlag == null) {
                AlliedFlag = theApp.GameContent.Load<Texture2D>("Content\\Graphics\\USNFlag");
            }

            // Task force icon textures for both sides are loaded together; IJNCarrierTF alone
            // serves as the marker for all six.
            if (IJNCarrierTF == null) {
                IJNCarrierTF = theApp.GameContent.Load<Texture2D>("Content\\Graphics\\IJNCarrierTF");
                IJNSurfaceTF = theApp.GameContent.Load<Texture2D>("Content\\Graphics\\IJNSurfaceTF");
                IJNTT = theApp.GameContent.Load<Texture2D>("Content\\Graphics\\IJNTT");
                AlliedCarrierTF = theApp.GameContent.Load<Texture2D>("Content\\Graphics\\USNCV");
                AlliedSurfaceTF = theApp.GameContent.Load<Texture2D>("Content\\Graphics\\USNBB");
                AlliedTT = theApp.GameContent.Load<Texture2D>("Content\\Graphics\\USNTT");
            }
        }

        public override void UnloadGraphicsContent(bool unloadAllContent) {
            base.UnloadGraphicsContent(unloadAllContent);
        }

        /// <summary>
        /// Per-frame update in a fixed order: overlay animation, end of hover, target blink, base
        /// update that also dispatches button and hover commands, overlay geometry refresh, network
        /// status, status labels, then the execute countdown.
        /// </summary>
        public override void Update(GameTime gameTime, KeyboardState kbdState, MouseState mouseState, GamePadState gamepad1State) {
            // Advances the overlay's flag animation.
            if (ControlOverlay != null) {
                ControlOverlay.Apply(gameTime);
            }

            // when the mouse comes back from a hover event within any base, all should be updated
            // this is called before any node action are taken (e.g. hover and click commands)
            if (_hoverLoc != null) {
                // Mouse X is shifted by the map's left offset so it can be tested against location
                // rectangles, which are in map-node coordinates.
                Point mousePt = new Point(mouseState.X - iXOffMap, mouseState.Y);
                if (!_hoverLoc.MapTextRectangle.Contains(mousePt)
                     && !_hoverLoc.MapTFRectangle.Contains(mousePt)) {
                    _hoverLoc.SetMapText(false);
                    RemovePathDrawingNodesFromDispTree(); // get rid of conditional mission paths on hover
                    _hoverLoc = null;
                }
            }

            // The blink only runs while a target is set; FlashTargetNode clears it when the blink
            // ends.
            if (_flashTargetNode != null) {
                FlashTargetNode(gameTime);
            }
            base.Update(gameTime, kbdState, mouseState, gamepad1State); // updates the board graphics and DispButton actions
            // Picks up any control-area change made by commands handled in base.Update during this
            // same frame.
            InitVertexInfo();
            ShowNetworkStatus();
            Refresh();

            if (_countdownMode && executePanel != null) {
                TimeSpan tsDuration = gameTime.TotalGameTime;
                double dSeconds = tsDuration.TotalSeconds;
                // The countdown ticks each game-time second. countdownNextTock advances by exactly
                // one each tick, so after a long stall the missed ticks are caught up one per
                // frame.
                if (dSeconds > countdownNextTock) {
                    // The timer stops at zero instead of wrapping the unsigned value.
                    if (countdownTimer > 0) {
                        countdownTimer--;
                    }
                    executePanel.SetCountdownTimer(countdownTimer);
                    countdownNextTock += 1;
                    // With the timer starting at 3, the ticks show 2, 1 and 0, and the end handler
                    // runs once the panel reports that the countdown is done.
                    if (executePanel.IsCountdownTimerDone()) {
                        HandleEndOfCountdownTimer();
                    }
                }
            }

        }

        /// <summary>
        /// Closes every open panel, including the execute panel, before the game resolves the turn.
        /// </summary>
        protected void HandleEndofCountdownTimerForLocalGame() {
            ClosePanelStack();
            theApp.ActiveGame.ResolveTurn();
        }

        protected void HandleEndOfCountdownTimerForNetHost() {
        }

        protected void HandleEndOfCountdownTimerForNetClient() { }
        /// <summary>
        /// Chooses what ends the countdown by the game's play type; unspecified is handled the same
        /// as a local game.
        /// </summary>
        protected void HandleEndOfCountdownTimer() {
            switch (theApp.ActiveGame._playType) {
                default:
                    break;
                case GameNode.PlayType.unspecified:
                case GameNode.PlayType.local:
                    HandleEndofCountdownTimerForLocalGame();
                    break;
                case GameNode.PlayType.networkClient:
                    HandleEndOfCountdownTimerForNetClient();
                    break;
                case GameNode.PlayType.networkHost:
                    HandleEndOfCountdownTimerForNetHost();
                    break;
            }
        }

        /// <summary>
        /// Copies the game's control geometry into the overlay when it has changed: the control
        /// rectangle, up to four control fans and all the uncontrolled fans, recording the sequence
        /// number so unchanged frames skip the work.
        /// </summary>
        void InitVertexInfo() {
            // Update, Draw and CreateBaseClickTargets all call this, so the number check keeps
            // repeated calls cheap.
            if (gameNode.IJNControlVectorSequenceNum > _lastGameNodeSequenceNum) {
                ControlOverlay.InitVertexInfo(gameNode.IJNControlRect, theApp.ScreenAspectRatio);
                // Both fan lists are cleared before refilling, so a rebuild replaces the old fans
                // instead of adding to them.
                ControlOverlay.ControlFans.Clear(); 
                if(gameNode.TokyoFan != null) {
                    ControlOverlay.AddControlFan(theApp.GraphicsDevice, gameNode.TokyoFan);
                }
                if(gameNode.ManchuriaFan != null) {
                    ControlOverlay.AddControlFan(theApp.GraphicsDevice, gameNode.ManchuriaFan);
                }
                if(gameNode.ChinaFan != null) {
                    ControlOverlay.AddControlFan(theApp.GraphicsDevice, gameNode.ChinaFan);
                }
                if(gameNode.SingaporeFan != null) {
                    ControlOverlay.AddControlFan(theApp.GraphicsDevice, gameNode.SingaporeFan);
                }
                ControlOverlay.UnControlFans.Clear();
                foreach(UncontrolFan ucf in gameNode.UnControlFans) {
                    ControlOverlay.AddUncontrolFan(theApp.GraphicsDevice, ucf);
                }
                

                _lastGameNodeSequenceNum = gameNode.IJNControlVectorSequenceNum;
            }

        }
        /// <summary>
        /// The overlay's stencil is written before the board draws, so the flag overlay is limited
        /// to the control area during base.Draw.
        /// </summary>
        public override void Draw(GameTime gameTime) {
            if (ControlOverlay != null) {
                InitVertexInfo();
                ControlOverlay.WriteStencilBuffer();
            }
            base.Draw(gameTime);

        }

        /// <summary>
        /// Selecting a task force enters mission mode; any other element is ignored. The details
        /// message then shows whatever figures GetMissionDetails last stored.
        /// </summary>
        private void HandleSelectTF(Element eSubject) {
            if (!theApp.IsOrdersMode) return; // don't click when it's not your turn in a hosted game
            if (eSubject is TaskForce) {
                _selectedTF = eSubject as TaskForce;
                _missionMode = true;
                ShowMissionDetailsMsg();
            }
        }

        /// <summary>
        /// Handles a ship group chosen from a list: any task force list this screen owns is
        /// detached first. A group in port opens its location's panel, and a task force enters
        /// mission mode.
        /// </summary>
        private void HandleSelectShipGroup(Element eSubject) {
            if (!theApp.IsOrdersMode) return; // don't click when it's not your turn in a hosted game
            if(_tfList != null) {
                _tfList.OwningScreen = null;
                _tfList = null;
            }
            if (eSubject != null) {
                theApp.PlayCue(WPP.AudioCues.StdClick);
                ShipGroup sg = eSubject as ShipGroup;
                // A group that is both in port and a task force follows the in-port branch.
                if (sg.IsInPortList()) {
                    InvokeLocationPanel(sg.location);
                } else if (sg.IsTaskForce()) {
                    HandleSelectTF(sg);
                }
            }
        }

        /// <summary>
        /// Sets RaidAllowed and InvasionAllowed for a task force heading to a location. Both stay
        /// false for a friendly target, a null argument or a task force barred from offensive
        /// missions.
        /// </summary>
        private void CalcAllowedMissions(TaskForce tf, Location dest) {
            // Method notes:
            // even if the mission isn't allowed here, the route is valid, so highlight yellow on mouseover
            // on the right click, just check the resulting path, setting a mission or not
            //
            RaidAllowed = false;
            InvasionAllowed = false;
            if (tf != null && dest != null) {
                if (tf.side != dest.side
                        && !tf.DissallowOffensiveMissions) { // to keep the case of a sub tf only from raiding unnecessarily
                    // A raid needs at least one ship and a force that is not an invasion force,
                    // while an invasion needs an invasion force, so at most one of the two flags
                    // is ever true.
                    RaidAllowed = tf.NumShips > 0 && !tf.IsInvasionForce;
                    if (dest.InvasionAllowed && tf.IsInvasionForce && tf.NumShips > 0) {
                        InvasionAllowed = true;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds all route highlights from the task forces in the given order of battle,
        /// computing missing paths with A* on the way. Counters are zeroed first, so calling it
        /// again does not stack highlights.
        /// </summary>
        public void InitializedMissionHighlights(OOB oob) {
            ClearAllRouteHightlights();
            ClearAllTargetAnims();
            foreach (TaskForce tf in oob.taskForces) {
                if (tf.Mission != ShipGroup.MissionType.None) {
                    // A path is searched only when it is missing and the task force is going
                    // somewhere other than where it is now.
                    if (tf.MissionPath == null && tf.destination != tf.location) {
                        tf.MissionPath = _aStar.FindPath(tf.location, tf.destination, tf);
                    }
                    // Each path adds one highlight level to every route segment it uses;
                    // TogglePathHighlight skips a null path.
                    TogglePathHighlight(tf.MissionPath, true);
                    if (tf.destination != null) {
                        tf.destination.UpdateTargetDisplays();
                    }
                    if (tf.location != null) {
                        tf.location.UpdateShips();
                    }
                }
            }
        }

        /// <summary>
        /// Turns a click on a base into a mission for the selected task force. Ok and NoReturn
        /// paths are accepted: a friendly or own base gives a patrol, and an enemy base gives an
        /// invasion or a raid if allowed. A blocked or out-of-range path plays an error and stays
        /// in mission mode so another base can be picked.
        /// </summary>
        void SetMissionTarget(Point mousePt, Location loc) {
            if (loc != null && _selectedTF != null) {
                FindMissionPath(loc);
                // _missionPath may hold a nearest partial path from FindMissionPath; the full path
                // check decides whether it counts.
                PathStepType stepType = _selectedTF.CheckEntirePath(_missionPath, loc);
                if (stepType == PathStepType.Ok || stepType == PathStepType.NoReturn) {
                    // The task force's own location or any base of its side is a patrol target.
                    if (loc == _selectedTF.location || loc.side == _selectedTF.side) {
                        theApp.PlayCue(WPP.AudioCues.MissionAccepted);
                        // The old path's highlight is removed before the new path is stored, so
                        // the segment counters stay balanced.
                        if (_selectedTF.MissionPath != null) {
                            TogglePathHighlight(_selectedTF.MissionPath, false);
                        }
                        _selectedTF.destination = loc;
                        _selectedTF.Mission = ShipGroup.MissionType.Patrol;
                        _selectedTF.MissionPath = _missionPath;
                        TogglePathHighlight(_selectedTF.MissionPath, true);
                        FadeOutMissionMsg(_selectedTF, _selectedTF.Mission, loc);
                        _missionMode = false;
                        _selectedTF = null;
                        FlashMissionIcon(loc);
                        if (_stickyListPanel != null) {
                            OpenStackedPanel(_stickyListPanel);
                        }
                    } else if (loc != null && _selectedTF != null) {    // raid or invade
                        if (_selectedTF.MissionPath != null) {
                            TogglePathHighlight(_selectedTF.MissionPath, false);
                        }
                        _selectedTF.destination = loc;
                        _selectedTF.MissionPath = _missionPath;
                        // An invasion is tried before a raid; the two flags cannot both be true.
                        CalcAllowedMissions(_selectedTF, loc);
                        if (InvasionAllowed) {
                            theApp.PlayCue(WPP.AudioCues.MissionAccepted);
                            _selectedTF.Mission = ShipGroup.MissionType.Invade;
                            TogglePathHighlight(_selectedTF.MissionPath, true);
                        } else if (RaidAllowed) {
                            theApp.PlayCue(WPP.AudioCues.MissionAccepted);
                            _selectedTF.Mission = ShipGroup.MissionType.Raid;
                            TogglePathHighlight(_selectedTF.MissionPath, true);
                        } else {
                            // When neither is allowed, the mission is cleared and no new highlight
                            // is added, but the destination and path stay on the task force.
                            theApp.PlayCue(WPP.AudioCues.Error);
                            _selectedTF.Mission = ShipGroup.MissionType.None;
                        }
                        FadeOutMissionMsg(_selectedTF, _selectedTF.Mission, loc);
                        _missionMode = false;
                        _selectedTF = null;
                        FlashMissionIcon(loc);
                    }
                } else {
                    // Mission mode and the selected task force are kept, so the player can pick
                    // another base.
                    theApp.PlayCue(WPP.AudioCues.Error);
                    return;
                }
            } else {
                // A null base or no selected task force ends mission mode.
                theApp.PlayCue(WPP.AudioCues.Error);
                _missionMode = false;
                _selectedTF = null;
                ClearMissionDetailsMsg(false); // fade out hanging details
            }
        }
        public void SetDirtyFlagOnGame() {
            theApp.ActiveGame.unsaved = true;
        }
        /// <summary>
        /// Applies a mission chosen on the mission list panel to the selected task force; eObject
        /// is taken as the target location. Mission mode always ends here and the game is marked
        /// unsaved.
        /// </summary>
        void HandleSetMission(ShipGroup.MissionType mission, Element eObject) {
            // Only acts in mission mode; otherwise the command is ignored.
            if (_missionMode) {
                if (_selectedTF != null) {
                    Location target = eObject as Location;
                    _selectedTF.destination = target;
                    _selectedTF.Mission = mission;
                    _selectedTF.MissionPath = _missionPath;
                }
                _missionMode = false;
                _selectedTF = null;
                if (_mlPanel != null) {
                    _mlPanel.OwningScreen = null;
                    _mlPanel = null;
                }
                SetDirtyFlagOnGame();
            }
        }

        /// <summary>
        /// Forgets the sticky list and the cached active ships list, so closing panels no longer
        /// reopens the list.
        /// </summary>
        public void ClearStickyListPanel() {
            _stickyListPanel = null;
            activeShipReportList = null;
        }
        /// <summary>
        /// Opens a location panel for a group's location with that group preselected, placed at
        /// (55,40).
        /// </summary>
        public void InvokeLocationPanelForShipGroup(ShipGroup group, ListPanel stickyListPanel) {
            if (group != null) {
                Point panelPos = new Point(55, 40);
                LocationPanel panel = new LocationPanel(theApp);
                panel.Position = panelPos;
                panel.location = group.location;
                panel._initialShipGroupSelected = group;
                panel.Initialize();
                // A null sticky list keeps any list already remembered, so it is reopened when
                // this panel closes.
                if (stickyListPanel != null) {
                    _stickyListPanel = stickyListPanel;
                }
                OpenStackedPanel(panel);
            }
        }


        /// <summary>
        /// Opens the panel for one location at the fixed panel position (55,40).
        /// </summary>
        private void InvokeLocationPanel(Location loc) {
            Point panelPos = new Point(55, 40);
            LocationPanel panel = new LocationPanel(theApp);
            panel.Position = panelPos;
            panel.location = loc;
            panel.Initialize();
            OpenStackedPanel(panel);
            
        }

        /// <summary>
        /// A click on a base name: in mission mode it sets the selected task force's target and
        /// marks the game unsaved; otherwise it opens the base's panel.
        /// </summary>
        private void HandleSelectBase(Point mousePt, Element eSubject) {
            if (!theApp.IsOrdersMode) return; // don't click when it's not your turn in a hosted game
            Location curBase = eSubject as Location;
            if (curBase != null) {
                // Both mission mode and a selected task force are needed here; mission mode
                // without one also falls through to opening the panel.
                if (_missionMode && _selectedTF != null) {
                    SetMissionTarget(mousePt, curBase);
                    SetDirtyFlagOnGame();
                } else {
                    theApp.PlayCue(WPP.AudioCues.StdClick);
                    InvokeLocationPanel(curBase);
                }
            }
        }

        /// <summary>
        /// Draws the paths of the player's own task forces heading to a location, as bold yellow
        /// lines, because false is passed for the strong line.
        /// </summary>
        protected void AddMissionPathsForTFComingToLoc(Location loc) {
            if (loc != null && loc._tfsComingHere != null) {
                foreach (TaskForce tf in loc._tfsComingHere) {
                    // Task forces of the other side are skipped, so the player never sees enemy
                    // routes here.
                    if (tf.side == theApp.PlayAs) {
                        AddDrawingListForTFMissionPath(tf.MissionPath, tf, false);
                    }
                }
            }
        }
        /// <summary>
        /// Hover over a base: highlights its name and, in mission mode, draws the selected task
        /// force's path with step colours and shows the distance, days and combat efficiency;
        /// outside mission mode it shows paths of the player's task forces coming to this base.
        /// </summary>
        private void HandleHoverBase(Element eSubject) {
            Location curBase = eSubject as Location;
            if (curBase != null) {
                _hoverLoc = curBase;
                _hoverLoc.SetMapText(true);
                if(_missionMode) {
                    // On success GetMissionDetails fills the figures; if it cannot, the details
                    // message is cleared.
                    if(FindMissionPath(curBase)) {
                        CreateDrawingListForMissionPath();
                        if (GetMissionDetails()) {
                            ShowMissionDetailsMsg();
                        } else {
                            ClearMissionDetailsMsg(false);
                        }
                    } else {
                        // With no valid path, FindMissionPath has left the nearest partial path in
                        // _missionPath, and that partial path is drawn.
                        RemovePathDrawingNodesFromDispTree();
                        CreateDrawingListForMissionPath();
                        ClearMissionDetailsMsg(false);
                    }
                } else { 
                    // The last hover's lines are removed before this base's incoming paths are
                    // added.
                    RemovePathDrawingNodesFromDispTree();
                    AddMissionPathsForTFComingToLoc(_hoverLoc);
                }
            }
        }

        /// <summary>
        /// Keeps a panel on screen: the point is pulled left so the panel fits and up so it clears
        /// 68 px at the bottom. Example: on 1024x768 with a 250x600 panel, the mouse at (900,30)
        /// gives (774,50).
        /// </summary>
        private Point InvokePoint(Point mousePt, int PanelWidth, int PanelHeight) {
            Point invokePoint = new Point(mousePt.X, mousePt.Y);
            int iRightBoundary = theApp.ScreenRect.Width - PanelWidth;
            int iBottomBoundary = theApp.ScreenRect.Height - 68 - PanelHeight;
            // X is only clamped on the right; a point left of zero stays as it is.
            if (invokePoint.X > iRightBoundary) {
                invokePoint.X = iRightBoundary;
            }
            // The minimum of 50 is in the else branch, so when the panel is too tall for the
            // screen the bottom clamp wins and Y can end up below 50.
            if (invokePoint.Y > iBottomBoundary) {
                invokePoint.Y = iBottomBoundary;
            } else if (invokePoint.Y < 50) {
                invokePoint.Y = 50; // this is so that the Ammo tab can write over the title
            }
            return invokePoint;
        }
        /// <summary>
        /// Opens a modal task force list. An own-side base lists that base's ship groups near the
        /// mouse; an enemy base is treated as a base click; with no location the list holds all of
        /// the player's task forces near the top right.
        /// </summary>
        private void HandleInvokeTFList(Point mousePt, Element eSubject) {
            if (!theApp.IsOrdersMode) return; // don't click when it's not your turn in a hosted game
            Location curMapBase = eSubject as Location;
            Point invokePoint;
            if (curMapBase != null) {
                // Only bases of the player's side show a task force list.
                if (theApp.IsPlayingSide(curMapBase.side)) {
                    invokePoint = InvokePoint(mousePt, 250, 600);
                    _tfList = new TFListPanel(theApp);
                    _tfList._loc = curMapBase;
                    _tfList.Position = invokePoint;
                    _tfList.Title = curMapBase.name;
                    _tfList.IsModal = true;
                    _tfList.Initialize();
                    _tfList.TFList = curMapBase.shipGroupsForces;
                    _tfList.OwningScreen = this;
                } else {
                    // For an enemy base this opens its panel, or sets it as a mission target in
                    // mission mode.
                    HandleSelectBase(mousePt, eSubject);
                }
            } else {
                // No location: the list gets every task force in the player's order of battle.
                OOB playerOOB = theApp.ActiveGame.GetOOB(theApp.PlayAs);
                if (playerOOB != null) {
                    // Y = 5 goes below the minimum, so InvokePoint moves the panel down to 50.
                    invokePoint = InvokePoint(new Point(XFromRight(275), 5), 250, 600);
                    _tfList = new TFListPanel(theApp);
                    _tfList._loc = null;
                    _tfList.Position = invokePoint;
                    if(theApp.PlayAs == sides.Allies) {
                        _tfList.Title = "Allied TF";
                    } else {
                        _tfList.Title = "Japanese TF";
                    }
                    _tfList.IsModal = true;
                    _tfList.Initialize();
                    // The task forces are copied into a new list of ship groups for the panel.
                    List<ShipGroup> curTFList = new List<ShipGroup>();
                    foreach (TaskForce tf in playerOOB.taskForces) {
                        curTFList.Add(tf);
                    }
                    _tfList.TFList = curTFList;
                    _tfList.OwningScreen = this;
                }
            }
        }

        /// <summary>
        /// Shows the victory panel once; while bVictoryPanelActive is set, the Go command restarts
        /// the app instead of counting down.
        /// </summary>
        public void ShowVictoryPanel() {
            if (!bVictoryPanelActive) {
                VictoryPanel panel = new VictoryPanel(theApp);
                if (theApp.ActiveGame != null) {
                    panel.SummaryMsg = theApp.ActiveGame.VictorySummary;
                }
                panel.Initialize();
                OpenStackedPanel(panel);
                bVictoryPanelActive = true;
            }
        }

        /// <summary>
        /// Before the base class closes the top panel, it checks whether that panel is the sticky
        /// list, which must then not be reopened, or the execute panel, which stops the countdown.
        /// </summary>
        public override void CloseStackedPanel() {
            if(_MenuStack.Count > 0) {
                Panel p = _MenuStack.Peek();
                // Closing the sticky list itself forgets it, so the code below does not reopen it
                // at once.
                if(p == _stickyListPanel) {
                    _stickyListPanel = null;
                }
                // Closing the execute panel before the countdown ends cancels the turn.
                if(p != null && p == executePanel) {
                    CancelExecuteMissions();
                }
            }
            // After the top panel closes, a remembered list panel is reopened beneath it.
            base.CloseStackedPanel();

            // repaint the previous screen if there was one
            if (_stickyListPanel != null && !_missionMode) {
                // Not done in mission mode, so the list does not cover the map while the player
                // picks a target.
                OpenStackedPanel(_stickyListPanel);
            }

        }

        /// <summary>
        /// Only stops the countdown ticks; the execute panel is closed by the caller.
        /// </summary>
        void CancelExecuteMissions() {
            _countdownMode = false;
        }

        /// <summary>
        /// Keyboard shortcuts that match the map buttons and commands; the base class gets the key
        /// first, and the same twelve keys are registered in InitActiveKeys.
        /// </summary>
        public override bool OnKeyDown(GameTime gameTime, Keys keyDown, KeyboardState kbdState, MouseState mouseState, GamePadState gamepad1State) {

            // When the base class handles the key, none of the shortcuts below run.
            if (base.OnKeyDown(gameTime, keyDown, kbdState, mouseState, gamepad1State)) {
                return true;  // bail if OnKeyDown has found a handler
            }
            switch (keyDown) {
                case Keys.M:
                    HandleDoMainMenu();
                    break;
                case Keys.R:
                    HandleDoReportsPanel();
                    break;
                case Keys.O:
                    HandleDoOilReservesPanel();
                    break;
                case Keys.S:
                    HandleDoSeaLanesPanel();
                    break;
                case Keys.B:
                    HandleDoB29Panel();
                    break;
                case Keys.D:
                    HandleDoDatePanel();
                    break;
                case Keys.G:
                    HandleExecuteButton();
                    break;
                case Keys.N:
                    ToggleRouteLines();
                    break;
                case Keys.V:
                    ShowBeginTurnMessage(false, true);
                    break;
                case Keys.T:
                    ToggleShowAllTaskForces();
                    break;
                case Keys.A:
                    ShowActiveForcesList();
                    break;
                case Keys.Escape:
                    HandleEscape();
                    break;
            }
            // Returns false after a shortcut too; only a key the base class handles returns true.
            return false;
        }

        /// <summary>
        /// Escape leaves mission mode, removes the drawn path and blanks the details message;
        /// outside mission mode it does nothing here.
        /// </summary>
        protected void HandleEscape() {
            if (_missionMode) {
                RemovePathDrawingNodesFromDispTree();
                _missionMode = false;
                _selectedTF = null;
                ClearMissionDetailsMsg(false); // fade out hanging details
            }
        }

        /// <summary>
        /// Flips the route-lines setting kept on the game and shows or hides the route web to
        /// match.
        /// </summary>
        protected void ToggleRouteLines() {

            if (gameNode != null) {
                gameNode.ShowRouteLines = !gameNode.ShowRouteLines;
                if (RouteWebParentNode != null) {
                    RouteWebParentNode.IsVisible = gameNode.ShowRouteLines;
                }
            }
        }

        /// <summary>
        /// The main menu dims the map behind it; like the other menu commands, it calls OnMenuIn
        /// first.
        /// </summary>
        protected void HandleDoMainMenu() {
            OnMenuIn();
            MainMenu m = new MainMenu(theApp);
            m.DimBackground = true;
            m.Initialize();
            OpenStackedPanel(m);
        }


        /// <summary>
        /// Opens the reports menu on top of the panel stack.
        /// </summary>
        protected void HandleDoReportsPanel() {
            OnMenuIn();
            
            ReportsMenu r = new ReportsMenu(theApp);
            r.Initialize();
            OpenStackedPanel(r);
        }

        protected void HandleDoOilReservesPanel() {
            OnMenuIn();
            OilStatusPanel oilStatus = new OilStatusPanel(theApp);
            oilStatus.Initialize();
            OpenStackedPanel(oilStatus);
        }

        protected void HandleDoSeaLanesPanel() {
            OnMenuIn();
            SeaLanesPanel slPanel = new SeaLanesPanel(theApp);
            slPanel.Initialize();
            OpenStackedPanel(slPanel);
        }

        protected void HandleDoB29Panel() {
            OnMenuIn();
            B29Panel b29Panel = new B29Panel(theApp);
            b29Panel.Initialize();
            OpenStackedPanel(b29Panel);
        }

        protected void HandleDoDatePanel() {
            OnMenuIn();
            DatePanel datePanel = new DatePanel(theApp);
            datePanel.Initialize();
            OpenStackedPanel(datePanel);
        }

        /// <summary>
        /// Toggles the list of the player's ships that are in play this turn; pressing it while the
        /// list is on top closes it.
        /// </summary>
        protected void ShowActiveForcesList() {
            if (!theApp.IsOrdersMode) return; // don't click when it's not your turn in a hosted game
            // The panel object is kept between calls so the toggle check below can compare it with
            // the current menu.
            if (activeShipReportList == null) {
                activeShipReportList = new ActiveShipReportList(TheApp);
            }
            // The sticky reference is cleared before closing, so CloseStackedPanel does not reopen
            // this same list.
            if (curMenu == activeShipReportList) {
                _stickyListPanel = null; // toggle behavior
                CloseStackedPanel();
                activeShipReportList = null;
                return;
            }

            if (theApp.ActiveGame != null) {
                SortedShipList ships = new SortedShipList();
                if (theApp.ActiveGame != null) {
                    OOB playerOOB = theApp.ActiveGame.GetOOB(theApp.PlayAs);
                    if (playerOOB != null) {
                        foreach (Element e in playerOOB.children) {
                            if (e is Ship) {
                                Ship s = e as Ship;
                                // Only ships in play on the current turn are listed.
                                if (s.IsInPlay(theApp.ActiveGame.turn)) {
                                    ships.Add(s);
                                }
                            }
                        }
                    }
                }

                // With no such ships nothing opens, though the panel object is kept.
                if (ships.Count > 0) {
                    // Centred across the whole screen for a 324 px wide panel, 10 px from the top.
                    Point panelPos = new Point((theApp.ScreenRect.Width - 324) / 2, 10);
                    activeShipReportList.ShowTitle = false;
                    if (theApp.PlayAs == sides.Allies) {
                        activeShipReportList.Title = "Allied Active Ships";
                    } else {
                        activeShipReportList.Title = "Japanese Active Ships";
                    }
                    activeShipReportList.Position = panelPos;
                    activeShipReportList.IsModal = true;
                    activeShipReportList.Initialize();
                    activeShipReportList.ShipList = ships;
                    OpenStackedPanel(activeShipReportList);
                }
            }
        }

        /// <summary>
        /// Toggles the all-task-forces list: an open all-forces list closes, an open base list is
        /// swapped for the all-forces list, and otherwise the all-forces list opens.
        /// </summary>
        protected void ToggleShowAllTaskForces() {
            if (!theApp.IsOrdersMode) return; // don't click when it's not your turn in a hosted game
            // OwningScreen non-null is used as the test for the list still being shown.
            if (_tfList != null && _tfList.OwningScreen != null) {
                // A null _loc marks the all-forces list, as made by HandleInvokeTFList with no
                // location.
                if (_tfList._loc == null) {
                    _tfList.Dismiss();
                } else {
                    _tfList.Dismiss();
                    HandleInvokeTFList(Point.Zero, null);
                }
            } else {
                HandleInvokeTFList(Point.Zero, null);
            }
        }

        /// <summary>
        /// The Go command: after a victory it restarts the app; otherwise it opens the execute
        /// panel and starts a three-second countdown that Update runs down.
        /// </summary>
        protected void HandleExecuteButton() { 
            if (!theApp.IsOrdersMode) return; // don't click when it's not your turn in a hosted game
            // The victory flag is cleared before the app reverts, so this branch runs only once.
            if (bVictoryPanelActive) {
                bVictoryPanelActive = false;
                theApp.RevertToInitialize();
            } else {
                executePanel = new ExecutePanel(theApp);
                executePanel.Initialize();
                _countdownMode = true;
                // The first tick is one second after the last update time, measured in game time
                // as in Update.
                countdownNextTock = _lastUpdateTime.TotalGameTime.TotalSeconds + 1;
                // Update lowers this each second and the turn resolves when the panel reports that
                // the countdown is done.
                countdownTimer = 3;
                executePanel.bPlaySound = true;
                theApp.HaltMusic();
                executePanel.SetCountdownTimer(countdownTimer);
                OpenStackedPanel(executePanel);
            }
        }



        /// <summary>
        /// Dispatches commands from buttons, drop targets and panels to the handlers; unknown
        /// commands are ignored.
        /// </summary>
        public override void OnCommand(Point mousePt, WPP.CommandID CommandID, Element eSubject, Element eObject) {
            switch (CommandID) {
                case WPP.CommandID.MainMenu:
                    HandleDoMainMenu();
                    break;
                case WPP.CommandID.Reports:
                    HandleDoReportsPanel();
                    break;
                case WPP.CommandID.OilReservesPanel:
                    HandleDoOilReservesPanel();
                    break;
                case WPP.CommandID.SeaLanesPanel:
                    HandleDoSeaLanesPanel();
                    break;
                case WPP.CommandID.B29Panel:
                    HandleDoB29Panel();
                    break;
                case WPP.CommandID.DatePanel:
                    HandleDoDatePanel();
                    break;
                case WPP.CommandID.SelectBase:
                    HandleSelectBase(mousePt, eSubject);
                    break;
                case WPP.CommandID.HoverBase:
                    HandleHoverBase(eSubject);
                    break;
                case WPP.CommandID.SelectShipGroup:
                    HandleSelectShipGroup(eSubject);
                    break;
                case WPP.CommandID.SelectTF:
                    HandleSelectTF(eSubject);
                    break;
                // OnMenuIn runs before the list opens, as it does for the menu panels.
                case WPP.CommandID.InvokeTFList:
                    OnMenuIn();
                    HandleInvokeTFList(mousePt, eSubject);
                    break;
                case WPP.CommandID.SetPatrolMission:
                    HandleSetMission(ShipGroup.MissionType.Patrol, eObject);
                    break;
                case WPP.CommandID.SetRaidMission:
                    HandleSetMission(ShipGroup.MissionType.Raid, eObject);
                    break;
                case WPP.CommandID.SetInvasionMission:
                    HandleSetMission(ShipGroup.MissionType.Invade, eObject);
                    break;
                case WPP.CommandID.ExecuteMissions:
                    HandleExecuteButton();
                    break;
                case WPP.CommandID.ToggleRouteLines:
                    ToggleRouteLines();
                    break;
                case WPP.CommandID.ReplayMessages:
                    ShowBeginTurnMessage(false, true); // forced
                    break;
                case WPP.CommandID.AllTaskForces:
                    ToggleShowAllTaskForces();
                    break;
                case WPP.CommandID.ActiveForces:
                    ShowActiveForcesList();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Registers the same twelve shortcut keys that OnKeyDown handles.
        /// </summary>
        public override void InitActiveKeys() {
            base.InitActiveKeys();
            _activeKeys.Add(Keys.M);
            _activeKeys.Add(Keys.R);
            _activeKeys.Add(Keys.O);
            _activeKeys.Add(Keys.S);
            _activeKeys.Add(Keys.B);
            _activeKeys.Add(Keys.D);
            _activeKeys.Add(Keys.G);
            _activeKeys.Add(Keys.N);
            _activeKeys.Add(Keys.V);
            _activeKeys.Add(Keys.T);
            _activeKeys.Add(Keys.A);
            _activeKeys.Add(Keys.Escape);
        }

        /// <summary>
        /// Fills distance, days and combat efficiency for the current mission path; returns false
        /// and leaves the old figures when there is no valid path.
        /// </summary>
        private bool GetMissionDetails() {
            bool bFound = false;
            if (_selectedTF != null && _missionPath != null && IsMissionPathValid) {
                _missionDistance = MissionPathDistance();
                _missionDays = DaysForTFToDestination();
                double dTotEfficiency = _selectedTF.CalcCombatEfficiency(gameNode.turn, _missionPath);
                // Efficiency is rounded to steps of 5 percent: 0.83 gives 16.6, rounded to 17,
                // then times 5 gives 85.
                _missionCE = (uint) Math.Round(dTotEfficiency * 20.0);
                _missionCE *= 5; // just for display units

                bFound = true;
            }
            return bFound;
        }

        /// <summary>
        /// Searches a path for the selected task force to a location and stores it in _missionPath.
        /// The result is true only for a full path; on failure the nearest partial path is kept for
        /// drawing, except for a barred offensive move, which leaves no path at all.
        /// </summary>
        private bool FindMissionPath(Location locDest) {
            IsMissionPathValid = false;
            _missionPath = null;
            if (_selectedTF != null && locDest != null) {
                // Task forces barred from offensive missions never get a path to an enemy base.
                if (_selectedTF.DissallowOffensiveMissions && _selectedTF.side != locDest.side) {
                    IsMissionPathValid = false;
                    _missionPath = null;
                } else {
                    // Each search starts without the leave to pass enemy bases that an earlier
                    // fallback search gave.
                    _selectedTF.SetAllowTravelThroughEnemyBase(false);
                    _missionPath = _aStar.FindPath(_selectedTF.location, locDest, _selectedTF);
                    // A full path on the normal search is used as it is.
                    if (_missionPath != null) {
                        IsMissionPathValid = true;
                    } else { // if there may be another route, lets find it
                        // The fallback that lets the search pass enemy bases is only tried for
                        // friendly targets, so an enemy target never gets this extra leave.
                        if (locDest.side == _selectedTF.side) {
                            _selectedTF.SetAllowTravelThroughEnemyBase(true);
                            _missionPath = _aStar.FindPath(_selectedTF.location, locDest, _selectedTF);
                            if (_missionPath != null) {
                                IsMissionPathValid = true;
                            }
                        }
                    }
                    // NearestPath is taken from the last search that ran, so after the fallback it
                    // is the partial path from that search.
                    if (!IsMissionPathValid) {
                        _missionPath = _aStar.NearestPath();
                    }
                }
            }
            return IsMissionPathValid;
        }
        /// <summary>
        /// Sums the route distances between consecutive locations on the mission path; for A to B
        /// at 300 and B to C at 450 it gives 750. An empty or one-location path gives 0, and no
        /// path gives UInt32.MaxValue.
        /// </summary>
        private uint MissionPathDistance() {
            if(_missionPath != null) {
                uint iSum = 0;
                Location prevLoc = null;
                // Path entries are cast to Location by the foreach.
                foreach(Location curLoc in _missionPath) {
                    if(prevLoc != null) {
                        iSum += prevLoc.GetRouteDistanceTo(curLoc);
                    }
                    prevLoc = curLoc;
                }
                return iSum;
            } else {
                // UInt32.MaxValue is the "no path" value that DaysForTFToDestination passes on.
                return UInt32.MaxValue;
            }
        }

        /// <summary>
        /// Days the selected task force needs to cover the mission path; UInt32.MaxValue stands for
        /// no path, no task force or no cruise speed.
        /// </summary>
        private uint DaysForTFToDestination() {
            if (_missionPath == null || _selectedTF == null) {
                return UInt32.MaxValue;
            }
            uint iDistance = MissionPathDistance();
            uint iCruiseSpeed = _selectedTF.CruiseSpeed();
            // The no-path value from MissionPathDistance and the same value from CruiseSpeed are
            // passed on instead of being used in the travel time.
            if(iDistance == UInt32.MaxValue || iCruiseSpeed == UInt32.MaxValue) {
                return UInt32.MaxValue;
            }
            uint iDays = _selectedTF.DaysToTravelDistance(iDistance);
            // A zero-day result is reported as 1000.
            if (iDays == 0) {
                iDays = 1000;
            }
            return iDays;
        }

        /// <summary>
        /// Removes every drawn path line from whichever node is its parent now, then empties the
        /// list.
        /// </summary>
        private void RemovePathDrawingNodesFromDispTree() {
            foreach (LineDraw ld in PathDrawingNodes) {
                if (ld.Parent != null) {
                    ld.Parent.RemoveChild(ld);
                }
            }
            PathDrawingNodes.Clear();
        }
        /// <summary>
        /// Converts a 1024x768 map point to map-node pixels, like ScalePoint; (512,384) at scale
        /// 1.40625 becomes (720,540).
        /// </summary>
        protected Point ScreenPointFromMapPoint(Point mapPoint) {
            int iX = (int) (dXScale * mapPoint.X);
            int iY = (int) (dYScale * mapPoint.Y);
            return new Point(iX, iY);
        }

        /// <summary>
        /// Makes one route segment line between two locations, coloured and faded by step type. A
        /// null start returns null; a step type not listed leaves the default alpha of 160 with no
        /// picture and no end point.
        /// </summary>
        private LineDraw MakeLineDraw(Location locFrom, Location locTo, PathStepType stepType) {
            // locTo is not checked, so callers must pass a location for it.
            if(locFrom == null) { return null; }

            LineDraw ld1 = null;
            ld1 = new LineDraw();
            ld1.Alpha = 160;

            ld1.FromPt = locFrom.MapPoint;
            // Ok and NoReturn both draw bright green, so a one-way path looks like a full path on
            // the map.
            switch (stepType) {
                case PathStepType.Ok: // green
                    ld1.Picture = theApp.GameContent.Load<Texture2D>("Content\\Graphics\\RouteGreen");
                    ld1.Alpha = 192;
                    ld1.ToPt = locTo.MapPoint;
                    break;
                case PathStepType.NoReturn:
                    ld1.Picture = theApp.GameContent.Load<Texture2D>("Content\\Graphics\\RouteGreen");
                    ld1.Alpha = 192;
                    ld1.ToPt = locTo.MapPoint;
                    break;
                case PathStepType.BeyondRange: // red
                case PathStepType.Blocked:
                    ld1.Picture = theApp.GameContent.Load<Texture2D>("Content\\Graphics\\RouteRed");
                    ld1.ToPt = locTo.MapPoint;
                    break;
                // The faint white line used for the route web.
                case PathStepType.Background: // background color
                    ld1.Picture = theApp.GameContent.Load<Texture2D>("Content\\Graphics\\RouteWhite");
                    ld1.Alpha = 92;
                    ld1.ToPt = locTo.MapPoint;
                    break;
                // Dark yellow but fully transparent; these are the saved route lines that
                // ToggleRouteHightlight makes visible.
                case PathStepType.OkBackground:
                    ld1.Picture = theApp.GameContent.Load<Texture2D>("Content\\Graphics\\RouteDkYellow");
                    ld1.Alpha = 0;
                    ld1.ToPt = locTo.MapPoint;
                    break;
                case PathStepType.OkBackgroundBold:
                    ld1.Picture = theApp.GameContent.Load<Texture2D>("Content\\Graphics\\RouteYellow");
                    ld1.Alpha = 192;
                    ld1.ToPt = locTo.MapPoint;
                    break;
            }
            return ld1;
        }
        /// <summary>
        /// Rebuilds both route layers from the game's route list: a faint white line for the web
        /// and a hidden yellow line for highlighting on each route whose two ends are known
        /// locations. Old lines are removed first, so rebuilding after a resize does not duplicate
        /// them.
        /// </summary>
        private void CreateRouteDrawingList() {
            Location loc1, loc2;
            LocationList locs = gameNode.GetLocationList();

            // remove what's there
            foreach (LineDraw ld in RouteDrawingNodes) {
                RouteWebParentNode.RemoveChild(ld);
            }
            foreach (LineDraw ld in SavedPathDrawingNodes) {
                PathDisplayParentNode.RemoveChild(ld);
            }
            RouteDrawingNodes.Clear();
            SavedPathDrawingNodes.Clear();

            // Route ends are looked up by name; a route with an unknown end is skipped.
            RouteList routes = gameNode.GetRouteList();
            if(routes != null && locs != null) {
                foreach (Element e in routes.children) {
                    if (e is Route) {
                        Route r = e as Route;
                        loc1 = locs.GetLocationByName(r.From());
                        loc2 = locs.GetLocationByName(r.To());
                        if (loc1 != null && loc2 != null) {
                            // The two lines for one route are made separately, so each layer owns
                            // its own node.
                            LineDraw ld = MakeLineDraw(loc1, loc2, PathStepType.Background);
                            LineDraw ld2 = MakeLineDraw(loc1, loc2, PathStepType.OkBackground);
                            RouteDrawingNodes.Add(ld);
                            RouteWebParentNode.AddChild(ld);
                            SavedPathDrawingNodes.Add(ld2);
                            PathDisplayParentNode.AddChild(ld2);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the saved highlight line for a segment in either direction by comparing map
        /// points; the first match is returned, or null if there is none.
        /// </summary>
        LineDraw FindLineDrawInRouteList(Location locFrom, Location locTo) {
            LineDraw retVal = null;
            if (SavedPathDrawingNodes != null) {
                foreach (LineDraw ld in SavedPathDrawingNodes) {
                    // Both orders are tested, because a path can use a route in the opposite
                    // direction to how it was listed.
                    if (((ld.FromPt == locFrom.MapPoint) &&
                        (ld.ToPt == locTo.MapPoint))
                     || ((ld.FromPt == locTo.MapPoint) &&
                        (ld.ToPt == locFrom.MapPoint))) {
                        retVal = ld;
                        break;
                    }
                }
            }
            return retVal;
        }
        /// <summary>
        /// Raises or lowers a segment's highlight count and sets its look from the count: 0 is
        /// hidden, 1 to 3 are dark yellow at 92, 128 and 156 alpha, and any other count is 192. Two
        /// paths over one leg give level 2, which draws at alpha 128.
        /// </summary>
        protected void ToggleRouteHightlight(Location locFrom, Location locTo, bool bHighlight) {
            LineDraw ld = FindLineDrawInRouteList(locFrom, locTo);
            if (ld != null) {
                // Adding and removing must be paired, because only the count, not which path added
                // it, is stored.
                if (bHighlight) {
                    ld.HighlightLevel++;
                } else {
                    ld.HighlightLevel--;

                }
                // Level 0 goes back to the invisible white setting that ClearAllRouteHightlights
                // also uses.
                switch (ld.HighlightLevel) {
                    case 0:
                        ld.Alpha = 0;
                        ld.Picture = theApp.GameContent.Load<Texture2D>("Content\\Graphics\\RouteWhite");
                        break;
                    case 1:
                        ld.Alpha = 92;
                        ld.Picture = theApp.GameContent.Load<Texture2D>("Content\\Graphics\\RouteDkYellow");
                        break;
                    case 2:
                        ld.Alpha = 128;
                        ld.Picture = theApp.GameContent.Load<Texture2D>("Content\\Graphics\\RouteDkYellow");
                        break;
                    case 3:
                        ld.Alpha = 156;
                        ld.Picture = theApp.GameContent.Load<Texture2D>("Content\\Graphics\\RouteDkYellow");
                        break;
                    // The default covers every level not listed, including counts of 4 and above.
                    default:
                        ld.Alpha = 192;
                        ld.Picture = theApp.GameContent.Load<Texture2D>("Content\\Graphics\\RouteDkYellow");
                        break;
                }
            }
        }

        /// <summary>
        /// Changes the highlight by one level on each segment between consecutive locations of a
        /// path; a null path does nothing.
        /// </summary>
        public void TogglePathHighlight(IList<IPathable> path, bool bHighlight) {
            if (path != null) {
                Location prevLoc = null;
                foreach (Location loc in path) {
                    // The first location only starts the first segment.
                    if (prevLoc == null) {
                        prevLoc = loc;
                    } else {
                        ToggleRouteHightlight(prevLoc, loc, bHighlight);
                        prevLoc = loc;
                    }
                }
            }
        }

        /// <summary>
        /// Sets every saved route line back to level 0 and hidden, so highlights can be rebuilt
        /// from scratch.
        /// </summary>
        public void ClearAllRouteHightlights() {
            foreach (LineDraw ld in SavedPathDrawingNodes) {
                ld.HighlightLevel = 0;
                ld.Alpha = 0;
                ld.Picture = theApp.GameContent.Load<Texture2D>("Content\\Graphics\\RouteWhite");
            }
        }
        /// <summary>
        /// Refreshes every location's target markers and ship icons from the game state.
        /// </summary>
        public void ClearAllTargetAnims() {
            LocationList locs = gameNode.GetLocationList();
            if (locs != null) {
                foreach (Location loc in locs) {
                    loc.UpdateTargetDisplays();
                    loc.UpdateShips();
                }
            }
        }
        /// <summary>
        /// Adds path lines for a task force; with bStrongLine each segment is coloured by the task
        /// force's own step check, otherwise every segment is bold yellow. A null path or task
        /// force draws nothing.
        /// </summary>
        private void AddDrawingListForTFMissionPath(IList<IPathable> path, TaskForce tf, bool bStrongLine) {
            if (path == null || tf == null) { return; }
            Location prevLoc = null;
            foreach (Location loc in path) {
                if (prevLoc == null) {
                    prevLoc = loc;
                    // The step check is started on the first location, and each later location
                    // asks it for the next step in order.
                    tf.StartPathCheck(path);
                } else {
                    PathStepType pst = tf.NextStep();
                    // The step check still advances when its result is replaced by the bold yellow
                    // type.
                    if (!bStrongLine) {
                        pst = PathStepType.OkBackgroundBold;
                    }
                    LineDraw ld = MakeLineDraw(prevLoc, loc, pst);
                    PathDrawingNodes.Add(ld);
                    PathDisplayParentNode.AddChild(ld);
                    MapDispNode.AddChild(ld);
                    prevLoc = loc;
                }
            }
 
        }

        /// <summary>
        /// Replaces any drawn path with the selected task force's current mission path, coloured by
        /// its step checks.
        /// </summary>
        private void CreateDrawingListForMissionPath() {
            RemovePathDrawingNodesFromDispTree();
            AddDrawingListForTFMissionPath(_missionPath, _selectedTF, true);
        }

        /// <summary>
        /// Shows the selected task force's mission figures in the lower-right message, which stays
        /// up until the mission is set or cleared; it is skipped on turn 1 and hides the
        /// start-of-turn message.
        /// </summary>
        public void ShowMissionDetailsMsg() {
            // Turn 1 returns before anything is shown.
            if (gameNode.turn == 1) {
                return; // don't show on the first turn
            }
            if (StartOfTurnMsg != null) {
                StartOfTurnMsg.Hide();
            }
            // The message is created once, at the same spot as the start-of-turn message, with
            // times of 2 s and 1 s.
            if (lowrightMsg == null) {
                lowrightMsg = new AutoFadeMessage(theApp, "", iXOffMap + XFromRight(MapDispNode, 324), YFromBottom(138), 300, 80, new TimeSpan(0, 0, 0, 2), new TimeSpan(0, 0, 0, 1));
            } else {
                lowrightMsg.Hide();
            }
            AutoFadeMessage msg = lowrightMsg;
            msg.ClearMessages();
            // DoFade false keeps the details visible while the player hovers bases.
            msg.DoFade = false;
            msg.UseSmallFontForMessage = false;
            if (_selectedTF != null) {
                int iCruiseSpeed = (int) _selectedTF.CruiseSpeed();
                msg.Title = _selectedTF.name;
                // Example text: 3 days, 750 nm at 12 knots and 85 percent gives "3 days / 750 nm @
                // 12kn /85% CE"; one day uses "day". A zero distance shows an empty line.
                if (_missionDistance > 0) {
                    string sz_Days = _missionDays.ToString();
                    if (_missionDays == 1) {
                        sz_Days += " day / ";
                    } else {
                        sz_Days += " days / ";
                    }
                    string sz_Disp = sz_Days + _missionDistance.ToString() + " nm @ " + iCruiseSpeed.ToString() + "kn /" + _missionCE.ToString() + "% CE";
                    msg.SetMessage(sz_Disp);
                } else {
                    msg.SetMessage("");
                }
            }
            // The message is initialized once and attached to this screen only when it is not
            // attached already.
            if (msg.OwningScreen == null) {
                if (!msg.IsInitialized()) {
                    msg.Initialize();
                }
                msg.OwningScreen = this;
            }
            msg.Show();
        }

        /// <summary>
        /// Starts the blink on the target chosen for a mission, using the app's last real time as
        /// the start.
        /// </summary>
        protected void FlashMissionIcon(Location loc) {
            if(loc != null) {
                SetFlashingTargetNode(loc, theApp.LastRealTime);
            }
        }
        /// <summary>
        /// Replaces the details with a one-line order such as "Patrol Midway" and lets it fade. A
        /// patrol made up only of cargo ships reads "Supply", and a cleared mission shows only the
        /// location name.
        /// </summary>
        protected void FadeOutMissionMsg(TaskForce tf, ShipGroup.MissionType mission, Location loc) {
            if(lowrightMsg != null && tf != null && loc != null) {
                lowrightMsg.DoFade = true;
                lowrightMsg.Title = tf.name;
                string sz_Direct = "";
                switch(mission) {
                    case ShipGroup.MissionType.Invade:
                        sz_Direct = "Invade ";
                        break;
                    case ShipGroup.MissionType.Patrol:
                        // The NumAK > 0 test keeps an empty task force, where 0 equals 0, from
                        // being labelled Supply.
                        if(tf.NumAK > 0 && tf.NumAK == tf.NumShips) {
                            sz_Direct = "Supply ";
                        } else {
                            sz_Direct = "Patrol ";
                        }
                        break;
                    case ShipGroup.MissionType.Raid:
                        sz_Direct = "Raid ";
                        break;
                }
                // With MissionType.None the prefix stays empty.
                sz_Direct += loc.name;
                lowrightMsg.SetMessage(sz_Direct);
            }
        }

        /// <summary>
        /// With bFade the current text stays and fades out; without it the message is blanked and
        /// hidden at once.
        /// </summary>
        public void ClearMissionDetailsMsg(bool bFade) {
            if (lowrightMsg != null) {
                if (bFade) {
                    lowrightMsg.DoFade = true;
                } else {
                    lowrightMsg.Title = "";
                    lowrightMsg.SetMessage("");
                    lowrightMsg.Hide();
                }
            }
        }

        /// <summary>
        /// Shows the start-of-turn message without forcing, so it appears at most once per turn.
        /// </summary>
        public void ShowBeginTurnMessage(bool bOnLoad) {
            ShowBeginTurnMessage(bOnLoad, false);
        }
        
        /// <summary>
        /// Builds the start-of-turn message: the date title, game and side lines on load or replay,
        /// victory or defeat, warnings about oil, bombing, sea lanes and survival, base captures,
        /// queued status lines, reinforcements and British withdrawal notes. In a network game it
        /// waits until the player is giving orders.
        /// </summary>
        public void ShowBeginTurnMessage(bool bOnLoad, bool bForce) {

            // The deferred flag lets the message show once the player is giving orders; it is
            // cleared when a message is shown.
            if (theApp.IsNetGame && !theApp.IsOrdersMode) {
                theApp.bDeferredShowBeginTurnMessage = true;
                return; // any message writes will have to wait until it's their turn to write them
            }

            // bForce, from the replay button and the V key, shows the message again for the same
            // turn.
            if (!bForce && gameNode != null && gameNode.turn <= _lastTurnBeginTurnMsgShown) {
                return; // this has already been shown for the given turn
            }
            // The turn is recorded before the message is built.
            _lastTurnBeginTurnMsgShown = gameNode.turn;

            if (StartOfTurnMsg == null) {
                StartOfTurnMsg = new AutoFadeMessage(theApp, "", iXOffMap + XFromRight(MapDispNode, 324), YFromBottom(138), 300, 80, new TimeSpan(0, 0, 0, 2), new TimeSpan(0, 0, 0, 1));
            }
            if (lowrightMsg != null) {
                lowrightMsg.Hide();
            }
            AutoFadeMessage msg = StartOfTurnMsg;
            msg.Title = gameNode.DateDisplay();
            msg.ClearMessages();
            msg.DoFade = true;
            msg.UseSmallFontForMessage = false;

            // Load and replay show the game name and, unless one player commands both sides, which
            // side is being played.
            if (bOnLoad || bForce) {
                if (theApp.ActiveGame != null) {
                    msg.AddMessage(theApp.ActiveGame.name);
                }
                if (!gameNode.PlayingBoth()) {
                    if (gameNode.PlayingSide == sides.Allies) {
                        msg.AddMessage("Commanding Allied Forces");
                    } else {
                        msg.AddMessage("Commanding Imperial Japan");
                    }
                }
            } else if (!gameNode._CombatThisTurn) {
                // On a normal new turn with no fighting, this replaces the load lines.
                msg.AddMessage("No combat last month");
            }
            // A winner replaces all the warnings below, worded from the playing side's view.
            if (gameNode.Winner == sides.Allies) {
                if (gameNode.PlayingSide == sides.Allies) {
                    msg.AddMessage("Allied Victory!");
                } else {
                    msg.AddMessage("Japanese Defeat!");
                }
            } else if (gameNode.Winner == sides.Japan) {
                if (gameNode.PlayingSide == sides.Japan) {
                    msg.AddMessage("Japanese Victory!");
                } else {
                    msg.AddMessage("Allied Defeat!");
                }
            } else {
                // Oil reserves below 4 count as low.
                if (gameNode.OilScore < 4) {
                    msg.AddMessage("Japan's oil reserves are low");
                }
                if (gameNode.CurrentBomberBases(false) > 0) {
                    // More bomber bases lower the surrender threshold: with 3 bases the threshold
                    // is 25 - 6 = 19, so a score of 20 reads "close to surrender" and 19 reads
                    // "being bombed".
                    if (gameNode.StrategicBombingScore > (25 - gameNode.CurrentBomberBases(false) * 2)) {
                        msg.AddMessage("Japan is close to surrender");
                    } else {
                        msg.AddMessage("Japan is being bombed");
                    }
                }
                if (!gameNode.AreSeaLanesOpen(false)) {
                    msg.AddMessage("The sea lanes are cut");
                }

                // Zero or fewer turns left before the survival victory turn means Japan can win by
                // surviving.
                int iTurnsToSurvivalVictory = (int) (gameNode._JapaneseSurvivalVictoryTurn - gameNode.turn);
                if ( iTurnsToSurvivalVictory <= 0) {
                    msg.AddMessage("Japanese victory possible");
                }
            }

            // Captured bases are listed by their new owner; this list is not cleared here, so a
            // replay lists them again.
            foreach (Location l in gameNode._basesChangedHands) {
                if (l.side == sides.Japan) {
                    msg.AddMessage("Japan captured " + l.name);
                } else {
                    msg.AddMessage("Allies capture " + l.name);
                }

            }
            foreach (string sz_Msg in gameNode._StatusMessages) {
                msg.AddMessage(sz_Msg);
            }
            // Status lines are cleared once shown, so a replay does not show them again.
            gameNode._StatusMessages.Clear();

            foreach (string sz_LocName in gameNode.reinforcementLocsThisTurn) {
                msg.AddMessage("Reinforcements at " + sz_LocName);
            }

            // The withdrawal note shows only on the turn it happened.
            if(gameNode._lastTurnWithBritishWithdrawls == gameNode.turn) {
                msg.AddMessage("British Withdraw Ships");
            }

            if(gameNode._penaltyForSunkenBritishWithdrawals) {
                msg.AddMessage("Ceylon Patrol Required");
            }

            // Initialize runs on every show, because the message lines were rebuilt above.
            theApp.bDeferredShowBeginTurnMessage = false;
            msg.Initialize();
            msg.OwningScreen = this;
            msg.Show();
        }

        /// <summary>
        /// In a network game it keeps a status box on the bottom row with the current network text,
        /// updated every frame from Update; otherwise it hides the box if one exists.
        /// </summary>
        public override void ShowNetworkStatus() {
            if(theApp.IsNetGame) {
                if(_NetworkStatusDispNode == null) {
                    _NetworkStatusDispNode = new DispNode();
                    _NetworkStatusDispNode.Picture = theApp.GameContent.Load<Texture2D>("Content\\Backgrounds\\NewButtonBack");
                    _NetworkStatusDispNode.PictureColor = Color.White;
                    _NetworkStatusDispNode.TextColor = Color.White;
                    _NetworkStatusDispNode.Font = theApp.SmallFont;
                    _NetworkStatusDispNode.DispRect = new Rectangle(
                        XFromRight(MapDispNode, 500),
                        YFromBottom((int) (1.5 * buttonHeight)),
                        300,
                        buttonHeight
                        );
                    MapDispNode.AddChild(_NetworkStatusDispNode);
                }
                // The text is set on every call, so the box follows the connection state frame by
                // frame.
                _NetworkStatusDispNode.Text = NetworkStatusText();
                _NetworkStatusDispNode.IsVisible = true;
            } else {
                // The box is hidden, not removed, so it can show again without being rebuilt.
                if (_NetworkStatusDispNode != null) {
                    _NetworkStatusDispNode.IsVisible = false;
                }
            }
        }
    }
}
