/*
 * Shows one battle report as a modal, full-screen panel: a background box headed with the outcome,
 * the date and the victor, two ship grids (one per side), and a Resume button. Position and
 * BattleReport must be set before Initialize, which builds every node and both grids from them.
 * Resume, Back or Dismiss tears down the grids and closes the panel.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WPPXNA.Disp;
using WPPXNA.Elements;

namespace WPPXNA.Engine
{
    /// <summary>
    /// Details of one battle from the battle list: where and when, the mission and its outcome,
    /// and the ships of each side that took part, each side in a ShipGridBattleReport.
    /// </summary>
    public class BattleReportPanel : Panel
    {
        /// <summary>
        /// Vertical slot for each grid; the background is 2*173+180 = 526 pixels tall and the
        /// button sits at 2*173+135 = 481.
        /// </summary>
        const int GridHeight = 173;

        protected Point _position;
        protected BattleReport _battleReport;
        /// <summary>
        /// Both grids are created in Initialize and deinitialized in OnCommand, so Initialize must
        /// run before any closing command arrives.
        /// </summary>
        protected ShipGridBattleReport _upperGrid;
        protected ShipGridBattleReport _lowerGrid;

        public BattleReportPanel(WPP app)
            : base(app)
        {
        }

        /// <summary>Screen position of the panel's top-left corner; set before Initialize.</summary>
        public Point Position
        {
            get { return _position; }
            set { _position = value; }
        }

        /// <summary>The battle shown; set before Initialize.</summary>
        public BattleReport BattleReport
        {
            get { return _battleReport; }
            set { _battleReport = value; }
        }

        /// <summary>Example: "Invasion of Midway succeeded" or "Raid on Truk".</summary>
        public static string OutcomeText(BattleReport br)
        {
            // A report without a location yields an empty name, e.g. "Raid on ".
            string where = (br._loc != null) ? br._loc.name : "";
            // Mission types other than these three fall through to "Battle at".
            switch (br._mission)
            {
                case ShipGroup.MissionType.Invade:
                    // Only invasions report success or failure.
                    return "Invasion of " + where + (br._InvasionSuccessful ? " succeeded" : " failed");
                case ShipGroup.MissionType.Raid:
                    return "Raid on " + where;
                case ShipGroup.MissionType.Patrol:
                    return "Patrol at " + where;
            }
            return "Battle at " + where;
        }

        /// <summary>Text naming the winner of a battle.</summary>
        public static string VictorText(sides victor)
        {
            if (victor == sides.Allies)
            {
                return "Allied victory";
            }
            if (victor == sides.Japan)
            {
                return "Japanese victory";
            }
            // Any value other than Allies or Japan counts as no victor.
            return "No victor";
        }

        public override void Initialize()
        {
            base.Initialize();
            bModal = true;
            // The root node covers the whole screen, which the modal panel needs; the visible box
            // is the child node built below.
            _rootDispNode.DispRect = theApp.ScreenRect;

            // The margin left of the panel is mirrored on the right, e.g. a 1280-wide screen with
            // X = 40 gives width 1200.
            int width = theApp.ScreenRect.Width - 2 * _position.X;
            DispNode back = new DispNode();
            back.DispRect = new Rectangle(_position.X, _position.Y, width, 2 * GridHeight + 180);
            back.Picture = theApp.GameContent.Load<Texture2D>("Content\\Backgrounds\\TFListBackground");
            _rootDispNode.AddChild(back);

            // Without an active game the date is empty and the heading ends in ", ".
            string date = (theApp.ActiveGame != null) ? theApp.ActiveGame.DateDisplay(_battleReport._turn) : "";
            // Text and button rectangles use small offsets under the back node, while the grids
            // get screen coordinates from _position.
            AddText(back, OutcomeText(_battleReport) + ", " + date, theApp.PanelHeading, new Rectangle(10, 5, width - 20, 40));
            AddText(back, VictorText(_battleReport._victor), theApp.MenuFont, new Rectangle(10, 45, width - 20, 30));

            // The player's side goes below, as on the battle boards.
            sides lower = (theApp.PlayAs == sides.Japan) ? sides.Japan : sides.Allies;
            sides upper = (lower == sides.Japan) ? sides.Allies : sides.Japan;
            _upperGrid = CreateGrid(_position.Y + 80, width, upper);
            // The lower grid starts at Y+85+173 = Y+258, leaving 5 pixels below the upper grid's
            // slot at Y+80.
            _lowerGrid = CreateGrid(_position.Y + 85 + GridHeight, width, lower);

            DispButton resume = CreateMenuButton("Resume", WPP.CommandID.Resume, theApp.MenuFont);
            // Centred in the box: with width 1200 the button's x offset is (1200-200)/2 = 500.
            resume.DispRect = new Rectangle((width - 200) / 2, 2 * GridHeight + 135, 200, 35);
            back.AddChild(resume);
            AddButtonToTabOrderList(resume);
            SetCurrentButton(null);
        }

        protected void AddText(DispNode parent, string text, SpriteFont font, Rectangle rect)
        {
            DispNode node = new DispNode();
            node.DispRect = rect;
            node.Font = font;
            node.TextColor = Color.White;
            node.Text = text;
            parent.AddChild(node);
        }

        /// <summary>A grid of the ships of one side that took part, headed with the side's name.</summary>
        protected ShipGridBattleReport CreateGrid(int y, int width, sides side)
        {
            ShipGridBattleReport grid = new ShipGridBattleReport(theApp);
            grid.Caption = (side == sides.Japan) ? "Japanese ships" : "Allied ships";
            grid.Position = new Point(_position.X, y);
            // Initialize runs before the width, columns and ship list are set on the grid.
            grid.Initialize();
            grid.SetWidthAndColumns(width);
            grid.OwningScreen = this;
            // The grid shows only the ships the report lists for this side.
            grid.ShipList = _battleReport.ShipsForSide(side);
            return grid;
        }


        /// <summary>
        /// Only the three closing commands are handled; all others are ignored.
        /// </summary>
        public override void OnCommand(Point mousePt, WPP.CommandID CommandID, Element eSubject, Element eObject)
        {
            switch (CommandID)
            {
                case WPP.CommandID.Resume:
                case WPP.CommandID.Back:
                case WPP.CommandID.Dismiss:
                    // The grids are torn down before the panel hands itself back to its owner.
                    _upperGrid.DeInitialize();
                    _lowerGrid.DeInitialize();
                    OnMenuOut();
                    TellOwnerToCloseUs();
                    break;
            }
        }
    }
}
