/*
 * Tests the game model on the Japan41 scenario and drives the New Game demo buttons on the running
 * game. ModelTests loads a fresh GameNode for each test through StartScenario, so no test sees
 * another's changes. Its helpers Ships and ChildrenOfType are also used by the resolution and
 * scenario job tests. ScenarioJobTests keeps each theory case in fields, because the fixture's Run
 * accepts only a parameterless method and runs it on the game's thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;
using WPPXNA.Disp;
using WPPXNA.Engine;
using WPPXNA.Elements;
using WPPXNA.Parser;
using Xunit;

namespace WPPXNA.Tests
{
    public class ModelTests
    {
        /// <summary>
        /// Bases that ScenarioJobTests checks after a demo start. Every name must exist in the
        /// scenario, because the result of GetLocationByName is used without a null check.
        /// </summary>
        internal static readonly string[] NamedLocations =
        {
            "Home Islands", "West Coast", "Ceylon", "Brisbane", "Hawaiian Is", "Iwo Jima", "Okinawa", "Aleutian Is",
            "Marianas Is", "Tarawa", "Kwajalein", "Truk", "Palmyra", "Midway", "Rabaul", "Guadalcanal", "Port Moresby",
            "Java", "Hollandia", "Port Darwin", "Formosa", "Luzon", "Leyte", "Borneo", "Singapore"
        };

        /// <summary>
        /// The path WPP.LoadGameFromStream and StartNewLocalGame take for a scenario file: parse,
        /// PostProcess, (scenario: no prep), AssignIDs; then the side is chosen and the game prepared.
        /// </summary>
        internal static GameNode StartScenario(string file, sides playAs)
        {
            // The path is resolved against the test binary's folder, so the scenario files must be
            // copied to Content/Scenarios in the test output.
            string path = Path.Combine(AppContext.BaseDirectory, "Content", "Scenarios", file);
            GameNode gn;
            using (Stream stream = File.OpenRead(path))
            {
                // The cast with "as" gives null when the root element is not a game, and the
                // assertion below turns that into a clear failure before PostProcess is called.
                gn = new TagFactory().Parse(stream) as GameNode;
            }

            Assert.NotNull(gn);
            gn.PostProcess();
            // PostProcess must mark the file as a scenario. The flag is cleared only after IDs are
            // assigned, in the order the summary gives.
            Assert.True(gn._scenarioFile);
            gn.AssignIDsToElmentTree();
            gn._scenarioFile = false;
            gn.PlayingSide = playAs;
            gn._playType = GameNode.PlayType.local;
            // PrepForPlay runs before IniializeLSTs, following the start path named in the
            // summary.
            gn.PrepForPlay();
            gn.IniializeLSTs();
            return gn;
        }

        /// <summary>The ships of both sides, Japan's first.</summary>
        internal static List<Ship> Ships(GameNode gn)
        {
            // Takes only direct children of each OOB that are Ship, so ships held under any other
            // child element are not returned.
            List<Ship> ships = ChildrenOfType<Ship>(gn.GetOOB(sides.Japan));
            ships.AddRange(ChildrenOfType<Ship>(gn.GetOOB(sides.Allies)));
            return ships;
        }

        /// <summary>The children of an element that are of type T, in order.</summary>
        internal static List<T> ChildrenOfType<T>(Element parent) where T : Element
        {
            List<T> found = new List<T>();
            // Looks only one level down and does not recurse into grandchildren.
            foreach (Element e in parent.children)
            {
                // The "as" cast yields null for elements of other types, and those are skipped.
                // The order of the parent's children is kept.
                T t = e as T;
                if (null != t)
                {
                    found.Add(t);
                }
            }
            return found;
        }

        /// <summary>
        /// Checks each victory rule alone: each change is undone before the next one is tried. The
        /// rules are oil at zero, loss of the Home Islands, a bombing score equal to
        /// _BombingScoreNeeded, and reaching MaxTurnNumber.
        /// </summary>
        [Fact]
        public void VictoryCheck()
        {
            GameNode gn = StartScenario("Japan41.xml", sides.Japan);
            Assert.Equal(sides.None, gn.CheckForVictory());
            // An empty oil reserve gives the Allies the win.
            gn.OilScore = 0;
            Assert.Equal(sides.Allies, gn.CheckForVictory());
            // Puts a nonzero reserve back, so that only the loss of the Home Islands decides the
            // next check.
            gn.OilScore = 10;
            gn.GetLocationList().GetLocationByName("Home Islands").side = sides.Allies;
            Assert.Equal(sides.Allies, gn.CheckForVictory());
            gn.GetLocationList().GetLocationByName("Home Islands").side = sides.Japan;
            gn.StrategicBombingScore = gn._BombingScoreNeeded;
            Assert.Equal(sides.Allies, gn.CheckForVictory());
            gn.StrategicBombingScore = 0;
            // When no other rule is met, lasting to the last turn is a Japanese win.
            gn.turn = gn.MaxTurnNumber;
            Assert.Equal(sides.Japan, gn.CheckForVictory());
        }

        [Fact]
        public void ScoresFollowControlOfOilSeaLaneAndBomberBases()
        {
            GameNode gn = StartScenario("Japan41.xml", sides.Japan);
            LocationList ll = gn.GetLocationList();
            // December 1941: Japan holds no oil base, so the reserve only burns
            Assert.Equal(-1, gn.OilSupplyChange(false));
            // One update applies the -1 change, and the reserve then reads 23.
            gn.UpdateScores();
            Assert.Equal(23u, gn.OilScore);
            Assert.True(gn.AreSeaLanesOpen(false));
            Assert.Equal(0u, gn.SeaLanesScore);
            // Japan takes the oil: Borneo, Java, Singapore add 3; Allied Luzon, Port Darwin and Ceylon interdict 3
            foreach (string n in new[] { "Borneo", "Java", "Singapore" })
            {
                ll.GetLocationByName(n).side = sides.Japan;
            }

            // The net change stays the same: plus 3 from the three oil bases, minus 3 interdicted,
            // minus 1 burned, which is -1.
            Assert.Equal(-1, gn.OilSupplyChange(false));
            ll.GetLocationByName("Luzon").side = sides.Japan;
            // Taking Luzon removes one interdictor: 3 - 2 - 1 = 0.
            Assert.Equal(0, gn.OilSupplyChange(false));
            // a planned Allied invasion of Java counts as lost in the planned view only
            ll.GetLocationByName("Java").InvasionTarget = 1;
            // The planned view counts Java as lost to the planned invasion: 2 - 2 - 1 = -1. The
            // unplanned view is left at 0.
            Assert.Equal(-1, gn.OilSupplyChange(true));
            // Japan cuts the sea lanes
            ll.GetLocationByName("Fiji").side = sides.Japan;
            Assert.False(gn.AreSeaLanesOpen(false));
            // Each update made while the lanes are closed adds one, so two updates take
            // SeaLanesScore from 0 to 2. OilScore stays at 23 because the unplanned change is now
            // 0.
            gn.UpdateScores();
            gn.UpdateScores();
            Assert.Equal(2u, gn.SeaLanesScore);
            Assert.Equal(23u, gn.OilScore);
            // B-29 bases count only from turn 24
            ll.GetLocationByName("Marianas Is").side = sides.Allies;
            Assert.Equal(0u, gn.CurrentBomberBases(false));
            gn.turn = 24;
            // The Allied Marianas count as a bomber base only once the turn is set to 24.
            Assert.Equal(1u, gn.CurrentBomberBases(false));
            gn.UpdateScores();
            // One update with one bomber base raises the bombing score to 1.
            Assert.Equal(1u, gn.StrategicBombingScore);
        }

        [Fact]
        public void NewShipsJoinTheReinforcementsAndANewTaskForceGetsAFreeName()
        {
            GameNode gn = StartScenario("Japan41.xml", sides.Japan);
            OOB allied = gn.GetOOB(sides.Allies);
            // Both AddAK(3) and AddEmergencyLST(..., 3) file their ships under turn 3 of
            // reinforcementsByTurn, which holds untyped lists and is cast to IList<Ship> below.
            allied.AddAK(3);
            allied.AddEmergencyLST("", 3);
            List<Ship> turn3 = new List<Ship>();
            foreach (Ship s in (IList<Ship>)gn.reinforcementsByTurn[3])
            {
                turn3.Add(s);
            }

            bool bAK = false;
            bool bLST = false;
            List<uint> ids = new List<uint>();
            foreach (Ship s in turn3)
            {
                // The new AK must be Allied and must have been given a nonzero ID. The emergency
                // LST must carry 100 troops.
                bAK |= s.Type == Ship.type.AK && s.side == sides.Allies && s.ID > 0;
                bLST |= s.Type == Ship.type.LST && s.TroopStrength == 100;
                if (!ids.Contains(s.ID))
                {
                    ids.Add(s.ID);
                }
            }
            Assert.True(bAK);
            Assert.True(bLST);
            // The count of distinct IDs equals the count of ships, so no two turn-3 reinforcements
            // share an ID.
            Assert.Equal(turn3.Count, ids.Count);
            TaskForce tf = allied.CreateTF(gn.GetLocationList().GetLocationByName("Hawaiian Is"), null);
            // The task force just created must not reuse the name of any other Allied task force.
            foreach (TaskForce t in allied.taskForces)
            {
                if (t != tf)
                {
                    Assert.NotEqual(tf.name, t.name);
                }
            }
        }

        [Fact]
        public void PortsRepairShipsAndThemselves()
        {
            GameNode gn = StartScenario("Japan41.xml", sides.Japan);
            Location pearl = gn.GetLocationList().GetLocationByName("Hawaiian Is");
            Ship arizona = MapBoardJobTests.InPort(pearl, "Arizona");
            Ship sunk = null;
            // The first ship in port other than Arizona is the one that is sunk.
            foreach (Ship s in (IList<Ship>)pearl.ShipsInPort)
            {
                if (s != arizona)
                {
                    sunk = s;
                    break;
                }
            }
            uint max = pearl.PortValue;                      // 80: a month mends 80/200 of the capacity
            arizona.ApplyDamage(arizona.DamageCapacity / 2);
            sunk.ApplyDamage(sunk.DamageCapacity);
            pearl.RepairShipsInPort();
            // Repair removes DamageCapacity * PortValue / 200 from the damage. For example, a
            // capacity of 100 with a port value of 80 goes from 50 damage to 50 - 40 = 10.
            Assert.Equal(arizona.DamageCapacity / 2 - arizona.DamageCapacity * max / 200, arizona.Damage);
            Assert.Equal(0.9, arizona.CombatEfficiency, 3);
            // A ship given its full damage capacity is still sunk after the port's repairs.
            Assert.True(sunk.IsSunk);
            pearl.TakeBombardment(300);
            // A bombardment of 300 lowers the port value by 30, for example from 80 to 50.
            Assert.Equal(max - 30, pearl.PortValue);
            pearl.RepairPort(gn);
            // One repair gives back 8 points of port value, for example from 50 to 58.
            Assert.Equal(max - 22, pearl.PortValue);
            for (int i = 0; i < 10; i++)
            {
                pearl.RepairPort(gn);
            }

            // Ten more repairs would pass the original value, yet the port ends exactly at max, so
            // repair stops there.
            Assert.Equal(max, pearl.PortValue);
        }

        [Fact]
        public void AttackersAndDefendersAtABaseDuringAnAction()
        {
            GameNode gn = StartScenario("Japan41.xml", sides.Japan);
            Location pearl = gn.GetLocationList().GetLocationByName("Hawaiian Is");
            TaskForce kido = null;
            foreach (TaskForce t in gn.GetOOB(sides.Japan).taskForces)
            {
                if (t.name == "Kido Butai")
                {
                    kido = t;
                    break;
                }
            }
            pearl.AddTFToArrivalsForDay(kido, 2);
            // Kido Butai arrives on day 2, and that day becomes the base's first day of action.
            Assert.Equal(2u, pearl.DayOfFirstAction);
            Assert.True(pearl.HasActionThisTurn());
            pearl.AddArrivals(1);
            // Day 1 brings no Japanese arrivals, so no attackers are present yet.
            Assert.Equal(Location.ForcesPresent.none, pearl.AttackerForcesPresent());
            // TF 8 is based at Pearl with no other orders: it defends
            Assert.Equal(Location.ForcesPresent.CBA, pearl.DefenderForcesPresent());
            pearl.AddArrivals(2);
            // Day 2's arrivals bring Kido Butai, and the attackers now show carrier air.
            Assert.Equal(Location.ForcesPresent.CBA, pearl.AttackerForcesPresent());
            Assert.True(pearl.Odds(sides.Japan) > 1.0);
            // the attackers close from 400 nm: one day's move brings them within strike range
            pearl.AttackerActionDecision = Location.ActionDecision.close;
            pearl.UpdateDistanceOfAction();
            Assert.Equal(200u, pearl.ProjectedDistanceOfActionFromBase);
            // After this second call the attackers stand at the 200 nm that the first call
            // projected.
            pearl.UpdateDistanceOfAction();
            Assert.Equal(200u, pearl.CurrentDistanceOfAttackers);
            // The round records Japan as NewSide, while side stays Allied, so this call only marks
            // the transfer.
            pearl.ChangeSidesAfterRound();
            Assert.Equal(sides.Allies, pearl.side);
            Assert.Equal(sides.Japan, pearl.NewSide);
            // Once every remaining arrival is added, no Japanese ships are present and the base
            // reports no action this turn.
            pearl.AddAllRemainingArrivals();
            Assert.Empty(pearl.JapaneseShipsPresent);
            Assert.False(pearl.HasActionThisTurn());
        }
    }

    /// <summary>The New Game menu's two demo buttons, on the started game (run under Xvfb).</summary>
    [Collection("WPP game")]
    public class ScenarioJobTests
    {
        /// <summary>
        /// The "WPP game" collection shares one started game with the other job tests, and xUnit
        /// runs a collection's tests one at a time.
        /// </summary>
        readonly GameFixture _fixture;
        // the theory's case, for the run on the game's thread
        string _button;
        sides _playAs;
        uint _turn;
        string _message;

        public ScenarioJobTests(GameFixture fixture)
        {
            _fixture = fixture;
        }

        [Theory]
        [InlineData("playJapanButton", sides.Japan, 1u, "Commanding Imperial Japan")]
        [InlineData("playAlliesButton", sides.Allies, 9u, "Commanding Allied Forces")]
        public void DemoButtonStartsItsScenarioOnTheMapBoard(string button, sides playAs, uint turn, string message)
        {
            // Theory arguments go into fields because the callback given to Run takes no
            // arguments.
            _button = button;
            _playAs = playAs;
            _turn = turn;
            _message = message;
            _fixture.Run(DemoButtonStartsItsScenarioOnTheMapBoardOnGameThread);
        }

        void DemoButtonStartsItsScenarioOnTheMapBoardOnGameThread()
        {
            WPP app = _fixture.Game;
            State splash = MainMenuJobTests.SplashWithMainMenu(app);
            // Clicks New Game first, then the demo button it shows, each at the center of the
            // button's screen rectangle.
            foreach (string b in new[] { "newGameButton", _button })
            {
                DisplayTests.Click(splash, MainMenuJobTests.Field<DispButton>(MainMenuJobTests.Top(splash), b).ScreenRect.Center);
            }

            MapBoard map = Assert.IsType<MapBoard>(app.CurrentState());
            // One draw with an empty GameTime checks that the new map board can render.
            map.Draw(new GameTime());
            GameNode gn = app.ActiveGame;
            Assert.Equal(_playAs, gn.PlayingSide);
            // The Japan demo starts on turn 1, and the Allied demo starts on turn 9.
            Assert.Equal(_turn, gn.turn);
            Assert.NotNull(gn._stratAI);
            AutoFadeMessage begin = MainMenuJobTests.Field<AutoFadeMessage>(map, "StartOfTurnMsg");
            // The opening message is read from private fields through reflection.
            Assert.Contains(_message, MainMenuJobTests.Field<List<string>>(begin, "_messages"));
            LocationList ll = gn.GetLocationList();
            foreach (string name in ModelTests.NamedLocations)
            {
                Location loc = ll.GetLocationByName(name);
                // Each named base must carry its own name on the map, an owner, at least one
                // connected base, and a positive port value.
                Assert.Equal(name, loc.MapTextNode.Text);
                Assert.NotEqual(sides.None, loc.side);
                Assert.NotEmpty(loc.ConnectedBases);
                Assert.True(loc.PortValue > 0);
            }
            foreach (sides s in new[] { sides.Japan, sides.Allies })
            {
                OOB oob = gn.GetOOB(s);
                Assert.NotEmpty(oob.taskForces);
                foreach (TaskForce tf in oob.taskForces)
                {
                    // Every task force must have ships, and the task-force marker at its location
                    // must be visible.
                    Assert.True(tf.NumShips > 0 && tf.location.TFDisplay.IsVisible);
                }
                List<Ship.type> types = new List<Ship.type>();
                bool bInPort = false;
                foreach (Ship sh in ModelTests.ChildrenOfType<Ship>(oob))
                {
                    types.Add(sh.Type);
                    bInPort |= sh.IsInPort;
                }
                // Every value of Ship.type must appear among each side's ships, and at least one
                // ship must be in port.
                foreach (Ship.type t in Enum.GetValues(typeof(Ship.type)))
                {
                    Assert.Contains(t, types);
                }
                Assert.True(bInPort);
                bool bPlanes = false;
                foreach (Location l in ll)
                {
                    // At least one base owned by the side must hold aircraft.
                    bPlanes |= l.Airplanes > 0 && l.side == s;
                }
                Assert.True(bPlanes);
            }
            // every ship that has arrived sits in a port or a task force; later ones wait for their turn
            foreach (Ship ship in ModelTests.Ships(gn))
            {
                // Every ship has a group, even one that is still waiting as a reinforcement.
                Assert.NotNull(ship.currentGroup);
                if (ship.Arrives > gn.turn)
                {
                    Assert.Contains(ship, (IList<Ship>)gn.reinforcementsByTurn[ship.Arrives]);
                }
                else
                {
                    Assert.NotNull(ship.currentGroup.location);
                }
            }
            Assert.True(gn.IJNControlVectorSequenceNum > 0 && gn.IJNControlRect.Width > 0);
        }

        [Fact]
        public void FileWhoseRootIsNotAGameLoadsNoGame()
        {
            _fixture.Run(FileWhoseRootIsNotAGameLoadsNoGameOnGameThread);
        }

        void FileWhoseRootIsNotAGameLoadsNoGameOnGameThread()
        {
            // a settings file opened as a game
            Assert.Null(_fixture.Game.LoadGameFromStream(new MemoryStream(Encoding.UTF8.GetBytes("<UserSettings/>"))));
        }
    }
}
