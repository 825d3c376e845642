/*
 * Unit tests for ship damage, ship sorting, task force movement and missions, and air squadron
 * losses, each run against a small scenario parsed from an inline XML string. Every test that
 * needs a map calls LoadGame for a fresh game, so changes a test makes to locations or task forces
 * do not carry into other tests. Helpers look up locations by name, build paths from those
 * lookups, and create loose ships that belong to no group.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using WPPXNA.AI.AStar;
using WPPXNA.Elements;
using WPPXNA.Engine.Resolution;
using WPPXNA.Parser;
using Xunit;

namespace WPPXNA.Tests
{
    public class UnitsTests
    {
        // Pearl (major, Allied) - Midway (Allied, 1135 nm) - Wake (Japanese, 1200 nm) - Truk (Japanese, 2500 nm)
        private const string Scenario =
            "<game name='t' turn='3' MaxTurnNumber='10'>" +
            "<locationlist>" +
            "<location name='Pearl' side='Allies' PortValue='100' IsMajorBase='true' MapPoint='1,1'/>" +
            "<location name='Midway' side='Allies' PortValue='20' MapPoint='2,2'/>" +
            "<location name='Wake' side='Japan' PortValue='20' MapPoint='3,3'/>" +
            "<location name='Truk' side='Japan' PortValue='60' MapPoint='4,4'/>" +
            "</locationlist>" +
            "<routelist><route from='Pearl' to='Midway' distance='1135'/><route from='Midway' to='Wake' distance='1200'/>" +
            "<route from='Wake' to='Truk' distance='2500'/></routelist>" +
            "<navalgun name='8in' rof='2' damage='6' penat5k='8' penat15k='6' penat25k='4'/>" +
            "<oob side='Allies'>" +
            "<ship name='Enterprise' type='CV' nationality='USN' port='Pearl' fighters='27' divebombers='36' torpbombers='18'/>" +
            "<ship name='Northampton' type='CA' nationality='USN' port='Pearl' speed='32' maingun='8in' mainguns='9'/>" +
            "<ship name='Tanker' type='AK' nationality='USN' port='Pearl' speed='12'/>" +
            "<taskforce name='TF 8' side='Allies' location='Pearl' ships='Enterprise;Northampton'/>" +
            "</oob>" +
            "</game>";

        private static GameNode LoadGame()
        {
            // The scenario string is parsed from UTF-8 bytes, and its root is cast to GameNode
            // before PostProcess and ID assignment run on it.
            GameNode game = new TagFactory().Parse(new MemoryStream(Encoding.UTF8.GetBytes(Scenario))) as GameNode;
            game.PostProcess();
            game.AssignIDsToElmentTree();
            return game;
        }

        private static Location Loc(GameNode g, string name)
        {
            return g.GetLocationList().GetLocationByName(name);
        }

        /// <summary>
        /// The path keeps the order of the names given, so the first name is the starting point and
        /// the last name is the end.
        /// </summary>
        private static List<IPathable> PathOf(GameNode g, params string[] names)
        {
            List<IPathable> path = new List<IPathable>();
            foreach (string n in names)
            {
                path.Add(Loc(g, n));
            }

            return path;
        }

        /// <summary>
        /// The ship gets only a type attribute and belongs to no task force, so values such as
        /// speed and capacity come from its type alone.
        /// </summary>
        private static Ship MakeShip(string type)
        {
            Ship s = new Ship();
            s.SetAttribute("type", type);
            return s;
        }

        [Fact]
        public void DamageCripplesThenPendingDamageSinks()
        {
            Ship ca = MakeShip("CA");
            uint cap = ca.DamageCapacity;
            // Damage of 60% of capacity is expected to cripple the cruiser and cut its functional
            // speed below its maximum.
            ca.ApplyDamage(cap * 6 / 10);
            Assert.True(ca.IsCrippled);
            Assert.True(ca.FunctionalSpeed < ca.MaxSpeed);
            // Pending damage equal to the full capacity marks the ship WillBeSunk, but IsSunk
            // stays false until ApplyAllPendingDamage runs.
            ca.AddPendingDamage(cap);
            Assert.False(ca.IsSunk);
            Assert.True(ca.WillBeSunk);
            ca.ApplyAllPendingDamage();
            // Once sunk, the ship is no longer counted as crippled, and its damage, target weight
            // and gun values are expected at their limits.
            Assert.True(ca.IsSunk);
            Assert.False(ca.IsCrippled);
            Assert.Equal(1.0, ca.DamagePct);
            Assert.Equal(0u, ca.SurfaceTargetWeight);
            Assert.Equal(0u, ca.FunctionalMainGuns);
        }

        [Fact]
        public void SortedShipListOrdersByTypeAndLeavesGroupsAlone()
        {
            GameNode g = LoadGame();
            TaskForce tf = g.GetOOB(sides.Allies).taskForces[0];
            SortedShipList list = new SortedShipList();
            IList<Ship> ships = list;
            Ship ak = MakeShip("AK");
            Ship ca = MakeShip("CA");
            Ship cv2 = MakeShip("CV");
            // The ships are added as AK, Enterprise (CV), Northampton (CA), CA, CV. The expected
            // order groups them by type, and Enterprise stays ahead of the later CV, so ships of
            // equal type keep the order they were added in.
            ships.Add(ak);
            foreach (Ship s in tf)
            {
                ships.Add(s);
            }

            ships.Add(ca);
            ships.Add(cv2);
            List<string> types = new List<string>();
            foreach (Ship s in list)
            {
                types.Add(s.Type.ToString());
            }
            Assert.Equal(new[] { "CV", "CV", "CA", "CA", "AK" }, types);
            Assert.Equal("Enterprise", list[0].name);
            // The list holds five ships, and reading index 9 is expected to return null, not to
            // throw.
            Assert.Null(list[9]);
            Assert.Equal(2u, list.NumCarriers);
            // Adding ships to the sorted list must not change their group, so each task force ship
            // still points at its task force.
            foreach (Ship s in tf)
            {
                Assert.Same(tf, s.currentGroup);
            }
        }

        [Fact]
        public void TaskForceMovesAtItsSlowestShipsSpeed()
        {
            GameNode g = LoadGame();
            TaskForce tf = g.GetOOB(sides.Allies).taskForces[0];
            // Northampton has speed 32, and 32 is the cruise speed the test expects for the task
            // force. For the 1135 nm Pearl–Midway leg it expects 2 days.
            Assert.Equal(32u, tf.CruiseSpeed());
            Assert.Equal(2u, tf.DaysToTravelDistance(1135));
            Ship ca = null;
            foreach (Ship s in tf)
            {
                if (s.Type == Ship.type.CA)
                {
                    ca = s;
                }
            }

            // 9 main guns × rof 2 × damage 6 from the 8in gun gives the expected 108.
            Assert.Equal(108.0, ca.SurfaceCombatValue);
            ca.ApplyDamage(ca.DamageCapacity / 2);
            // Half damage to the cruiser is expected to drop the task force cruise speed from 32
            // to 24.
            Assert.Equal(24u, tf.CruiseSpeed());
        }

        [Fact]
        public void TaskForcePassesEnemyBasesOnlyWithLeaveAndOnlyToAFriendlyBase()
        {
            GameNode g = LoadGame();
            TaskForce tf = g.GetOOB(sides.Allies).taskForces[0];
            List<IPathable> path = PathOf(g, "Pearl", "Midway", "Wake", "Truk");
            // Wake and Truk are Japanese. Without leave, the path is blocked at the enemy base.
            Assert.Equal(PathStepType.Blocked, tf.CheckEntirePath(path, Loc(g, "Truk")));
            tf.SetAllowTravelThroughEnemyBase(true);
            // Leave to pass enemy bases does not help while the destination itself is an enemy
            // base.
            Assert.Equal(PathStepType.Blocked, tf.CheckEntirePath(path, Loc(g, "Truk")));
            Loc(g, "Truk").side = sides.Allies;
            // With Truk made Allied the path is no longer blocked, but the 4835 nm total is
            // expected to exceed the task force's range.
            Assert.Equal(PathStepType.BeyondRange, tf.CheckEntirePath(path, Loc(g, "Truk")));
        }

        [Fact]
        public void CombatEfficiencyComesFromBaseSizeAndVoyage()
        {
            GameNode g = LoadGame();
            TaskForce tf = g.GetOOB(sides.Allies).taskForces[0];
            List<IPathable> path = PathOf(g, "Pearl", "Midway", "Wake");
            double ce = tf.CalcCombatEfficiency(3, path);
            // 2335 is the Pearl→Midway plus Midway→Wake distance (1135 + 1200), and it lowers
            // efficiency in proportion to the voyage length.
            Assert.Equal(1 - 0.25 * 2335 / 4600.0, ce, 6);
            tf.destination = Loc(g, "Wake");
            tf.Mission = ShipGroup.MissionType.Raid;
            // With a raid path set, each ship's efficiency is expected to match the value worked
            // out for that path.
            tf.MissionPath = path;
            foreach (Ship s in tf)
            {
                Assert.Equal(ce, s.CombatEfficiency, 6);
            }
            tf.destination = Loc(g, "Midway");
            tf.Mission = ShipGroup.MissionType.Patrol;
            // Returning to Midway, a base that is not major, is expected to set each ship's
            // efficiency to 0.6.
            tf.ReturnToBase();
            Assert.Same(Loc(g, "Midway"), tf.location);
            foreach (Ship s in tf)
            {
                Assert.Equal(0.6, s.CombatEfficiency, 6);
            }
        }

        [Fact]
        public void ReactionMoveSendsTheTaskForceToPatrolTheReactionBase()
        {
            GameNode g = LoadGame();
            TaskForce tf = g.GetOOB(sides.Allies).taskForces[0];
            tf.ReactionDestination = Loc(g, "Midway");
            // A pending reaction destination turns into a Patrol mission to that location.
            tf.DoReactionMove();
            Assert.Same(Loc(g, "Midway"), tf.destination);
            Assert.Equal(ShipGroup.MissionType.Patrol, tf.Mission);
            tf.destination = Loc(g, "Wake");
            tf.Mission = ShipGroup.MissionType.Raid;
            // Switching to a raid on Wake takes the patrol claim off Midway and adds one raid
            // claim on Wake.
            Assert.Equal(0, Loc(g, "Midway").PatrolTarget);
            Assert.Equal(1u, Loc(g, "Wake").RaidTarget);
            tf.ReactionDestination = Loc(g, "Pearl");
            // The reaction to Pearl removes the task force's claim on Wake and registers it at
            // Pearl, with a patrol weight equal to its AI ship value.
            tf.DoReactionMove();
            Assert.Equal(0u, Loc(g, "Wake").RaidTarget);
            Assert.DoesNotContain(tf, Loc(g, "Wake")._tfsComingHere);
            Assert.Equal((ushort)tf.AIShipValue(), Loc(g, "Pearl").PatrolTarget);
            Assert.Contains(tf, Loc(g, "Pearl")._tfsComingHere);
            // a mission set while a reaction is pending claims the real destination
            tf.ReactionDestination = Loc(g, "Midway");
            tf.Mission = ShipGroup.MissionType.None;
            Assert.Equal(0, Loc(g, "Pearl").PatrolTarget);
            Assert.Equal(0, Loc(g, "Midway").PatrolTarget);
        }

        [Fact]
        public void TaskForceTakenFromItsBaseRejoinsItWhenPutBack()
        {
            GameNode g = LoadGame();
            TaskForce tf = g.GetOOB(sides.Allies).taskForces[0];
            // Setting location to null takes the task force off Pearl's list, and setting it back
            // puts it on again.
            tf.location = null;
            Assert.DoesNotContain(tf, Loc(g, "Pearl").shipGroupsForces);
            tf.location = Loc(g, "Pearl");
            Assert.Contains(tf, Loc(g, "Pearl").shipGroupsForces);
        }

        [Fact]
        public void CripplesGoToTheNearestPortThatMayBaseThem()
        {
            GameNode g = LoadGame();
            TaskForce tf = g.GetOOB(sides.Allies).taskForces[0];
            tf.location = Loc(g, "Midway");
            foreach (Ship s in tf)
            {
                // Half damage is enough to cripple each ship, so all of them must leave the task
                // force.
                s.ApplyDamage(s.DamageCapacity / 2);
            }

            tf.ReturnToNearestFriendlyPort();
            // Every ship is expected to leave the task force, each one going into a port.
            Assert.Equal(0u, tf.NumShips);
            // the CV may only base at the major port, the CA takes the nearest
            Assert.NotNull(MapBoardJobTests.InPort(Loc(g, "Pearl"), "Enterprise"));
            Assert.NotNull(MapBoardJobTests.InPort(Loc(g, "Midway"), "Northampton"));
        }

        [Fact]
        public void SquadronLossesAreClampedAndPassedToParent()
        {
            AirSquadron sq = new AirSquadron(new GameNode(), sides.Japan, nationality.IJN, 1, AirSquadron.type.DiveBomber, 12);
            sq._strikeRange = sq._maxRange;
            // With strike range equal to max range, the drop-out calculation leaves 9 of the 12
            // dive bombers effective.
            sq.CalcDropOut();
            Assert.Equal(9u, sq.NumEffectivePlanes);
            AirSquadronElement element = new AirSquadronElement(sq, 9);
            element.PendingLosses += 4;
            // Losses of 4 and then 7 add up to 11 pending, more than the element's 9 planes.
            element.PendingLosses += 7;
            element.TakeLosses();
            element.ApplyLosesToParent();
            Assert.Equal(0u, element._numPlanes);
            // The element is clamped to zero and hands only 9 losses to the parent, so 12 − 9
            // leaves 3, not 1.
            Assert.Equal(3u, sq._numPlanes);
            sq.PendingLosses += 5;
            // 5 pending losses against 3 planes clamp the display count to zero before the losses
            // are taken.
            Assert.Equal(0u, sq.NumDisplayPlanes);
            sq.TakeLosses();
            Assert.Equal(0u, sq._numPlanes);
            // TakeLosses clamps the plane count to zero and clears the pending losses.
            Assert.Equal(0u, sq.PendingLosses);
        }
    }
}
