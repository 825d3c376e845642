/*
 * Tests turn resolution: the step stack, damage, interception, and whole turns run end to end.
 * ResolutionTests builds small games from inline XML through Load and calls single steps or
 * private routines directly, with theApp as an uninitialized WPP. ResolutionJobTests loads the
 * same XML into the shared started game and plays whole turns with PlayTurn. PlayTurn advances
 * steps on simulated 100 ms frames and answers any battle board that waits for the player.
 * Scenario(bool) feeds both classes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using WPPXNA.Elements;
using WPPXNA.Engine;
using WPPXNA.Engine.Resolution;
using WPPXNA.Parser;
using Xunit;

namespace WPPXNA.Tests
{
    /// <summary>
    /// Turn resolution: the rules of the step stack and of damage, on a game that is never drawn
    /// (an unconstructed WPP with sound off).
    /// </summary>
    public class ResolutionTests
    {
        // Japan's Wake sends four loaded LSTs and a cruiser, on an invasion, to Allied Midway (1200 nm).
        internal static string Scenario(bool majorBase)
        {
            // bool.ToString gives "True" or "False", so it is lowercased for the XML. The text
            // PortValue='5' is replaced word for word by the failed-invasion test.
            return "<game name='t' turn='3' MaxTurnNumber='40'>" +
                "<locationlist>" +
                "<location name='Midway' side='Allies' PortValue='5' IsMajorBase='" + majorBase.ToString().ToLower() + "' MapPoint='400,300'/>" +
                "<location name='Wake' side='Japan' PortValue='20' MapPoint='300,300'/>" +
                "</locationlist>" +
                "<routelist><route from='Midway' to='Wake' distance='1200'/></routelist>" +
                "<oob side='Allies'/>" +
                "<oob side='Japan'>" +
                "<ship name='Aoba' type='CA' nationality='IJN' port='Wake'/>" +
                "<ship name='LST 1' type='LST' nationality='IJN' port='Wake' troops='100'/>" +
                "<ship name='LST 2' type='LST' nationality='IJN' port='Wake' troops='100'/>" +
                "<ship name='LST 3' type='LST' nationality='IJN' port='Wake' troops='100'/>" +
                "<ship name='LST 4' type='LST' nationality='IJN' port='Wake' troops='100'/>" +
                "<taskforce name='Invasion' side='Japan' location='Wake' destination='Midway' mission='Invade' ships='Aoba;LST 1;LST 2;LST 3;LST 4'/>" +
                "</oob>" +
                "</game>";
        }

        /// <summary>
        /// Follows the start path of StartScenario only up to the assignment of IDs, with no
        /// PrepForPlay, no LSTs and no StartNewLocalGame. The app gets no fields beyond the
        /// defaults.
        /// </summary>
        static GameNode Load(string xml)
        {
            GameNode g = new TagFactory().Parse(new MemoryStream(Encoding.UTF8.GetBytes(xml))) as GameNode;
            g.PostProcess();
            g.AssignIDsToElmentTree();
            g.theApp = (WPP)RuntimeHelpers.GetUninitializedObject(typeof(WPP));
            g.PlayingSide = sides.Japan;
            return g;
        }

        static GameTime At(int ms)
        {
            // The first argument is the total game time in ms, and each frame's elapsed time is
            // 100 ms.
            return new GameTime(TimeSpan.FromMilliseconds(ms), TimeSpan.FromMilliseconds(100));
        }

        [Fact]
        public void StepsRunLastPushedFirstWithWrapDayAfterTheDaysCombatAndWrapTurnLast()
        {
            GameNode g = Load(Scenario(false));
            Location midway = g.GetLocationList().GetLocationByName("Midway");
            TaskForce tf = g.GetOOB(sides.Japan).taskForces[0];
            midway.AddTFToArrivalsForDay(tf, 1);
            midway.CurrentDistanceOfAttackers = 0;          // the invaders are at the base
            // WrapTurn is pushed first, so it sits at the bottom, and PrepDay on top becomes the
            // current step.
            g.PushResolutionStep(new WrapTurn(g));
            g.PushResolutionStep(new PrepDay(g, midway, 1));

            ResolutionStep prep = g.CurStep;
            Assert.IsType<PrepDay>(prep);
            prep.Update(At(0));                              // queues WrapDay, then the day's combat
            Assert.Same(prep, g.CurStep);                    // pushes do not replace the running step
            prep.Update(At(100));
            Assert.IsType<ResolveInvasion>(g.CurStep);
            Assert.IsType<WrapDay>(g.PeekNextStep());        // Peek is the step after the current one
            // Marking the current step complete makes the step below it current. The order runs
            // ResolveInvasion, then WrapDay, then WrapTurn, and then nothing.
            g.CurStep.MarkComplete();
            Assert.IsType<WrapDay>(g.CurStep);
            Assert.IsType<WrapTurn>(g.PeekNextStep());
            g.CurStep.MarkComplete();
            Assert.IsType<WrapTurn>(g.CurStep);
            Assert.Null(g.PeekNextStep());
        }

        [Fact]
        public void AirDamageIsAppliedOnceAndTheSunkShipLeavesTheBattle()
        {
            GameNode g = Load(Scenario(false));
            Location wake = g.GetLocationList().GetLocationByName("Wake");
            Ship aoba = null;
            // Aoba is found by name among the direct children of Japan's OOB.
            foreach (Element e in g.GetOOB(sides.Japan).children)
            {
                if (e.name == "Aoba")
                {
                    aoba = (Ship)e;
                }
            }

            ((IList<Ship>)wake.JapaneseShipsPresent).Add(aoba);
            BattleBoard board = new BattleBoard(g.theApp);
            board.location = wake;
            // The board and the base are linked both ways, as the strike and wrap steps use them.
            wake._battleBoard = board;
            ResolveAirToShip strike = new ResolveAirToShip(g, wake, 1, false);
            strike.AnimationOn = false;
            AirSquadron sq = new AirSquadron(g, sides.Allies, nationality.USN, 3, AirSquadron.type.DiveBomber, 10);
            AtSBattle hit = new AtSBattle();
            hit.Attacker = new AirSquadronElement(sq, 10);
            hit.TargetShip = aoba;
            hit.BombHits = 3;
            // The damage equals the ship's full capacity, so this one hit sinks Aoba.
            hit.DefenderDamage = aoba.DamageCapacity;
            IncAirToShip run = new IncAirToShip(hit, strike, g);

            run.Update(At(0));
            run.EarlyExit();                                 // skipping again must not hit again
            Assert.True(run.IsComplete);
            Assert.True(aoba.IsSunk);
            // BombHits stays at 3 after EarlyExit, which shows the hits were applied only once.
            Assert.Equal(3u, aoba.BombHits);
            Assert.True(wake.ShipsSunkThisRound);
            Assert.Equal(4u, aoba.currentGroup.NumShips);    // the group counts its four LSTs only

            ResolveWrapASP wrap = new ResolveWrapASP(g, wake, 1);
            wrap.Update(At(100));
            Assert.True(wrap.IsComplete);
            // The wrap removes the sunk ship from the base, clears the sunk-this-round flag, and
            // completes in one update.
            Assert.DoesNotContain(aoba, (IList<Ship>)wake.JapaneseShipsPresent);
            Assert.False(wake.ShipsSunkThisRound);
            Assert.Null(wake._battleBoard);                  // squadrons returned, board let go
        }

        [Fact]
        public void InterceptionCountsEachKillOnceAndACapThatDownsEveryBomberStopsTheStrike()
        {
            GameNode g = Load(Scenario(false));
            // PlayAs is set by hand, as the uninitialized app has only default values.
            g.theApp.PlayAs = sides.Japan;
            Location midway = g.GetLocationList().GetLocationByName("Midway");
            AirStrikePanel asp = new AirStrikePanel(g.theApp);
            asp.location = midway;
            midway._battleBoard = asp;
            AirSquadron cap = new AirSquadron(g, sides.Allies, nationality.USN, 3, AirSquadron.type.LandFighter, 10);
            cap._attack = 100;                               // every shot kills
            AirSquadron kates = new AirSquadron(g, sides.Japan, nationality.IJN, 3, AirSquadron.type.TorpedoBomber, 6);
            asp.UpperBase = new AircraftGrid(g.theApp, AircraftGrid.type.Base);
            // The CAP sits in the base grid over Midway, and the Kates are in the attacking strike
            // grid.
            asp.UpperBase.SquadronList = new List<AirSquadron>(new AirSquadron[] { cap });
            asp.LowerStrike = new AircraftGrid(g.theApp, AircraftGrid.type.Strike);
            asp.LowerStrike.SquadronList = new List<AirSquadron>(new AirSquadron[] { kates });
            ResolveAirtoAir strike = new ResolveAirtoAir(g, midway, 1, false);

            // CalcResults is private and is called by reflection, so it must keep that name.
            typeof(ResolveAirtoAir).GetMethod("CalcResults", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(strike, null);
            Assert.Equal(6u, kates.PendingLosses);           // three rounds, six planes lost once
            Assert.Null(g.PeekNextStep());                   // no strike on Midway follows
        }

        [Fact]
        public void GunfireFromAShipThatIsNotFoundDoesNothing()
        {
            GameNode g = Load(Scenario(false));
            Ship aoba = (Ship)g.GetOOB(sides.Japan).children[0];
            // Aoba gets a battle tally, so only the missing firing ship stops the damage.
            aoba._battleLink = new BattleParticipant(aoba);
            // FiringShip stays null, as when PostProcess does not find its ID.
            StSBattle gunfire = new StSBattle();
            gunfire.TargetShip = aoba;
            gunfire.damage = 5;
            gunfire.numMainGunHits = 1;

            gunfire.ApplyDamageToShip();
            Assert.Equal(0u, aoba.ShellHits);
            // No shell hit is recorded and the damage-applied flag stays false.
            Assert.False(gunfire.bDamageApplied);
        }
    }

    /// <summary>Whole turns through the real steps, on the started game.</summary>
    [Collection("WPP game")]
    public class ResolutionJobTests
    {
        /// <summary>
        /// The game is shared with the other job tests in the "WPP game" collection.
        /// </summary>
        readonly GameFixture _fixture;

        public ResolutionJobTests(GameFixture fixture)
        {
            _fixture = fixture;
        }

        GameNode Start(string xml)
        {
            WPP app = _fixture.Game;
            // The loaded game is started as Japan. The game the app then holds as active is the
            // one returned.
            GameNode g = app.LoadGameFromStream(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
            app.StartNewLocalGame(sides.Japan, g);
            return app.ActiveGame;
        }

        /// <summary>
        /// Ends the orders phase and runs every step as WPP does each frame; a board that waits
        /// for the player (after its base-name flash) gets Launch, or Continue on a wrap step.
        /// Returns the kinds of step that ran, in order.
        /// </summary>
        List<Type> PlayTurn(GameNode g, WPP.CommandID decision = WPP.CommandID.Launch)
        {
            List<Type> ran = new List<Type>();
            g.ResolveTurn();
            // Holds the frame time at which each step first became current, for the 2000 ms wait
            // and for listing each step once.
            Dictionary<ResolutionStep, int> seen = new Dictionary<ResolutionStep, int>();
            // The 3,000,000 ms limit is 30,000 frames of 100 ms. A turn that has not ended by then
            // fails the test.
            for (int ms = 0; ms < 3000000; ms += 100)
            {
                ResolutionStep step = g.CurStep;
                if (step == null)
                {
                    // WPP's next frame finds no step and returns play to orders.
                    typeof(WPP).GetMethod("UpdateResolutions", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(_fixture.Game, new object[] { new GameTime() });
                    return ran;
                }
                if (!seen.ContainsKey(step))
                {
                    seen[step] = ms;
                    // Each distinct step is listed once, in the order it first became current.
                    ran.Add(step.GetType());
                }
                step.Update(new GameTime(TimeSpan.FromMilliseconds(ms), TimeSpan.FromMilliseconds(100)));
                BattleBoard board = _fixture.Game.CurrentState() as BattleBoard;
                // Answers only the board opened by the current step, once that step has been
                // current for more than 2000 ms. An air-strike or surface-action step gets the
                // caller's decision, and any other board gets ExecuteMissions.
                if (board != null && board.InvokingStep == step && !step.IsComplete && ms - seen[step] > 2000)
                {
                    board.OnCommand(Point.Zero, step is ResolveASPBattle || step is ResolveSurfaceAction
                        ? decision : WPP.CommandID.ExecuteMissions, null, null);
                }
            }
            Assert.Fail("the turn did not finish");
            // Assert.Fail throws. The return is there only because C# requires every path of the
            // method to return a value.
            return ran;
        }

        [Fact]
        public void CarrierRaidOnADefendedBaseFightsAirAndSurfaceBattles()
        {
            _fixture.Run(CarrierRaidOnADefendedBaseFightsAirAndSurfaceBattlesOnGameThread);
        }

        void CarrierRaidOnADefendedBaseFightsAirAndSurfaceBattlesOnGameThread()
        {
            GameNode g = Start("<game name='t' turn='3' MaxTurnNumber='40'><locationlist>" +
                "<location name='Midway' side='Allies' PortValue='20' Airplanes='30' MapPoint='400,300'/>" +
                "<location name='Wake' side='Japan' PortValue='20' MapPoint='300,300'/></locationlist>" +
                "<routelist><route from='Midway' to='Wake' distance='1200'/></routelist>" +
                "<oob side='Allies'><ship name='Astoria' type='CA' nationality='USN' port='Midway' mainguns='9' secguns='8'/>" +
                "<taskforce name='TF 1' side='Allies' location='Midway' ships='Astoria'/></oob>" +
                "<oob side='Japan'><ship name='Akagi' type='CV' nationality='IJN' port='Wake' fighters='21' divebombers='18' torpbombers='18'/>" +
                "<ship name='Tone' type='CA' nationality='IJN' port='Wake' mainguns='8' secguns='8'/>" +
                "<taskforce name='Kido Butai' side='Japan' location='Wake' destination='Midway' mission='Raid' ships='Akagi;Tone'/></oob></game>");
            List<Type> ran = PlayTurn(g);
            Assert.Contains(typeof(ResolveASPBattle), ran);
            Assert.Contains(typeof(ResolveAirtoAir), ran);
            Assert.Contains(typeof(ResolveWrapASP), ran);
            Assert.True(g._CombatThisTurn);
            // The turn's last step must be WrapTurn.
            Assert.Equal(typeof(WrapTurn), ran[ran.Count - 1]);
        }

        // Allied Astoria at Midway meets two Japanese cruisers raiding from Wake.
        const string SurfaceScenario = "<game name='t' turn='3' MaxTurnNumber='40' seed='1'><locationlist>" +
                    "<location name='Midway' side='Allies' PortValue='20' MapPoint='400,300'/>" +
                    "<location name='Wake' side='Japan' PortValue='20' MapPoint='300,300'/></locationlist>" +
                    "<routelist><route from='Midway' to='Wake' distance='1200'/></routelist>" +
                    "<navalgun name='8in' rof='2' damage='6' penat5k='8' penat15k='6' penat25k='4'/>" +
                    "<oob side='Allies'><ship name='Astoria' type='CA' nationality='USN' port='Midway' maingun='8in' mainguns='9'/>" +
                    "<taskforce name='TF 1' side='Allies' location='Midway' ships='Astoria'/></oob>" +
                    "<oob side='Japan'><ship name='Tone' type='CA' nationality='IJN' port='Wake' maingun='8in' mainguns='8'/>" +
                    "<ship name='Aoba' type='CA' nationality='IJN' port='Wake' maingun='8in' mainguns='6'/>" +
                    "<taskforce name='CruDiv' side='Japan' location='Wake' destination='Midway' mission='Raid' ships='Tone;Aoba'/></oob></game>";

        [Fact]
        public void SurfaceForcesMeetInASurfaceActionThatLeavesAReportASaveKeeps()
        {
            _fixture.Run(SurfaceForcesMeetInASurfaceActionThatLeavesAReportASaveKeepsOnGameThread);
        }

        void SurfaceForcesMeetInASurfaceActionThatLeavesAReportASaveKeepsOnGameThread()
        {
            GameNode g = Start(SurfaceScenario);
            List<Type> ran = PlayTurn(g);
            Assert.Contains(typeof(ResolveSurfaceAction), ran);
            Assert.Contains(typeof(ResolveShipToShip), ran);
            Assert.Contains(typeof(ResolveWrapSAB), ran);
            Assert.Empty(g.GetOOB(sides.Allies).taskForces);                     // Astoria's TF 1 sank to the last ship

            // Exactly one battle report is added directly under the game.
            BattleReport report = Assert.Single(ModelTests.ChildrenOfType<BattleReport>(g));
            Assert.Equal("Midway", report._loc.name);
            Assert.Equal(ShipGroup.MissionType.Raid, report._mission);
            Assert.True(report.bIJNCA && report.bAlliedCA);
            List<BattleParticipant> ships = ModelTests.ChildrenOfType<BattleParticipant>(report);
            List<string> names = new List<string>();
            foreach (BattleParticipant p in ships)
            {
                names.Add(p.name);
            }
            // The names are sorted so that the comparison does not depend on the order of
            // participants.
            names.Sort();
            Assert.Equal(new[] { "Aoba", "Astoria", "Tone" }, names);
            foreach (BattleParticipant p in ships)
            {
                // finished: the tallies are closed
                Assert.Null(p._ship._battleLink);
                // A surviving ship earns one battle star, and a sunk one earns none.
                Assert.Equal(p._ship.IsSunk ? 0u : 1u, p._ship._battleStars);
                // every hit tallied
                Assert.Equal(p._ship.Damage > 0, p._HeavyShellHits + p._numTorpHits > 0);
            }
            Assert.Equal(sides.Japan, report._victor);                           // with this seed Astoria sinks

            MemoryStream save = new MemoryStream();
            g.WriteToBinaryStream(save);
            // The stream is rewound to its start before the binary save is parsed back.
            save.Seek(0, SeekOrigin.Begin);
            GameNode back = (GameNode)new TagFactory().ParseBinaryStream(save);
            back.PostProcess();
            BattleReport kept = Assert.Single(ModelTests.ChildrenOfType<BattleReport>(back));
            // After PostProcess, the report's location is the reloaded game's own Midway, not a
            // copy of it.
            Assert.Same(back.GetLocationList().GetLocationByName("Midway"), kept._loc);
            List<BattleParticipant> keptShips = ModelTests.ChildrenOfType<BattleParticipant>(kept);
            Assert.Equal(ships.Count, keptShips.Count);
            // Participants are compared by index, so the save must keep their order.
            for (int i = 0; i < ships.Count; i++)
            {
                Assert.Equal(ships[i]._HeavyShellHits, keptShips[i]._HeavyShellHits);
            }
            Assert.Equal(2, kept.ShipsForSide(sides.Japan).Count);
        }

        [Fact]
        public void WithdrawOnTheSurfaceBoardEndsTheActionWithoutGunfire()
        {
            _fixture.Run(WithdrawOnTheSurfaceBoardEndsTheActionWithoutGunfireOnGameThread);
        }

        void WithdrawOnTheSurfaceBoardEndsTheActionWithoutGunfireOnGameThread()
        {
            GameNode g = Start(SurfaceScenario);
            // Withdraw is the answer on the surface board, so no ship-to-ship step runs and no
            // Allied ship takes damage.
            List<Type> ran = PlayTurn(g, WPP.CommandID.Withdraw);
            Assert.Contains(typeof(ResolveSurfaceAction), ran);
            Assert.DoesNotContain(typeof(ResolveShipToShip), ran);
            foreach (Ship s in ModelTests.ChildrenOfType<Ship>(g.GetOOB(sides.Allies)))
            {
                Assert.Equal(0u, s.Damage);
            }
        }

        [Fact]
        public void InvasionTakesTheBaseWhenTheTurnWraps()
        {
            _fixture.Run(InvasionTakesTheBaseWhenTheTurnWrapsOnGameThread);
        }

        void InvasionTakesTheBaseWhenTheTurnWrapsOnGameThread()
        {
            GameNode g = Start(ResolutionTests.Scenario(false));
            Location midway = g.GetLocationList().GetLocationByName("Midway");
            PlayTurn(g);
            Assert.Equal(sides.Japan, midway.side);
            Assert.Contains(midway, g._basesChangedHands);
            // The wrap also advances the turn from 3 to 4.
            Assert.Equal(4u, g.turn);

            // A major base falls too, once enough troops are ashore.
            g = Start(ResolutionTests.Scenario(true));
            midway = g.GetLocationList().GetLocationByName("Midway");
            PlayTurn(g);
            Assert.Equal(sides.Japan, midway.side);
        }

        [Fact]
        public void FailedInvasionLeavesTheBaseAndTurnsIntoARaid()
        {
            _fixture.Run(FailedInvasionLeavesTheBaseAndTurnsIntoARaidOnGameThread);
        }

        void FailedInvasionLeavesTheBaseAndTurnsIntoARaidOnGameThread()
        {
            // A major base this large holds against all four LSTs' troops.
            GameNode g = Start(ResolutionTests.Scenario(true).Replace("PortValue='5'", "PortValue='500'"));
            Location midway = g.GetLocationList().GetLocationByName("Midway");
            PlayTurn(g);
            Assert.Equal(sides.Allies, midway.side);
            Assert.True(midway.InvasionFailedThisTurn);
            // After the failed landing, the Japanese task force's mission is Raid.
            Assert.Equal(ShipGroup.MissionType.Raid, g.GetOOB(sides.Japan).taskForces[0].Mission);
        }

        [Fact]
        public void TurnsWrapIntoTheNextAndTheDemoShowsBuyFullGameAfterFour()
        {
            _fixture.Run(TurnsWrapIntoTheNextAndTheDemoShowsBuyFullGameAfterFourOnGameThread);
        }

        void TurnsWrapIntoTheNextAndTheDemoShowsBuyFullGameAfterFourOnGameThread()
        {
            // Yamato arrives on turn 2, so on turn 1 it is not yet in port.
            GameNode g = Start("<game name='t' turn='1' MaxTurnNumber='40'><locationlist>" +
                "<location name='Wake' side='Japan' PortValue='20' MapPoint='300,300'/></locationlist><routelist/>" +
                "<oob side='Allies'/><oob side='Japan'><ship name='Yamato' type='BB' nationality='IJN' port='Wake' arrives='2'/></oob></game>");
            Ship yamato = (Ship)g.GetOOB(sides.Japan).children[0];
            Assert.False(yamato.IsInPort);
            PlayTurn(g);
            // The next turn begins with its reinforcements in port and its messages.
            Assert.Equal(2u, g.turn);
            Assert.True(yamato.IsInPort);
            AutoFadeMessage begin = MainMenuJobTests.Field<AutoFadeMessage>(_fixture.Game.CurrentState(), "StartOfTurnMsg");
            Assert.Contains("No combat last month", MainMenuJobTests.Field<List<string>>(begin, "_messages"));
            for (int i = 1; i < 4; i++)
            {
                // Three more turns take the game to turn 4, where the demo shows its purchase
                // panel.
                PlayTurn(g);
            }

            Assert.Equal(4u, g.turn);
            MapBoard map = Assert.IsType<MapBoard>(_fixture.Game.CurrentState());
            BuyFullGame buy = Assert.IsType<BuyFullGame>(MainMenuJobTests.Top(map));

            // Closed with Escape, the panel comes back at the next Go, and no turn is resolved.
            string date = g.DateDisplay();
            DisplayTests.Press(map, Keys.Escape);
            Assert.Null(MainMenuJobTests.Top(map));
            DisplayTests.Press(map, Keys.G);
            // Five one-second updates give the Go key time to take effect before the panel is
            // checked.
            for (int sec = 1; sec <= 5; sec++)
            {
                map.Update(new GameTime(TimeSpan.FromSeconds(sec), TimeSpan.FromSeconds(1)), new KeyboardState(),
                    DisplayTests.Mouse(Point.Zero, ButtonState.Released), new GamePadState());
            }

            buy = Assert.IsType<BuyFullGame>(MainMenuJobTests.Top(map));
            Assert.Null(g.CurStep);
            Assert.True(_fixture.Game.IsOrdersMode);
            Assert.Equal(4u, g.turn);
            // The game is still in orders on turn 4 with the same date, so the reopened panel
            // blocked resolution.
            Assert.Equal(date, g.DateDisplay());

            buy.OnCommand(Point.Zero, WPP.CommandID.ConfirmNo, null, null);     // Main Menu
            // Leaving for the main menu releases the active game.
            Assert.Null(_fixture.Game.ActiveGame);
        }
    }
}
