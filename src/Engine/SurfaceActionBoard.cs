using System.Collections.Generic;
using Microsoft.Xna.Framework;
using WPPXNA.Elements;

namespace WPPXNA.Engine
{
    /// <summary>
    /// Board of a surface action. Each side is split into a line of battle, which fires, and a
    /// screen, which stays back and withdraws first. The opponent's screen and line fill the top
    /// half (line nearest the middle), the player's line and screen the bottom half. Line of
    /// battle types start in the line and the rest in the screen; the player may drag own ships
    /// between line and screen. Each round the player chooses to close, hold or withdraw.
    /// </summary>
    public class SurfaceActionBoard : BattleBoard
    {
        public SortedShipList attackerLine = new SortedShipList();
        public SortedShipList attackerScreen = new SortedShipList();
        public SortedShipList defenderLine = new SortedShipList();
        public SortedShipList defenderScreen = new SortedShipList();

        public ShipGrid _topLineGrid;
        public ShipGrid _bottomLineGrid;
        public ShipGrid _topScreenGrid;
        public ShipGrid _bottomScreenGrid;

        public SurfaceActionBoard(WPP app)
            : base(app)
        {
        }

        /// <summary>The opponent's line of battle.</summary>
        public SortedShipList TopLineGroup
        {
            get { return IsPlayerDefending() ? attackerLine : defenderLine; }
        }

        /// <summary>The player's line of battle.</summary>
        public SortedShipList BottomLineGroup
        {
            get { return IsPlayerDefending() ? defenderLine : attackerLine; }
        }

        protected SortedShipList TopScreenGroup
        {
            get { return IsPlayerDefending() ? attackerScreen : defenderScreen; }
        }

        protected SortedShipList BottomScreenGroup
        {
            get { return IsPlayerDefending() ? defenderScreen : attackerScreen; }
        }

        /// <summary>Moves the first afloat ship of a side's screen into its line (false = the player's side).</summary>
        public void EngageScreenedShip(bool bTop)
        {
            IList<Ship> screen = bTop ? TopScreenGroup : BottomScreenGroup;
            IList<Ship> line = bTop ? TopLineGroup : BottomLineGroup;
            if (screen == null)
            {
                return;
            }

            foreach (Ship s in screen)
            {
                if (!s.IsSunk)
                {
                    screen.Remove(s);
                    line.Add(s);
                    break;
                }
            }
            UpdateShipGrids();
        }

        protected override void CreateShipGrids()
        {
            _topScreenGrid = CreateStrip(0, false);
            _topLineGrid = CreateStrip(_yMenuBarTop - 150, true);
            _bottomLineGrid = CreateStrip(_yLowerAreaTop, true);
            _bottomScreenGrid = CreateStrip(_yLowerAreaTop + 150, false);
            UpdateShipGrids();
        }

        public override void Resize()
        {
            base.Resize();
            if (_topLineGrid != null)
            {
                _topLineGrid.Position = new Point(0, _yMenuBarTop - 150);
                _bottomLineGrid.Position = new Point(0, _yLowerAreaTop);
                _bottomScreenGrid.Position = new Point(0, _yLowerAreaTop + 150);
                foreach (ShipGrid grid in Grids)
                {
                    grid.SetWidthAndColumns(theApp.ScreenRect.Width);
                }
            }
        }

        private ShipGrid[] Grids
        {
            get { return new ShipGrid[] { _topScreenGrid, _topLineGrid, _bottomLineGrid, _bottomScreenGrid }; }
        }

        /// <summary>
        /// Brings the four lists up to date with the ships present (ships that left are dropped,
        /// newcomers placed by type) and shows them, the player's grids open to dragging.
        /// </summary>
        public override void UpdateShipGrids()
        {
            bool bAlliedBase = _location.side == sides.Allies;
            SyncLines(bAlliedBase ? _JapaneseShips : _AlliedShips, attackerLine, attackerScreen);
            SyncLines(bAlliedBase ? _AlliedShips : _JapaneseShips, defenderLine, defenderScreen);

            string topName = SideName(GameNode.Enemy(PlayerSide));
            string bottomName = SideName(PlayerSide);
            string topDecision = DecisionText(IsPlayerDefending() ? _location.AttackerActionDecision : _location.DefenderActionDecision);
            string bottomDecision = DecisionText(IsPlayerDefending() ? _location.DefenderActionDecision : _location.AttackerActionDecision);
            ShowList(_topScreenGrid, TopScreenGroup, topName + " screen", false);
            ShowList(_topLineGrid, TopLineGroup, topName + " line of battle - " + topDecision, false);
            ShowList(_bottomLineGrid, BottomLineGroup, bottomName + " line of battle - " + bottomDecision, true);
            ShowList(_bottomScreenGrid, BottomScreenGroup, bottomName + " screen", true);
            mainAttackerGrid = IsPlayerDefending() ? _topLineGrid : _bottomLineGrid;
            mainDefenderGrid = IsPlayerDefending() ? _bottomLineGrid : _topLineGrid;
        }

        private static void ShowList(ShipGrid grid, SortedShipList list, string caption, bool bPlayer)
        {
            if (grid == null)
            {
                return;
            }

            grid.Caption = caption;
            grid.AllowPlayerManipulation(bPlayer);
            grid.ShipList = list;
        }

        private static void SyncLines(IList<Ship> present, IList<Ship> line, IList<Ship> screen)
        {
            List<Ship> gone = new List<Ship>();
            foreach (IList<Ship> list in new IList<Ship>[] { line, screen })
            {
                gone.Clear();
                foreach (Ship s in list)
                {
                    if (present == null || !present.Contains(s))
                    {
                        gone.Add(s);
                    }
                }

                foreach (Ship s in gone)
                {
                    list.Remove(s);
                }
            }
            if (present == null)
            {
                return;
            }

            foreach (Ship s in present)
            {
                if (!line.Contains(s) && !screen.Contains(s))
                {
                    if (s.IsLineOfBattleType)
                    {
                        line.Add(s);
                    }
                    else
                    {
                        screen.Add(s);
                    }
                }
            }
        }

        /// <summary>Ends the action: the four lists start afresh at the next one.</summary>
        public override void WrapUp()
        {
            base.WrapUp();
            foreach (ShipGrid grid in Grids)
            {
                if (grid != null)
                {
                    grid.DeInitialize();
                }
            }

            foreach (IList<Ship> list in new IList<Ship>[] { attackerLine, attackerScreen, defenderLine, defenderScreen })
            {
                list.Clear();
            }
        }

        public override void DeInitialize()
        {
            foreach (ShipGrid grid in Grids)
            {
                if (grid != null)
                {
                    grid.DeInitialize();
                }
            }

            base.DeInitialize();
        }
    }
}
