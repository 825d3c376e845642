/*
 * Tests the strategic AI: the A* route search and the PathChecker's ratings on small hand-built
 * maps, when the Japanese scripts fit, the raid script's limit, and the missions PlanTurn gives
 * the computer side. Map tests build locations with Loc and two-way routes with Route. Scenario
 * tests load a scenario file through ModelTests.StartScenario, then change the side or name of
 * bases to alter the situation.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using WPPXNA.AI;
using WPPXNA.AI.AStar;
using WPPXNA.Elements;
using WPPXNA.Parser;
using Xunit;

namespace WPPXNA.Tests
{
    public class AITests
    {
        private static GameNode StartScenario(string file, sides playAs)
        {
            return ModelTests.StartScenario(file, playAs);
        }

        /// <summary>
        /// Builds a bare location with only its name, side and map point set, and no routes until
        /// Route adds them.
        /// </summary>
        private static Location Loc(string name, sides side, int x, int y)
        {
            Location loc = new Location();
            loc.name = name;
            loc.side = side;
            loc.MapPoint = new Point(x, y);
            return loc;
        }

        /// <summary>
        /// Adds the route in both directions with the same length, so every test map can be
        /// searched either way.
        /// </summary>
        private static void Route(Location a, Location b, uint nm)
        {
            a.AddSeaRoute(b, nm);
            b.AddSeaRoute(a, nm);
        }

        [Fact]
        public void AStarTakesTheCheapestRouteAndAvoidsEnemyBases()
        {
            // Map: A to C runs through B at 1000 + 1000 = 2000, or through D at 1500 + 1500 =
            // 3000. B is the one Allied base.
            Location a = Loc("A", sides.Japan, 0, 0);
            Location b = Loc("B", sides.Allies, 100, 0);
            Location c = Loc("C", sides.Japan, 200, 0);
            Location d = Loc("D", sides.Japan, 100, 300);
            Route(a, b, 1000);
            Route(b, c, 1000);
            Route(a, d, 1500);
            Route(d, c, 1500);
            AStar astar = new AStar();
            // With no checker the cheaper route, 2000 through B, wins over 3000 through D.
            Assert.Equal(new IPathable[] { a, b, c }, astar.FindPath(a, c, null));
            // the enemy base B may not be crossed, so the longer way round is taken
            PathChecker check = new PathChecker(sides.Japan, a, 4600);
            Assert.Equal(new IPathable[] { a, d, c }, astar.FindPath(a, c, check));
            // an enemy destination may be entered
            Assert.Equal(new IPathable[] { a, b }, astar.FindPath(a, b, check));
            Assert.Equal(new IPathable[] { a }, astar.FindPath(a, a, check));
            // with D lost too, C cannot be reached: the nearest path ends next to it
            d.side = sides.Allies;
            Location e = Loc("E", sides.Japan, 150, 0);
            Route(a, e, 300);
            // FindPath gives null when no allowed path exists; NearestPath then gives the partial
            // route.
            Assert.Null(astar.FindPath(a, c, check));
            Assert.Equal(new IPathable[] { a, e }, astar.NearestPath());
        }

        [Fact]
        public void PathCheckRanksRangeAndBlocking()
        {
            // A straight row: A and B Japanese, C and D Allied. A–B is 2000, B–C 1000, C–D 2000,
            // and the direct A–D route is 5000.
            Location a = Loc("A", sides.Japan, 0, 0);
            Location b = Loc("B", sides.Japan, 100, 0);
            Location c = Loc("C", sides.Allies, 200, 0);
            Location d = Loc("D", sides.Allies, 300, 0);
            Route(a, b, 2000);
            Route(b, c, 1000);
            Route(c, d, 2000);
            Route(a, d, 5000);
            PathChecker check = new PathChecker(sides.Japan, a, 4600);
            Assert.Equal(PathStepType.Ok, check.CheckEntirePath(new List<IPathable>(new IPathable[] { a }), a));
            Assert.Equal(PathStepType.Ok, check.CheckEntirePath(new List<IPathable>(new IPathable[] { a, b }), b));
            // Reaching enemy C as the destination after 3000 is rated NoReturn rather than Ok.
            Assert.Equal(PathStepType.NoReturn, check.CheckEntirePath(new List<IPathable>(new IPathable[] { a, b, c }), c));
            // Going on through C to reach D counts as Blocked.
            Assert.Equal(PathStepType.Blocked, check.CheckEntirePath(new List<IPathable>(new IPathable[] { a, b, c, d }), d));
            // The direct route's 5000 exceeds the 4600 range.
            Assert.Equal(PathStepType.BeyondRange, check.CheckEntirePath(new List<IPathable>(new IPathable[] { a, d }), d));
            // no path, a path from elsewhere, a path that stops short
            Assert.Equal(PathStepType.Null, check.CheckEntirePath(null, b));
            Assert.Equal(PathStepType.Null, check.CheckEntirePath(new List<IPathable>(new IPathable[] { b, c }), c));
            Assert.Equal(PathStepType.Null, check.CheckEntirePath(new List<IPathable>(new IPathable[] { a, b }), c));
            // step by step, as the map draws a path
            check.StartPathCheck(new List<IPathable>(new IPathable[] { a, b, c, d }));
            Assert.Equal(new[] { PathStepType.Ok, PathStepType.Blocked, PathStepType.BeyondRange, PathStepType.Null },
                new[] { check.NextStep(), check.NextStep(), check.NextStep(), check.NextStep() });
        }

        [Fact]
        public void ScriptsFitTheirSituations()
        {
            // The player takes the Allies, so the Japanese scripts belong to the computer side.
            GameNode gn = StartScenario("Japan41.xml", sides.Allies);
            LocationList locs = gn.GetLocationList();
            AIScript pearl = new AIIJNGetPearlScript(gn);
            AIScript brisbane = new AIIJNRaidBrisbane(gn);
            AIScript oil = new WPPXNA.AI.AStar.AIIJNOilDrive(gn);
            Assert.True(pearl.IsAppropriate());
            Assert.True(brisbane.IsAppropriate());
            // Luzon and Leyte are Allied, but the oil drive waits until after turn 2
            gn.turn = 2;
            Assert.False(oil.IsAppropriate());
            gn.turn = 3;
            Assert.True(oil.IsAppropriate());
            // Losing Formosa also rules the oil drive out.
            locs.GetLocationByName("Formosa").side = sides.Allies;
            Assert.False(oil.IsAppropriate());
            // Hawaii needs Okinawa; Brisbane needs Truk or Java
            locs.GetLocationByName("Okinawa").side = sides.Allies;
            Assert.False(pearl.IsAppropriate());
            locs.GetLocationByName("Truk").side = sides.Allies;
            Assert.False(brisbane.IsAppropriate());
            // a Japanese-held sea lane makes sea lanes critical, which rules the raids out
            locs.GetLocationByName("Okinawa").side = sides.Japan;
            locs.GetLocationByName("Guadalcanal").side = sides.Japan;
            Assert.False(pearl.IsAppropriate());
            // a map without Leyte never fits the oil drive
            locs.GetLocationByName("Formosa").side = sides.Japan;
            // After the rename, a lookup of Leyte by name no longer finds the base.
            locs.GetLocationByName("Leyte").name = "Leyte Gulf";
            Assert.False(new WPPXNA.AI.AStar.AIIJNOilDrive(gn).IsAppropriate());
        }

        [Fact]
        public void RaidScriptEndsAfterItsTurnLimit()
        {
            GameNode gn = StartScenario("Japan41.xml", sides.Allies);
            AIScript raid = new AIIJNRaidUS(gn);
            // The loop variable is never used and gn.turn stays put. Only ScoreLocations runs,
            // five times, and after the fifth call the script no longer fits.
            for (int turn = 0; turn < 5; turn++)
            {
                Assert.True(raid.IsAppropriate());
                raid.ScoreLocations();
            }
            Assert.False(raid.IsAppropriate());
            // Deactivate makes the script fit again.
            raid.Deactivate();
            Assert.True(raid.IsAppropriate());
        }

        [Theory]
        [InlineData("Japan41.xml", sides.Japan)]        // the Allies act through their goals
        [InlineData("Allied42.xml", sides.Allies)]      // Japan through its goals and scripts
        public void PlanTurnGivesMissionsToTheComputerSide(string file, sides playAs)
        {
            GameNode gn = StartScenario(file, playAs);
            // The computer side is gn.OtherSide: the Allies in the first case, Japan in the
            // second.
            OOB oob = gn.GetOOB(gn.OtherSide);
            // the scenario's opening orders stand
            Dictionary<TaskForce, Location> opening = new Dictionary<TaskForce, Location>();
            foreach (TaskForce tf in oob.taskForces)
            {
                if (tf.Mission != ShipGroup.MissionType.None)
                {
                    opening[tf] = tf.destination;
                }
            }

            gn._stratAI.PlanTurn();
            int missions = 0;
            int offensive = 0;
            foreach (TaskForce tf in oob.taskForces)
            {
                if (opening.ContainsKey(tf))
                {
                    // Assert.Same checks that the very same Location object is still the
                    // destination.
                    Assert.Same(opening[tf], tf.destination);
                }

                // Only missions that PlanTurn added are counted and checked below.
                if (tf.Mission == ShipGroup.MissionType.None || opening.ContainsKey(tf))
                {
                    continue;
                }

                missions++;
                if (tf.Mission != ShipGroup.MissionType.Patrol)
                {
                    offensive++;
                }

                // Each new mission's path must be usable: Ok or NoReturn, and never Blocked,
                // BeyondRange or Null.
                PathStepType check = tf.CheckEntirePath(tf.MissionPath, tf.destination);
                Assert.True(check == PathStepType.Ok || check == PathStepType.NoReturn);
            }
            Assert.True(missions > 0);
            // Only a Japanese computer side must give at least one mission other than Patrol; an
            // Allied one may give patrols only.
            if (gn.OtherSide == sides.Japan)
            {
                Assert.True(offensive > 0);
            }
            // the player's side is left alone
            foreach (TaskForce tf in gn.GetOOB(playAs).taskForces)
            {
                // No player task force is flagged as having had a mission assigned this turn.
                Assert.False(tf._playerAssignedMissionThisTurn);
            }
        }
    }
}
