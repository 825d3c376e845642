/*
 * Runs the air-strike screen at one location: it builds four aircraft grids and two ship grids,
 * fills them with squadrons, and hands aircraft back when the screen closes. OnFirstInitialize
 * creates the grids once. Each Initialize sets strike ranges and sorts the location's land-based
 * and carrier squadrons into base or strike lists. Carrier squadrons are first pooled from the
 * carriers, and the per-side totals are kept in fields so that WrapUp can later share the
 * surviving planes back among those carriers in proportion. For net play, the lower grids'
 * squadron IDs are written to a stream, and a received stream is applied to the upper grids.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WPPXNA.Elements;
using WPPXNA.Disp;

namespace WPPXNA.Engine
{
    public class AirStrikePanel : BattleBoard
    {
        /// <summary>
        /// The upper pair holds the opponent's squadrons and refuses player moves. The lower pair
        /// holds the player's side and can be rearranged. Each row has one strike grid and one base
        /// grid.
        /// </summary>
        public AircraftGrid UpperBase;
        public AircraftGrid LowerBase;
        public AircraftGrid UpperStrike;
        public AircraftGrid LowerStrike;

        /// <summary>
        /// _baseDisplay is a container parented to _MenuBarFore. The other two nodes are its
        /// children and show the bomb-hit count and a damage grade.
        /// </summary>
        DispNode
            BaseBombHitDisplay,
            BaseDamageDisplay,
            _baseDisplay;

        /// <summary>
        /// Which of these shows the attackers depends on IsPlayerDefending in UpdateShipGrids. The
        /// port background always goes on the defenders' grid.
        /// </summary>
        public ShipGrid5x2 _topShipGrid;
        public ShipGrid5x2 _bottomShipGrid;

        //needed for return of unused squadrons to CBA units
        private uint
            numAlliedCBAF,
            numAlliedCBADB,
            numAlliedCBATB,
            numJapaneseCBAF,
            numJapaneseCBADB,
            numJapaneseCBATB;

        // working temp for net play
        private SortedDictionary<uint, AirSquadron> _netAirSquadrons = new SortedDictionary<uint, AirSquadron>();


        public AirStrikePanel(WPP app)
            : base(app)
        {
        }

        protected void PositionShipGrids()
        {
        }
        protected void PositionAirGrids()
        {
            // Left margin that centres a 1024-pixel-wide layout. For example, a 1280-wide screen
            // gives (1280 - 1024) / 2 = 128. A screen narrower than 1024 gives a negative margin.
            int xCenter = (int)((theApp.ScreenRect.Width - 1024) / 2d);
            const int xOffset = 8;
            const int yOffset = 150;

            // Top row: strike on the left and base on the right. 514 clears a 504-wide box plus a
            // small gap. The bottom row sits just below the menu bar, with the base and strike
            // sides swapped.
            PositionAirBaseBox(UpperStrike, xCenter + xOffset, yOffset);
            PositionAirBaseBox(UpperBase, xCenter + 514, yOffset);
            PositionAirBaseBox(LowerBase, xCenter + xOffset, _yMenuBarTop + MenuBarHeight);
            PositionAirBaseBox(LowerStrike, xCenter + 514, _yMenuBarTop + MenuBarHeight);

        }

        public override void Resize()
        {
            base.Resize();
            PositionAirGrids();
            _topShipGrid.SetWidthAndColumns(theApp.ScreenRect.Width);
            // Only the bottom grid is re-anchored, 150 pixels above the bottom edge. The top grid
            // stays at the origin and only gets a new width.
            _bottomShipGrid.Position = new Point(0, theApp.ScreenRect.Height - 150);
            _bottomShipGrid.SetWidthAndColumns(theApp.ScreenRect.Width);
            GetCenterOfBase();
        }
        /// <summary>
        /// Sends every squadron in strikeGrid whose _maxRange can't reach the current distance back
        /// to baseGrid. Squadrons are collected first and moved in a second loop, so the list being
        /// enumerated isn't changed during the foreach.
        /// </summary>
        protected void ValidateStrikeRange(AircraftGrid strikeGrid, AircraftGrid baseGrid)
        {
            uint range;
            List<AirSquadron> squadronsToMove = new List<AirSquadron>();
            foreach (AirSquadron eachSqd in strikeGrid.SquadronList)
            {
                if (eachSqd.side == _location.side)
                    range = _location.DistanceOfAction;
                else
                    range = _location.CurrentDistanceOfAttackers;

                // Squadrons whose maximum range is shorter than the current action distance are
                // pulled back from the strike box to base. The distance used depends on whether the
                // squadron belongs to the location's owner or to the attackers.
                if (eachSqd._maxRange < range)
                    squadronsToMove.Add(eachSqd);
            }

            // Example: a squadron with _maxRange 200 against a range of 250 moves to base. With
            // _maxRange 250 it stays, because the test is strictly less-than.
            foreach (AirSquadron eachSqd in squadronsToMove)
            {
                strikeGrid.RemoveSquadron(eachSqd);
                baseGrid.AddSquadron(eachSqd);
            }
        }
        // this should be called one time on initial entry from Map
        // air grids should be validated in every call to init
        public void ValidateStrikeRanges()
        {
            // Each row is checked on its own. A squadron only ever moves from a strike grid to the
            // base grid of the same row.
            ValidateStrikeRange(UpperStrike, UpperBase);
            ValidateStrikeRange(LowerStrike, LowerBase);

        }
        /// <summary>
        /// Nodes start hidden with empty text. ShowBaseDamageDisplay makes them visible, and
        /// UpdateBaseDamageDisplay fills in their text.
        /// </summary>
        protected DispNode CreateDamageDisplayNode()
        {
            DispNode node = new DispNode();
            node.Text = "";
            node.TextColor = Color.Yellow;
            node.Picture = theApp.BlueGradient1Texture;
            node.PictureColor = Color.White;
            node.Font = theApp.SmallFont;
            node.IsVisible = false;

            return node;
        }
        private void CreateBaseDamageDisplays()
        {
            _baseDisplay = new DispNode();
            Point BaseCenter = GetCenterOfBase();
            // Turns the base centre from screen coordinates into coordinates relative to the menu
            // bar, which will be the parent. For example, a centre at (600,400) with the bar at
            // (0,350) gives (600,50), so the box is placed at (500,60) with size 200x80.
            int xPos = BaseCenter.X - _MenuBarFore.ScreenPos.X,
                yPos = BaseCenter.Y - _MenuBarFore.ScreenPos.Y;
            _baseDisplay.DispRect = new Rectangle(xPos - 100, yPos + 10,
                200, 80);
            _MenuBarFore.AddChild(_baseDisplay);


            BaseBombHitDisplay = CreateDamageDisplayNode();
            BaseDamageDisplay = CreateDamageDisplayNode();

            // These rectangles are relative to _baseDisplay. The hit count fills the top strip,
            // and the damage grade sits 40 pixels lower, inset 10 pixels on each side.
            BaseBombHitDisplay.DispRect = new Rectangle(0, 0, 200, 30);
            BaseDamageDisplay.DispRect = new Rectangle(10, 40, 180, 30);

            _baseDisplay.AddChild(BaseBombHitDisplay);
            _baseDisplay.AddChild(BaseDamageDisplay);

        }
        public void ShowBaseDamageDisplay()
        {
            // Only the two text nodes are toggled; the visibility of the container _baseDisplay is
            // left as it is.
            BaseBombHitDisplay.IsVisible = true;
            BaseDamageDisplay.IsVisible = true;
        }
        public void HideBaseDamageDisplay()
        {
            BaseBombHitDisplay.IsVisible = false;
            BaseDamageDisplay.IsVisible = false;
        }
        public void UpdateBaseDamageDisplay()
        {
            // Only exactly one hit is singular. Zero reads "0 bomb hits".
            if (_location.BombHits == 1)
                BaseBombHitDisplay.Text = _location.BombHits.ToString()
                    + " bomb hit";
            else
                BaseBombHitDisplay.Text = _location.BombHits.ToString()
                    + " bomb hits";

            // Grades: below 5 is none, 5 to 19 is light, 20 to 49 is moderate, and 50 or more is
            // heavy, since the last two branches give the same text. For example, 35 reads
            // "Moderate damage".
            if (_location.BaseDamage < 5)
                BaseDamageDisplay.Text = "No damage";
            else if (_location.BaseDamage < 20)
                BaseDamageDisplay.Text = "Light damage";
            else if (_location.BaseDamage < 50)
                BaseDamageDisplay.Text = "Moderate damage";
            else if (_location.BaseDamage < 100)
                BaseDamageDisplay.Text = "Heavy damage";
            else
                BaseDamageDisplay.Text = "Heavy damage";

        }
        /// <summary>
        /// Builds a 260-wide CAP-type grid with range 0. It is set up in the same order as the base
        /// and strike boxes: picture, position, width and range before Initialize, then the owner
        /// after.
        /// </summary>
        private AircraftGrid CreateCAPBox(int xPos, int yPos)
        {
            AircraftGrid grid = new AircraftGrid(theApp,
                AircraftGrid.type.CAP);
            grid.Picture = theApp.GameContent.Load<Texture2D>
                (@"Content\Backgrounds\CAP"); 
            grid.Position = new Point(xPos, yPos);
            grid.Width = 260;
            grid.RangeToTarget = 0;
            grid.Initialize();
            grid.OwningScreen = this;

            return grid;
        }
        protected void PositionAirBaseBox(AircraftGrid grid, int xPos, int yPos)
        {
            // The null check lets PositionAirGrids run, for example from Resize, before
            // CreateCAPandStrikeBoxes has created the grids.
            if (grid != null)
                grid.SetPosition(xPos, yPos);
        }
        private AircraftGrid CreateAirBaseBox(int xPos, int yPos)
        {
            AircraftGrid grid = new AircraftGrid(theApp,
                AircraftGrid.type.Base);
            grid.Picture = theApp.GameContent.Load<Texture2D>
                (@"Content\Backgrounds\CAP"); 
            grid.Position = new Point(xPos, yPos);
            grid.Width = 504;
            grid.RangeToTarget = 0;
            grid.Initialize();
            grid.OwningScreen = this;

            return grid;
        }
        private AircraftGrid CreateStrikeBox(bool bUpper, int xPos, int yPos)
        {
            AircraftGrid grid = new AircraftGrid(theApp,
                AircraftGrid.type.Strike);

            if (bUpper)
                grid.Picture = theApp.GameContent.Load<Texture2D>
                    (@"Content\Backgrounds\StrikeUpper");
            else
                grid.Picture = theApp.GameContent.Load<Texture2D>
                    (@"Content\Backgrounds\StrikeLower");

            grid.Position = new Point(xPos, yPos);
            grid.Width = 504;
            // Strike grids start at the location's projected action distance. Base grids use 0.
            // SetStrikeRanges reapplies both on each Initialize.
            grid.RangeToTarget = _location.ProjectedDistanceOfActionFromBase;
            grid.Initialize();
            grid.OwningScreen = this;

            return grid;
        }

        /// <summary>
        /// The lower row always belongs to the side the player plays. If the player is Japan, the
        /// Allies go on top; otherwise Japan goes on top. The coordinates passed to the Create
        /// calls are replaced at once by PositionAirGrids.
        /// </summary>
        private void CreateCAPandStrikeBoxes()
        {
            int yOffsetForSecondRow = _yLowerAreaTop;
            sides upperSide, lowerSide;

            // Determine which sides are upper and lower (based on ally/japan)
            if (theApp.PlayAs == sides.Japan)
            {
                upperSide = sides.Allies;
                lowerSide = sides.Japan;
            }
            else
            {
                upperSide = sides.Japan;
                lowerSide = sides.Allies; 
            }

            UpperStrike = CreateStrikeBox(true, 20, 150);
            UpperBase = CreateAirBaseBox(520, 150);
            LowerBase = CreateAirBaseBox(0, yOffsetForSecondRow);
            LowerStrike = CreateStrikeBox(false, 504, yOffsetForSecondRow);
            PositionAirGrids();
            // Only the lower grids accept player manipulation, which matches the net code: it
            // sends only lower assignments and applies received ones to the upper grids.
            UpperStrike.AllowPlayerManipulation(false);
            UpperBase.AllowPlayerManipulation(false);
            LowerBase.AllowPlayerManipulation(true);
            LowerStrike.AllowPlayerManipulation(true);

            UpperStrike.SetSide(upperSide);
            UpperBase.SetSide(upperSide);
            LowerBase.SetSide(lowerSide);
            LowerStrike.SetSide(lowerSide);

            CreateBaseDamageDisplays();

        }
        /// <summary>
        /// Both grids span the full screen width. The bottom grid is anchored 150 pixels above the
        /// bottom edge. UpdateShipGrids then fills their ship lists.
        /// </summary>
        protected override void CreateShipGrids()
        {
            _topShipGrid = new ShipGrid5x2(theApp);
            _topShipGrid.Position = new Point(0, 0);
            _topShipGrid.Initialize();
            _topShipGrid.SetWidthAndColumns(theApp.ScreenRect.Width);
            _topShipGrid.OwningScreen = this;

            _bottomShipGrid = new ShipGrid5x2(theApp);
            _bottomShipGrid.Position = new Point(0, theApp.ScreenRect.Height - 150);
            _bottomShipGrid.Initialize();
            _bottomShipGrid.SetWidthAndColumns(theApp.ScreenRect.Width);
            _bottomShipGrid.OwningScreen = this;

            UpdateShipGrids();
        }

        /// <summary>
        /// The attackers are whichever side doesn't own the location. When the player defends, the
        /// attackers go on top; otherwise the defenders go on top. Example: at an Allied location
        /// with the player defending, the top grid gets the Japanese ships, the bottom grid gets
        /// the Allied ships, and the bottom grid gets the port background.
        /// </summary>
        public override void UpdateShipGrids()
        {
            IList<Ship> attackerShips = null, defenderShips = null;
            ShipGrid PortShipGrid = null;

            if (_location.side == sides.Allies)
            {
                attackerShips = this._JapaneseShips;
                defenderShips = this._AlliedShips;
            }
            else
            {
                attackerShips = this._AlliedShips;
                defenderShips = this._JapaneseShips;
            }

            if (IsPlayerDefending())
            {
                _topShipGrid.ShipList = attackerShips;
                _bottomShipGrid.ShipList = defenderShips;
                PortShipGrid = _bottomShipGrid;
                // mainAttackerGrid and mainDefenderGrid are set here, before base.UpdateShipGrids
                // runs.
                mainAttackerGrid = _topShipGrid;
                mainDefenderGrid = _bottomShipGrid;
            }
            else
            {
                _topShipGrid.ShipList = defenderShips;
                _bottomShipGrid.ShipList = attackerShips;
                PortShipGrid = _topShipGrid;
                mainAttackerGrid = _bottomShipGrid;
                mainDefenderGrid = _topShipGrid;
            }
            // set port background 
            if (_location.ArrivalsContainShipsInPort)
            {
                // With ships in port, the port image is drawn at alpha 32. Without it, the
                // background is cleared and alpha goes back to 255.
                PortShipGrid.Background = theApp.GameContent.Load<Texture2D>(@"Content\Backgrounds\ShipsInPort");
                PortShipGrid.BackgroundAlpha = 32;
            }
            else
            {
                PortShipGrid.Background = null;
                PortShipGrid.BackgroundAlpha = 255;
            }

            base.UpdateShipGrids();

        }


        // set strike ranges to use in valid squadron determination
        private void SetStrikeRanges()
        {
            // Runs on every Initialize, so the strike grids take the current projected distance
            // and not only the one set when the boxes were created. Base grids always use 0.
            UpperBase.RangeToTarget = 0;
            UpperStrike.RangeToTarget = _location.ProjectedDistanceOfActionFromBase;
            LowerBase.RangeToTarget = 0;
            LowerStrike.RangeToTarget = _location.ProjectedDistanceOfActionFromBase;
        }
        

        //////
        // OVERRIDES
        // /////
        public override void OnFirstInitialize()
        {
            base.OnFirstInitialize();

            // The grids are created only here, once. Initialize, WrapUp and the net methods all
            // dereference them, so they depend on this having run.
            CreateCAPandStrikeBoxes();
        }

        public override void Initialize()
        {
            base.Initialize();

            // Ranges are set before allocation, so the grids hold the current distance when they
            // receive their squadrons.
            SetStrikeRanges();
            AllocateSquadrons();
        }

        public override void WrapUp()
        {
            // Squadrons go back to the location and the carriers before the base class finishes
            // its wrap-up.
            ReturnSquadrons();

            base.WrapUp();
        }

        public override void DeInitialize()
        {
            // Each grid is checked for null, because DeInitialize can run without
            // OnFirstInitialize having created them.
            if (UpperBase != null)
                UpperBase.DeInitialize();
            if (LowerBase != null)
                LowerBase.DeInitialize();
            if (UpperStrike != null)
                UpperStrike.DeInitialize();
            if (LowerStrike != null)
                LowerStrike.DeInitialize();

            if (_topShipGrid != null)
                _topShipGrid.DeInitialize();
            if (_bottomShipGrid != null)
                _bottomShipGrid.DeInitialize();

            base.DeInitialize();
        }

        /// <summary>
        /// Folds one ship's nationality into the running force nationality. None takes the ship's
        /// value, a match keeps it, and any difference gives MIXED. Example: A, A, B gives A, then
        /// A, then MIXED.
        /// </summary>
        private nationality CalcForceNationality(nationality curNat, nationality shipNat)
        {
            if (curNat == nationality.None)
                return shipNat;

            if (curNat == shipNat)
                return curNat;

            return nationality.MIXED;
        }
        private void AllocateCarrierSquadronsForSide(sides side, IList<AirSquadron> sqdList, IList<Ship> shipList)
        {
            // make sure the list is empty
            if (sqdList == null || sqdList.Count > 0)
                return;

            double avgEff = 0.0;
            uint numShips = 0;
            uint currTurn = theApp.ActiveGame.turn;

            // With a null ship list, nothing is pooled and the per-side totals keep their previous
            // values.
            if (shipList != null)
            {
                nationality forceNationality = nationality.None;
                uint cbaFighters = 0, cbaDB = 0, cbaTB = 0;

                // first sum the aircraft up
                foreach (Ship ship in shipList)
                {
                    // add aircraft from non-port and functional carriers
                    if (!ship.IsInPort && ship.IsFunctionalCarrier)
                    {
                        cbaFighters += ship.NumFunctionalFighters;
                        cbaDB += ship.NumFunctionalDiveBombers;
                        cbaTB += ship.NumFunctionalTorpBombers;
                        forceNationality = CalcForceNationality(forceNationality, ship.Nationality);
                        avgEff += ship.CombatEfficiency;
                        numShips++;
                    }
                }

                // avgEff is the plain mean CombatEfficiency of the carriers counted. It stays 0
                // when none qualify, and then there is also nothing to build.
                if (numShips > 0)
                    avgEff /= numShips;
                // These totals are stored even when they are zero, replacing earlier values.
                // ReturnCarrierSquadrons later uses them as denominators for each carrier's share.
                if (side == sides.Allies)
                {
                    numAlliedCBAF = cbaFighters;
                    numAlliedCBADB = cbaDB;
                    numAlliedCBATB = cbaTB;
                }
                else
                {
                    numJapaneseCBAF = cbaFighters;
                    numJapaneseCBADB = cbaDB;
                    numJapaneseCBATB = cbaTB;
                }

                // build squadrons from newly summed aircraft

                //first dive bombers
                if (cbaDB > 0)
                {
                    AirSquadron newSdq = new AirSquadron(theApp.ActiveGame, side, forceNationality,
                        currTurn, AirSquadron.type.DiveBomber, cbaDB);
                    newSdq._CombatEfficiency = avgEff;
                    sqdList.Add(newSdq);
                }
                //next torpedo bomber
                if (cbaTB > 0)
                {
                    AirSquadron newSdq = new AirSquadron(theApp.ActiveGame, side, forceNationality,
                        currTurn, AirSquadron.type.TorpedoBomber, cbaTB);
                    newSdq._CombatEfficiency = avgEff;
                    sqdList.Add(newSdq);
                }
                //finally the fighters
                if (cbaFighters > 4)
                {
                    uint cbafPerSdq = cbaFighters / 3;
                    AirSquadron newSdq = new AirSquadron(theApp.ActiveGame, side, forceNationality,
                        currTurn, AirSquadron.type.CarrierFighter, cbafPerSdq);
                    newSdq._CombatEfficiency = avgEff;
                    sqdList.Add(newSdq);
                    newSdq = new AirSquadron(theApp.ActiveGame, side, forceNationality,
                        currTurn, AirSquadron.type.CarrierFighter, cbafPerSdq);
                    newSdq._CombatEfficiency = avgEff;
                    sqdList.Add(newSdq);
                    newSdq = new AirSquadron(theApp.ActiveGame, side, forceNationality,
                        currTurn, AirSquadron.type.CarrierFighter, cbaFighters - 2 * cbafPerSdq);
                    newSdq._CombatEfficiency = avgEff;
                    sqdList.Add(newSdq);
                }
                else if (cbaFighters > 2)
                {
                    AirSquadron newSdq = new AirSquadron(theApp.ActiveGame, side, forceNationality,
                        currTurn, AirSquadron.type.CarrierFighter, 2);
                    newSdq._CombatEfficiency = avgEff;
                    sqdList.Add(newSdq);
                    newSdq = new AirSquadron(theApp.ActiveGame, side, forceNationality,
                        currTurn, AirSquadron.type.CarrierFighter, cbaFighters - 2);
                    newSdq._CombatEfficiency = avgEff;
                    sqdList.Add(newSdq);

                }
                else if (cbaFighters > 0)
                {
                    AirSquadron newSdq = new AirSquadron(theApp.ActiveGame, side, forceNationality,
                        currTurn, AirSquadron.type.CarrierFighter, cbaFighters);
                    newSdq._CombatEfficiency = avgEff;
                    sqdList.Add(newSdq);
                }

            }
        }
        /// <summary>
        /// Sides with a null ship list are skipped. CBAInAir is set either way, and that flag is
        /// what makes ReturnSquadrons hand carrier planes back.
        /// </summary>
        public void AllocateCarrierSquadrons()
        {
            if (_AlliedShips != null)
                AllocateCarrierSquadronsForSide(sides.Allies, _location.AlliedCarrierSquadrons, _AlliedShips);

            if (_JapaneseShips != null)
                AllocateCarrierSquadronsForSide(sides.Japan, _location.JapaneseCarrierSquadrons, _JapaneseShips);

            _location.CBAInAir = true;
        }

        /// <summary>
        /// Rebuilds the per-side carrier totals from the squadrons already in the location's
        /// carrier lists, not from the ships. Squadron types other than the three carrier types are
        /// ignored. Like AllocateCarrierSquadrons, it sets CBAInAir so ReturnSquadrons will
        /// redistribute these totals.
        /// </summary>
        public void SumUpCarrierSquadrons()
        {
            numAlliedCBAF = 0;
            numAlliedCBADB = 0;
            numAlliedCBATB = 0;
            numJapaneseCBAF = 0;
            numJapaneseCBADB = 0;
            numJapaneseCBATB = 0;

            if (_location.AlliedCarrierSquadrons != null)
                foreach (AirSquadron eachSdq in _location.AlliedCarrierSquadrons)
                {
                    switch (eachSdq._type)
                    {
                    case AirSquadron.type.CarrierFighter:
                        numAlliedCBAF += eachSdq._numPlanes;
                        break;
                    case AirSquadron.type.DiveBomber:
                        numAlliedCBADB += eachSdq._numPlanes;
                        break;
                    case AirSquadron.type.TorpedoBomber:
                        numAlliedCBATB += eachSdq._numPlanes;
                        break;
                    default:
                        break;
                    }
                }
            if (_location.JapaneseCarrierSquadrons != null)
                foreach (AirSquadron eachSdq in _location.JapaneseCarrierSquadrons)
                {
                    switch (eachSdq._type)
                    {
                    case AirSquadron.type.CarrierFighter:
                        numJapaneseCBAF += eachSdq._numPlanes;
                        break;
                    case AirSquadron.type.DiveBomber:
                        numJapaneseCBADB += eachSdq._numPlanes;
                        break;
                    case AirSquadron.type.TorpedoBomber:
                        numJapaneseCBATB += eachSdq._numPlanes;
                        break;
                    default:
                        break;
                    }
                }

            _location.CBAInAir = true;
        }


        private bool IsFighterSquadron(AirSquadron squadron)
        {
            // A null squadron counts as not a fighter.
            if (squadron != null)
                if (squadron._type == AirSquadron.type.LandFighter
                    || squadron._type == AirSquadron.type.CarrierFighter)
                    return true;

            return false;
        }
        /// <summary>
        /// Distributes one source list between strike and AirBase, which must be non-null. An
        /// explicit grid assignment is obeyed. Unassigned fighters send their first member to base
        /// as cover, and later in-range fighters go to strike. Unassigned bombers go to strike when
        /// in range and to base otherwise. Being exactly at range counts as in range.
        /// </summary>
        private void AllocateSpecificSquadrons(IList<AirSquadron> listToAllocate,
            IList<AirSquadron> strike,
            IList<AirSquadron> xCAP,
            IList<AirSquadron> AirBase)
        {
            // make sure there is a list
            if (listToAllocate == null)
                return;
            // This flag is local to one call, so the land-based and carrier lists each keep their
            // own first fighter back. Any squadron explicitly assigned to Base or CAP, fighter or
            // not, also sets the flag.
            bool capAllocated = false;

            foreach (AirSquadron eachSqd in listToAllocate)
            {
                switch (eachSqd._gridAssignment)
                {
                case AircraftGrid.type.CAP:
                case AircraftGrid.type.Base:
                    AirBase.Add(eachSqd);
                    eachSqd._strikeRange = 0;
                    capAllocated = true;
                    break;
                case AircraftGrid.type.Strike:
                    strike.Add(eachSqd);
                    eachSqd._strikeRange = _location.ProjectedDistanceOfActionFromBase;
                    break;

                case AircraftGrid.type.none:
                default:
                    if (IsFighterSquadron(eachSqd))
                    {
                        // Example: with no explicit assignments, fighters F1 and F2 both in range
                        // give F1 to base and F2 to strike. An out-of-range fighter always goes to
                        // base.
                        if (capAllocated && eachSqd._maxRange >= _location.ProjectedDistanceOfActionFromBase)
                        {
                            strike.Add(eachSqd);
                            eachSqd._strikeRange = _location.ProjectedDistanceOfActionFromBase;

                        }
                        else
                        {
                            AirBase.Add(eachSqd);
                            eachSqd._strikeRange = 0;
                            capAllocated = true;
                        }
                    }
                    else if (eachSqd._maxRange >= _location.ProjectedDistanceOfActionFromBase)
                    {
                        strike.Add(eachSqd);
                        eachSqd._strikeRange = _location.ProjectedDistanceOfActionFromBase;
                    }
                    else
                    {
                        AirBase.Add(eachSqd);
                        eachSqd._strikeRange = 0;
                    }
                    break;
                }

            }
        }

        /// <summary>
        /// The format is one byte holding the count, followed by each squadron ID as written by
        /// BinaryWriter. The byte count limits a grid to 255 IDs. A null list writes a count of 0
        /// and no IDs.
        /// </summary>
        protected void WriteGridToStream(AircraftGrid grid, BinaryWriter writer)
        {
            IList<AirSquadron> squadronList = grid.SquadronList;

            if (squadronList != null)
            {
                writer.Write((byte)squadronList.Count);
                foreach (AirSquadron eachSqd in squadronList)
                    writer.Write(eachSqd.ID);
            }
            else
            {
                writer.Write((byte)0);
            }
        }
        /// <summary>
        /// The stream is returned with its position after the last byte. The base grid is written
        /// before the strike grid, which is the order MakeNetGridAssignmentsFromMemoryStream reads
        /// them in.
        /// </summary>
        public override MemoryStream GridAssignmentsToMemoryStream()
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);

            // only send lower squadron assignments (host/client rule)
            WriteGridToStream(LowerBase, writer);
            WriteGridToStream(LowerStrike, writer);

            return stream;
        }


        protected void PrepSingleNetList(IList<AirSquadron> list)
        {
            if (list != null)
            {
                foreach (AirSquadron eachSqd in list)
                {
                    // Dictionary Add throws ArgumentException if the same ID appears twice across
                    // the gathered lists.
                    _netAirSquadrons.Add(eachSqd.ID, eachSqd);
                }
            }
        }
        protected void PrepNetSquadronsForGridAssignment()
        {
            // The map is cleared first, so only squadrons currently in the upper grids can be
            // found. Received IDs for any other squadron are ignored.
            _netAirSquadrons.Clear();

            // gather all squadrons
            PrepSingleNetList(UpperBase.SquadronList);
            PrepSingleNetList(UpperStrike.SquadronList);

        }
        /// <summary>
        /// Moves a known squadron from its current grid (_airGrid) to NewGrid. Unknown IDs, a
        /// squadron already in NewGrid, or one NewGrid doesn't allow leave everything unchanged.
        /// </summary>
        protected void AssignSquadronToGrid(uint squadID, AircraftGrid NewGrid)
        {
            AirSquadron sqdToMove;

            // find squadron in the list
            if (_netAirSquadrons.TryGetValue(squadID, out sqdToMove))
            {
                AircraftGrid oldGrid = sqdToMove._airGrid;
                if (NewGrid != oldGrid)
                {
                    // assign to new list
                    if (NewGrid.IsSquadronAllowed(sqdToMove))
                    {
                        oldGrid.RemoveSquadron(sqdToMove);
                        NewGrid.AddSquadron(sqdToMove);
                    }
                }

            }
        }
        protected void GridAssignmentFromMemoryStream(AircraftGrid grid, BinaryReader reader)
        {
            if (grid != null && reader != null)
            {
                // Reads the count byte, then that many 32-bit IDs. If grid or reader is null,
                // nothing is consumed from the stream.
                byte numSqds = reader.ReadByte();
                for (int i = 0; i < numSqds; i++)
                {
                    uint sqdID = reader.ReadUInt32();
                    AssignSquadronToGrid(sqdID, grid);
                }
            }

        }
        public override void MakeNetGridAssignmentsFromMemoryStream(MemoryStream stream)
        {
            // The lookup map must be rebuilt before reading, because AssignSquadronToGrid only
            // finds squadrons through it.
            PrepNetSquadronsForGridAssignment();

            // The stream must be positioned at the start of the data. Closing the BinaryReader
            // also closes the underlying stream.
            BinaryReader reader = new BinaryReader(stream);
            // only receive the upper box changes
            GridAssignmentFromMemoryStream(UpperBase, reader);
            GridAssignmentFromMemoryStream(UpperStrike, reader);

            reader.Close();
        }

        // allocate squadrons into the base and strike boxes
        private void AllocateSquadrons()
        {
            // A net client skips pooling and uses the carrier squadron lists already in the
            // location.
            if (!theApp.IsNetClient)
                AllocateCarrierSquadrons();

            IList<AirSquadron> opponentSquadronsInBase, opponentSquadronsCarrier, playerSquadronsInBase,
                playerSquadronsCarrier;
            // The player's side always fills the lower, manipulable grids and the opponent fills
            // the upper ones, whoever owns the location.
            if (theApp.PlayAs == sides.Japan)
            {
                opponentSquadronsInBase = _location.AlliedLBASquadronsPresent;
                opponentSquadronsCarrier = _location.AlliedCarrierSquadrons;
                playerSquadronsInBase = _location.JapaneseLBASquadronsPresent;
                playerSquadronsCarrier = _location.JapaneseCarrierSquadrons;

            }
            else
            {
                opponentSquadronsInBase = _location.JapaneseLBASquadronsPresent;
                opponentSquadronsCarrier = _location.JapaneseCarrierSquadrons;
                playerSquadronsInBase = _location.AlliedLBASquadronsPresent;
                playerSquadronsCarrier = _location.AlliedCarrierSquadrons;
            }


            List<AirSquadron> opponentBase = new List<AirSquadron>();
            List<AirSquadron> opponentStrike = new List<AirSquadron>();
            List<AirSquadron> playerBase = new List<AirSquadron>();
            List<AirSquadron> playerStrike = new List<AirSquadron>();

            UpperBase.SquadronList = opponentBase;
            UpperStrike.SquadronList = opponentStrike;
            LowerBase.SquadronList = playerBase;
            LowerStrike.SquadronList = playerStrike;

            // The land-based list is placed before the carrier list, and each is a separate call
            // with its own fighter-to-base rule. Both lists add to the same opponent base and
            // strike lists.
            AllocateSpecificSquadrons(opponentSquadronsInBase, opponentStrike, null, opponentBase);
            AllocateSpecificSquadrons(opponentSquadronsCarrier, opponentStrike, null, opponentBase);
            UpperBase.SquadronList = opponentBase;
            UpperStrike.SquadronList = opponentStrike;

            AllocateSpecificSquadrons(playerSquadronsInBase, playerStrike, null, playerBase);
            AllocateSpecificSquadrons(playerSquadronsCarrier, playerStrike, null, playerBase);
            LowerBase.SquadronList = playerBase;
            LowerStrike.SquadronList = playerStrike;
            
        }

        // return carrier aircraft, proportional fighters/DB/TB per carrier

        private void ReturnCarrierSquadrons(sides side, IList<AirSquadron> sqdList, IList<Ship> shipList)
        {
            // Shares the surviving carrier planes back among the carriers. First it totals what
            // the squadrons still hold for each type and empties the list. Next, each functional
            // carrier at sea gets its proportion of the survivors, based on its functional share
            // of the totals recorded at allocation. Last, any remainder is topped up into carriers
            // with free space.
            if (sqdList == null)
                return;

            //needed for return of unused squadrons to CBA units
            uint totalAF, totalDB, totalTB;
                
            // These are the totals stored by AllocateCarrierSquadronsForSide or
            // SumUpCarrierSquadrons. If neither ran for this side, the fields hold whatever they
            // last held.
            if (side == sides.Allies)
            {
                totalAF = numAlliedCBAF;
                totalDB = numAlliedCBADB;
                totalTB = numAlliedCBATB;
            }
            else
            {
                totalAF = numJapaneseCBAF;
                totalDB = numJapaneseCBADB;
                totalTB = numJapaneseCBATB;
            }

            uint availAF = 0, availDB = 0, availTB = 0;
 
            // -1- gather available (unused) aircraft from returning squadrons
            foreach (AirSquadron sqd in sqdList)
            {
                if (sqd._type == AirSquadron.type.CarrierFighter)
                    availAF += sqd._numPlanes;
                else if (sqd._type == AirSquadron.type.DiveBomber)
                    availDB += sqd._numPlanes;
                else if (sqd._type == AirSquadron.type.TorpedoBomber)
                    availTB += sqd._numPlanes;
                
            }
            
            // Outer list holds squadrons (clear it, it's already summed up)
            sqdList.Clear();

            uint remAF = availAF, remDB = availDB, remTB = availTB;

            if (shipList != null)
            {

                // split the remaining aircraft types back among individual carriers
                // Carriers in port launched nothing, so they keep their own planes.
                foreach (Ship ship in shipList)
                {
                    // Carriers in port are skipped here. Non-functional carriers at sea have all
                    // three counts set to zero.
                    if (ship.IsCarrier && !ship.IsInPort)
                    {
                        if (ship.IsFunctionalCarrier)
                        {
                            //calc # of each type to return
                            double pct;
                            uint planes;

                            // Example: two carriers with 12 and 6 functional fighters give totalAF
                            // 18. If 12 fighters survive, the first gets min(12, 12 * 12/18) = 8
                            // and the second min(4, 12 * 6/18) = 4. The cast truncates, and the
                            // Math.Min cap stops a ship from taking more than remains.
                            if (totalAF > 0)
                                pct = (double)ship.NumFunctionalFighters / totalAF;
                            else
                                pct = 0;
                            planes = Math.Min(remAF, (uint)(availAF * pct));
                            ship.NumFighters = planes;
                            remAF -= planes;

                            if (totalDB > 0)
                                pct = (double)ship.NumFunctionalDiveBombers / totalDB;
                            else
                                pct = 0;
                            planes = Math.Min(remDB, (uint)(availDB * pct));
                            ship.NumDiveBombers = planes;
                            remDB -= planes;

                            if (totalTB > 0)
                                pct = (double)ship.NumFunctionalTorpBombers / totalTB;
                            else
                                pct = 0;
                            planes = Math.Min(remTB, (uint)(availTB * pct));
                            ship.NumTorpBombers = planes;
                            remTB -= planes;
                        }
                        else
                        {
                            // non-functional carriers have no complement
                            ship.NumFighters = 0;
                            ship.NumDiveBombers = 0;
                            ship.NumTorpBombers = 0;
                        }
                    }

                }
                // Planes lost to truncation go to any carrier that isn't sunk, including ones in
                // port. Each type is capped by MaxAircraft minus NumAircraft. Whatever still
                // remains after this pass is not stored anywhere.
                if (remAF > 0 || remDB > 0 || remTB > 0)
                {
                    foreach (Ship ship in shipList)
                    {
                        if (ship.IsCarrier && !ship.IsSunk)
                        {
                            uint planes;
                            planes = Math.Min(remAF, ship.MaxAircraft - ship.NumAircraft);
                            ship.NumFighters += planes;
                            remAF -= planes;
                            planes = Math.Min(remDB, ship.MaxAircraft - ship.NumAircraft);
                            ship.NumDiveBombers += planes;
                            remDB -= planes;
                            planes = Math.Min(remTB, ship.MaxAircraft - ship.NumAircraft);
                            ship.NumTorpBombers += planes;
                            remTB -= planes;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sums _numPlanes over the list. A null list gives 0.
        /// </summary>
        private uint CalcNumPlanesInListOfLBASquadrons(IList<AirSquadron> squadronList)
        {
            uint numPlanes = 0;
            //LBA squadrons that enter the panel as base defenders are only in
            //the base, not return to base, so no need to check them
            //all become the remainder
            if (squadronList != null)
                foreach (AirSquadron eachSqd in squadronList)
                    numPlanes += eachSqd._numPlanes;

            return numPlanes;
        }
        /// <summary>
        /// Only the location owner's land-based list is summed into Airplanes and then cleared; the
        /// other side's list is left as it is. Carrier planes are returned only while CBAInAir is
        /// set, and the flag is cleared afterwards, so a repeated call doesn't hand them back
        /// twice.
        /// </summary>
        public void ReturnSquadrons()
        {
            uint remaining = 0;

            if (_location.side == sides.Japan)
            {
                remaining = CalcNumPlanesInListOfLBASquadrons(_location.JapaneseLBASquadronsPresent);
                _location.JapaneseLBASquadronsPresent.Clear();
            }
            else
            {
                remaining = CalcNumPlanesInListOfLBASquadrons(_location.AlliedLBASquadronsPresent);
                _location.AlliedLBASquadronsPresent.Clear();
            }
            _location.Airplanes = remaining;
            if (_location.CBAInAir)
            {
                ReturnCarrierSquadrons(sides.Allies, _location.AlliedCarrierSquadrons,
                    _AlliedShips);
                ReturnCarrierSquadrons(sides.Japan, _location.JapaneseCarrierSquadrons,
                    _JapaneseShips);
                _location.CBAInAir = false;

            }
        }

        //////
        // BUTTON HANDLING
        /////

        protected override void HandleLaunchButton()
        {
            // some way to let the airstrike know it's over
            bForceMarkComplete = true;

            // Launch first marks the strike complete, then either withdraws, when withdrawal is
            // forced, or closes range.
            if (PlayerMustWithdraw)
                HandleWithdraw();
            else
                HandleCloseRange();
        }
        protected override void HandleCloseRange()
        {
            base.HandleCloseRange();
        }
        protected override void HandleHoldRange()
        {
            base.HandleHoldRange();
        }
        protected override void HandleWithdraw()
        {
            base.HandleWithdraw();
        }
        //////
        // INPUT EVENT HANDLER
        /////
        public override void OnCommand(Point mousePt, WPP.CommandID CommandID, Element eSubject, Element eObject)
        {
            // Each of the four range commands calls OnMenuOut before its handler. SelectShip and
            // SelectSquadron are consumed here without action, so they never reach the base
            // OnCommand. All other commands go to the base class.
            switch (CommandID)
            {
            case WPP.CommandID.Launch:
                OnMenuOut();
                HandleLaunchButton();
                break;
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
            case WPP.CommandID.SelectShip:
                break;
            case WPP.CommandID.SelectSquadron:
                break;
            default:
                base.OnCommand(mousePt, CommandID, eSubject, eObject);
                break;
            }
        }
    }
}
