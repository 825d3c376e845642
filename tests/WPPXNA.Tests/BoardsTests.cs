/*
 * Tests board and grid rules without drawing anything. BattleBoard turns the player's command into
 * an action decision and advances the steps. SurfaceActionBoard sorts ships into line and screen
 * and moves them between the two. ShipGrid5x3 clamps its scrolling, AirStrikePanel returns carrier
 * planes, and AircraftGrid decides which squadrons a strike box accepts. Helpers build bare ships
 * and locations, and TestGrid exposes the grid's protected scroll position.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using WPPXNA.Elements;
using WPPXNA.Engine;
using WPPXNA.Engine.Resolution;
using Xunit;

namespace WPPXNA.Tests
{
    /// <summary>
    /// Rules of the battle boards and grids, run on boards that were never drawn: the app is an
    /// unconstructed WPP (no window, sound off) with only PlayAs set.
    /// </summary>
    public class BoardsTests
    {
        static WPP App(sides playAs)
        {
            // GetUninitializedObject skips the WPP constructor entirely, so every field but PlayAs
            // keeps its default zero or null. Any tested path that reached other app state would
            // therefore meet nulls.
            WPP app = (WPP)RuntimeHelpers.GetUninitializedObject(typeof(WPP));
            app.PlayAs = playAs;
            return app;
        }

        static Ship NewShip(string name, Ship.type t, sides side)
        {
            Ship s = new Ship();
            s.name = name;
            s.Type = t;
            s.side = side;
            return s;
        }

        /// <summary>
        /// Every test location is named Rabaul; only its side differs.
        /// </summary>
        static Location NewLocation(sides side)
        {
            Location loc = new Location();
            loc.name = "Rabaul";
            loc.side = side;
            return loc;
        }

        /// <summary>
        /// Passes a null app to the grid and exposes _scrollPos, counted in columns, for the
        /// asserts.
        /// </summary>
        class TestGrid : ShipGrid5x3
        {
            public TestGrid() : base(null)
            {
            }

            public int ScrollPos { get { return _scrollPos; } }
        }

        [Fact]
        public void PlayerDecisionEndsTheAirBattleStepAndQueuesItsFollowers()
        {
            WPP app = App(sides.Allies);
            GameNode gn = new GameNode();
            gn.theApp = app;
            // With the player on the Allied side, the Japanese base makes the player the attacker,
            // so only the attacker's options and decision matter.
            Location loc = NewLocation(sides.Japan);      // the player attacks a Japanese base
            loc.AttackerActionOptions = Location.ActionOptions.hold;
            BattleBoard board = new BattleBoard(app);
            board.location = loc;
            ResolveASPBattle step = new ResolveASPBattle(gn, loc, 1);
            board.InvokingStep = step;

            board.OnCommand(Point.Zero, WPP.CommandID.HoldRange, null, null);

            // Only the attacker's decision is set; the defender's stays none.
            Assert.Equal(Location.ActionDecision.hold, loc.AttackerActionDecision);
            Assert.Equal(Location.ActionDecision.none, loc.DefenderActionDecision);
            // The step is marked complete and the board drops its reference to it.
            Assert.True(step.IsComplete);
            Assert.Null(board.InvokingStep);
            // AIPlanASP was pushed last, so it runs first; the wrap step follows it.
            Assert.IsType<AIPlanASP>(gn.CurStep);
            Assert.IsType<ResolveWrapASP>(gn.PeekNextStep());
        }

        [Fact]
        public void LaunchWithoutChoiceClosesOrWithdrawsWhenForced()
        {
            WPP app = App(sides.Japan);
            // A Japanese player at a Japanese base is the defender. Launch with no earlier choice
            // records close.
            Location loc = NewLocation(sides.Japan);      // the player defends
            BattleBoard board = new BattleBoard(app);
            board.location = loc;
            board.OnCommand(Point.Zero, WPP.CommandID.Launch, null, null);
            Assert.Equal(Location.ActionDecision.close, loc.DefenderActionDecision);

            // Once withdrawing is forced, the same Launch records withdraw instead.
            loc.DefenderActionOptions = Location.ActionOptions.mustWithdraw;
            Assert.True(board.PlayerMustWithdraw);
            board.OnCommand(Point.Zero, WPP.CommandID.Launch, null, null);
            Assert.Equal(Location.ActionDecision.withdraw, loc.DefenderActionDecision);
        }

        [Fact]
        public void SurfaceBoardSplitsLineAndScreenAndEngagesScreenedShips()
        {
            WPP app = App(sides.Allies);
            // The player is Allied and the base Japanese, so the Allied ships fill the attacker
            // lists and the Japanese ships fill the defender lists.
            Location loc = NewLocation(sides.Japan);
            SurfaceActionBoard sab = new SurfaceActionBoard(app);
            sab.location = loc;
            Ship bb = NewShip("Kongo", Ship.type.BB, sides.Japan);
            Ship cv = NewShip("Akagi", Ship.type.CV, sides.Japan);
            Ship ca = NewShip("Houston", Ship.type.CA, sides.Allies);
            Ship ak = NewShip("AK 1", Ship.type.AK, sides.Allies);
            sab._JapaneseShips = new List<Ship>(new Ship[] { bb, cv });
            sab._AlliedShips = new List<Ship>(new Ship[] { ca, ak });

            sab.UpdateShipGrids();

            // The player (Allies) attacks, so the Japanese defenders are on top.
            Assert.Equal(new[] { bb }, sab.TopLineGroup);
            // BB and CA go to the lines and CV and AK to the screens, as the line-of-battle type
            // test decides.
            Assert.Equal(new[] { ca }, sab.BottomLineGroup);
            Assert.Equal(new[] { cv }, sab.defenderScreen);
            Assert.Equal(new[] { ak }, sab.attackerScreen);

            // True means the top side, here the Japanese defenders. The carrier is afloat, so it
            // moves from screen to line.
            sab.EngageScreenedShip(true);
            Assert.Contains(cv, sab.TopLineGroup);
            Assert.Empty(sab.defenderScreen);

            // A ship that left the battle drops out of the lists at the next refresh.
            sab._AlliedShips.Remove(ca);
            sab.UpdateShipGrids();
            // SyncLines drops the Houston because it is no longer in _AlliedShips.
            Assert.Empty(sab.BottomLineGroup);
        }

        [Fact]
        public void ScrollShipIntoViewMovesJustFarEnough()
        {
            TestGrid grid = new TestGrid();     // 5 columns of 2 ships, scrolling sideways
            List<Ship> ships = new List<Ship>();
            // 13 ships in columns of 2 make 7 columns, 0 to 6; ship i sits in column i / 2.
            for (int i = 0; i < 13; i++)
            {
                ships.Add(NewShip("S" + i, Ship.type.CA, sides.Allies));
            }

            grid.ShipList = ships;

            // Column 6 becomes the last of 5 visible columns, so the first visible column is 6 − 4
            // = 2.
            grid.ScrollShipIntoView(ships[12]);             // column 6 of 7
            Assert.Equal(2, grid.ScrollPos);
            // Columns 2 to 6 are visible and column 2 is among them, so the grid does not scroll.
            grid.ScrollShipIntoView(ships[5]);              // column 2 is still visible
            Assert.Equal(2, grid.ScrollPos);
            grid.ScrollShipIntoView(ships[1]);
            Assert.Equal(0, grid.ScrollPos);

            // Scrolling left stops at 0.
            grid.OnCommand(Point.Zero, WPP.CommandID.ScrollLeft, null, null);
            Assert.Equal(0, grid.ScrollPos);
            for (int i = 0; i < 5; i++)
            {
                grid.OnCommand(Point.Zero, WPP.CommandID.ScrollRight, null, null);
            }

            // Five steps right stop at 2, which is 7 columns minus 5 visible.
            Assert.Equal(2, grid.ScrollPos);
        }

        [Fact]
        public void CarrierPlanesGoBackToTheCarriersAtSeaOnly()
        {
            // Enterprise is at sea; Saratoga is in port at the base. One Allied carrier squadron
            // of 8 fighters waits at the location.
            Location loc = NewLocation(sides.Allies);
            Ship atSea = NewShip("Enterprise", Ship.type.CV, sides.Allies);
            atSea.NumFighters = 10;
            Ship inPort = NewShip("Saratoga", Ship.type.CV, sides.Allies);
            inPort.NumFighters = 20;
            ((ICollection<Ship>)loc.ShipsInPort).Add(inPort);
            AirSquadron sqd = new AirSquadron();
            sqd._type = AirSquadron.type.CarrierFighter;
            sqd._numPlanes = 8;
            loc.AlliedCarrierSquadrons.Add(sqd);
            AirStrikePanel asp = new AirStrikePanel(App(sides.Allies));
            asp.location = loc;
            asp._AlliedShips = new List<Ship>(new Ship[] { inPort, atSea });
            asp.SumUpCarrierSquadrons();

            // The Japanese side brought no ships.
            asp.ReturnSquadrons();
            // Enterprise ends at the squadron's 8 planes, not 10 + 8, and Saratoga in port keeps
            // its 20.
            Assert.Equal(8u, atSea.NumFighters);
            Assert.Equal(20u, inPort.NumFighters);
            // The returned squadrons leave the location's list.
            Assert.Empty(loc.AlliedCarrierSquadrons);
        }

        [Fact]
        public void StrikeBoxTakesOnlyOwnSquadronsInRangeAndClaimsThem()
        {
            // Both boxes get a null app and are set to the Allied side; the strike target is 200
            // away.
            AircraftGrid baseBox = new AircraftGrid(null, AircraftGrid.type.Base);
            AircraftGrid strike = new AircraftGrid(null, AircraftGrid.type.Strike);
            baseBox.SetSide(sides.Allies);
            strike.SetSide(sides.Allies);
            strike.RangeToTarget = 200;
            AirSquadron near = new AirSquadron();
            near._maxRange = 150;
            near.side = sides.Allies;
            AirSquadron far = new AirSquadron();
            far._maxRange = 200;
            far.side = sides.Allies;
            AirSquadron enemy = new AirSquadron();
            enemy._maxRange = 900;
            enemy.side = sides.Japan;

            // Setting SquadronList claims each squadron for the box and records the box's type on
            // it.
            baseBox.SquadronList = new List<AirSquadron>(new AirSquadron[] { near, far });
            Assert.Same(baseBox, far._airGrid);
            Assert.Equal(AircraftGrid.type.Base, far._gridAssignment);

            // Near reaches only 150 of the 200 needed. Far reaches exactly 200 and is accepted.
            // The Japanese squadron is refused despite its 900 range.
            Assert.False(strike.IsSquadronAllowed(near));
            Assert.True(strike.IsSquadronAllowed(far));
            Assert.False(strike.IsSquadronAllowed(enemy));
            // The base box takes its own side's squadron whatever the range.
            Assert.True(baseBox.IsSquadronAllowed(near));

            // A move is a remove followed by an add. The add re-claims the squadron and stores the
            // strike box's 200 range as its strike range.
            baseBox.RemoveSquadron(far);
            strike.AddSquadron(far);
            Assert.Equal(new[] { near }, baseBox.SquadronList);
            Assert.Equal(new[] { far }, strike.SquadronList);
            Assert.Same(strike, far._airGrid);
            Assert.Equal(AircraftGrid.type.Strike, far._gridAssignment);
            Assert.Equal(200u, far._strikeRange);
        }
    }
}
