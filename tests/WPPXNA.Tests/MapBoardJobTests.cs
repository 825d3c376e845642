/*
 * Drives the map board of the Allies demo on the shared started game. Each test loads Allied42.xml
 * from the build output's Content folder as the Allies side. It then sends commands to
 * MapBoard.OnCommand, presses keys and moves the mouse through DisplayTests' helpers, and checks
 * the panel stack and private fields read by reflection. Buttons are found by the start of their
 * text in a depth-first walk of a screen's visible nodes, and ships are dragged with three mouse
 * frames. The fixture's single game is shared, so each test starts the demo afresh instead of
 * relying on what an earlier test left behind.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using WPPXNA.Disp;
using WPPXNA.Elements;
using WPPXNA.Engine;
using Xunit;

namespace WPPXNA.Tests
{
    /// <summary>
    /// The map board's orders on the started Allies Aug 1942 demo (run under Xvfb): commands go in
    /// through MapBoard.OnCommand, its keys and the state's mouse input, as the program sends them.
    /// </summary>
    [Collection("WPP game")]
    public class MapBoardJobTests
    {
        readonly GameFixture _fixture;
        /// <summary>
        /// Set by StartDemo and null until a test calls it; xUnit makes a new instance for each
        /// test, so they never carry over.
        /// </summary>
        MapBoard _map;
        GameNode _game;

        public MapBoardJobTests(GameFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>Starts the demo as NewGameMenu's Allies button does.</summary>
        void StartDemo()
        {
            WPP app = _fixture.Game;
            // The path is built from AppContext.BaseDirectory so the working directory does not
            // matter, and the stream is closed once the game is loaded.
            using (Stream s = File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Content", "Scenarios", "Allied42.xml")))
            {
                app.StartNewLocalGame(sides.Allies, app.LoadGameFromStream(s));
            }
            // Starting a game must make the map board the current state.
            _map = Assert.IsType<MapBoard>(app.CurrentState());
            _game = app.ActiveGame;
        }

        static T Field<T>(object o, string name)
        {
            return MainMenuJobTests.Field<T>(o, name);
        }

        Panel Top()
        {
            return MainMenuJobTests.Top(_map);
        }

        Location Loc(string name)
        {
            return _game.GetLocationList().GetLocationByName(name);
        }

        /// <summary>
        /// The first Allied task force with that name, or null.
        /// </summary>
        TaskForce TF(string name)
        {
            foreach (TaskForce tf in _game.GetOOB(sides.Allies).taskForces)
            {
                if (tf.name == name)
                {
                    return tf;
                }
            }
            return null;
        }

        /// <summary>The ship of that name in the base's port, or null.</summary>
        internal static Ship InPort(Location loc, string name)
        {
            foreach (Ship s in (IEnumerable<Ship>)loc.ShipsInPort)
            {
                if (s.name == name)
                {
                    return s;
                }
            }
            return null;
        }

        /// <summary>The texts beside the location panel's grids: the ship counts of each group.</summary>
        static List<string> CountTexts(LocationPanel p)
        {
            List<string> texts = new List<string>();
            // Each slot in the private _slots list carries a private label node, read by
            // reflection whatever the slot's type.
            foreach (object slot in Field<IEnumerable>(p, "_slots"))
            {
                texts.Add(Field<DispNode>(slot, "label").Text);
            }
            return texts;
        }

        /// <summary>
        /// Sends a command with no mouse point and no object element.
        /// </summary>
        void Cmd(WPP.CommandID id, Element subject)
        {
            _map.OnCommand(Point.Zero, id, subject, null);
        }

        void Click(Screen s, string text)
        {
            // The click goes to the map state at the button's screen centre, so it reaches the
            // button only if nothing stacked above it takes the click.
            DisplayTests.Click(_map, Button(s, text).ScreenRect.Center);
        }

        /// <summary>The first visible button on the screen whose text starts with text.</summary>
        static DispButton Button(Screen s, string text)
        {
            // Depth-first walk from the screen's root; children are pushed in reverse so the first
            // child is popped first and nodes come out in tree order.
            Stack<DispNode> todo = new Stack<DispNode>();
            todo.Push(Field<DispNode>(s, "_rootDispNode"));
            while (todo.Count > 0)
            {
                DispNode n = todo.Pop();
                // A hidden node is skipped with all its children, so a button under a hidden
                // parent is never returned.
                if (!n.IsVisible)
                {
                    continue;
                }

                // Matched by prefix, so "?" matches any button text that begins with a question
                // mark.
                if (n is DispButton && n.Text != null && n.Text.StartsWith(text))
                {
                    return (DispButton)n;
                }

                List<DispNode> children = Field<List<DispNode>>(n, "_children");
                for (int i = children.Count - 1; i >= 0; i--)
                {
                    todo.Push(children[i]);
                }
            }
            throw new InvalidOperationException("no button " + text);
        }

        /// <summary>Drags a ship's button onto a point with the mouse.</summary>
        void Drag(Ship ship, Point to)
        {
            // Three frames: press on the ship's button, move to the target with the button held,
            // then release there.
            foreach (MouseState m in new[] { DisplayTests.Mouse(ship.DisplayButton.ScreenRect.Center, ButtonState.Pressed),
                DisplayTests.Mouse(to, ButtonState.Pressed), DisplayTests.Mouse(to, ButtonState.Released) })
            {
                _map.Update(new GameTime(), new KeyboardState(), m, new GamePadState());
            }
        }

        [Fact]
        public void SelectBaseShowsItsForcesConcentratesLBAAndShowsBaseSizeInfo()
        {
            _fixture.Run(SelectBaseShowsItsForcesConcentratesLBAAndShowsBaseSizeInfoOnGameThread);
        }

        void SelectBaseShowsItsForcesConcentratesLBAAndShowsBaseSizeInfoOnGameThread()
        {
            StartDemo();
            Location nc = Loc("New Caledonia");
            Location brisbane = Loc("Brisbane");
            Location fiji = Loc("Fiji");
            Cmd(WPP.CommandID.SelectBase, nc);
            LocationPanel panel = Assert.IsType<LocationPanel>(Top());
            // The first ship of TF 61 at New Caledonia has its button shown.
            Assert.True(((IList<Ship>)TF("TF 61"))[0].DisplayButton.IsVisible);
            Assert.Equal(new[] { "no ships", "3 CV 1 BB 2 CA", "6 CA 2 LST 1 AK" }, CountTexts(panel).GetRange(0, 3));
            _map.Draw(new GameTime());

            // The friendly bases a route joins give their planes; Japanese Guadalcanal keeps its own.
            Location guadalcanal = Loc("Guadalcanal");
            guadalcanal.Airplanes = 20;
            // Taken before the click, since concentrating moves the Brisbane and Fiji planes to
            // New Caledonia.
            uint total = nc.Airplanes + brisbane.Airplanes + fiji.Airplanes;
            Click(panel, "Concentrate LBA");
            Assert.Equal(new uint[] { total, 0, 0, 20 }, new[] { nc.Airplanes, brisbane.Airplanes, fiji.Airplanes, guadalcanal.Airplanes });
            Assert.Equal("Land-based aircraft " + total, Field<DispNode>(panel, "_lbaText").Text);

            // "?" opens the base size description over the location panel, and Escape closes only
            // that.
            Click(panel, "?");
            Assert.IsType<PortSizeDesc>(Top());
            DisplayTests.Press(_map, Keys.Escape);
            Assert.Same(panel, Top());
            // Close empties the stack.
            Click(panel, "Close");
            Assert.Null(Top());
        }

        [Fact]
        public void CreateTaskForceDragShipsIntoItAndDisbandIt()
        {
            _fixture.Run(CreateTaskForceDragShipsIntoItAndDisbandItOnGameThread);
        }

        void CreateTaskForceDragShipsIntoItAndDisbandItOnGameThread()
        {
            StartDemo();
            Location pearl = Loc("Hawaiian Is");
            // a CV and a CA
            Ship hornet = InPort(pearl, "Hornet");
            Ship portland = InPort(pearl, "Portland");
            Cmd(WPP.CommandID.SelectBase, pearl);
            LocationPanel panel = Assert.IsType<LocationPanel>(Top());
            Click(panel, "New TF");
            List<TaskForce> atPearl = new List<TaskForce>();
            foreach (TaskForce t in _game.GetOOB(sides.Allies).taskForces)
            {
                if (t.location == pearl)
                {
                    atPearl.Add(t);
                }
            }
            // Assert.Single fails if New TF made no task force at this base, or more than one.
            TaskForce tf = Assert.Single(atPearl);

            Point into = Field<DispNode>(tf.Grid, "_rootDispNode").ScreenRect.Center;   // the empty grid
            Drag(hornet, into);
            Drag(portland, into);
            Assert.Equal(2u, tf.NumShips);                 // and the counts beside the grids follow
            Assert.Equal(new[] { "2 BB 1 CA", "1 CV 1 CA" }, CountTexts(panel).GetRange(0, 2));

            // Disbanding removes the task force from the Allied order of battle.
            Click(panel, "Disband");
            Assert.DoesNotContain(tf, _game.GetOOB(sides.Allies).taskForces);
            Assert.Same(pearl.ShipsInPort, hornet.currentGroup);   // a major base may keep a CV
        }

        [Fact]
        public void PatrolRaidAndInvasionArePreviewedOnHoverAndTooFarIsRefused()
        {
            _fixture.Run(PatrolRaidAndInvasionArePreviewedOnHoverAndTooFarIsRefusedOnGameThread);
        }

        void PatrolRaidAndInvasionArePreviewedOnHoverAndTooFarIsRefusedOnGameThread()
        {
            StartDemo();
            TaskForce tf61 = TF("TF 61");
            TaskForce tf62 = TF("TF 62");
            Location fiji = Loc("Fiji");
            Location guadalcanal = Loc("Guadalcanal");
            Location tarawa = Loc("Tarawa");
            Cmd(WPP.CommandID.SelectBase, Loc("New Caledonia"));
            Click(Top(), "Mission");                       // TF 61's row hands it to the map
            Assert.Null(Top());

            // Hovering previews without choosing: one details line and a single path line for the
            // trip to Fiji.
            Cmd(WPP.CommandID.HoverBase, fiji);
            AutoFadeMessage details = Field<AutoFadeMessage>(_map, "lowrightMsg");
            Assert.Equal("2 days / 700 nm @ 25kn /65% CE", Field<List<string>>(details, "_messages")[0]);
            Assert.Single(Field<List<LineDraw>>(_map, "PathDrawingNodes"));
            // Selecting the hovered base gives TF 61 a patrol there.
            Cmd(WPP.CommandID.SelectBase, fiji);
            Assert.Equal("Patrol at Fiji", tf61.MissionText(false));

            // West Coast lies 5590 nm away, beyond the 4600 nm range: drawn, but refused.
            Cmd(WPP.CommandID.SelectTF, tf61);
            Cmd(WPP.CommandID.HoverBase, Loc("West Coast"));
            List<LineDraw> path = Field<List<LineDraw>>(_map, "PathDrawingNodes");
            // The path to West Coast takes four line pieces, the last drawn with the red route
            // picture.
            Assert.Equal(4, path.Count);
            Assert.Equal("Content\\Graphics\\RouteRed", path[3].Picture.Name);
            // The refused choice leaves the earlier Fiji patrol in place.
            Cmd(WPP.CommandID.SelectBase, Loc("West Coast"));
            Assert.Equal("Patrol at Fiji", tf61.MissionText(false));

            Cmd(WPP.CommandID.SelectBase, guadalcanal);    // still in mission mode
            Assert.Equal("Raid on Guadalcanal", tf61.MissionText(false));
            // Tarawa's target marker stays hidden until an invasion aims at it.
            Assert.False(tarawa.MapTargetNode.IsVisible);
            Cmd(WPP.CommandID.SelectTF, tf62);
            Cmd(WPP.CommandID.SelectBase, tarawa);
            Assert.Equal("Invasion of Tarawa", tf62.MissionText(false));
            Assert.True(tarawa.MapTargetNode.IsVisible);

            // An invasion force may not raid, so a base that cannot be invaded gets no mission.
            guadalcanal.InvasionAllowed = false;
            Cmd(WPP.CommandID.SelectTF, tf62);
            Cmd(WPP.CommandID.SelectBase, guadalcanal);
            // No mission at all, not a raid, shows TF 62 is handled as an invasion force.
            Assert.Equal(ShipGroup.MissionType.None, tf62.Mission);
        }

        [Fact]
        public void RouteAfterAFallbackThroughEnemyBasesStaysFriendly()
        {
            _fixture.Run(RouteAfterAFallbackThroughEnemyBasesStaysFriendlyOnGameThread);
        }

        void RouteAfterAFallbackThroughEnemyBasesStaysFriendlyOnGameThread()
        {
            StartDemo();
            TaskForce tf61 = TF("TF 61");
            Cmd(WPP.CommandID.SelectTF, tf61);
            // Ceylon lies past Japanese bases only, so its search falls back to passing them.
            Cmd(WPP.CommandID.HoverBase, Loc("Ceylon"));
            // Port Moresby is nearer past Guadalcanal and Rabaul, but a friendly route runs by Brisbane.
            Cmd(WPP.CommandID.SelectBase, Loc("Port Moresby"));
            Assert.Equal("Patrol at Port Moresby", tf61.MissionText(false));
            // Brisbane on the chosen path shows a friendly route was found after the fallback
            // search for the earlier hover.
            Assert.Contains(Loc("Brisbane"), tf61.MissionPath);
        }

        [Fact]
        public void BaseWithoutANamePictureLetsTheMapInitialize()
        {
            _fixture.Run(BaseWithoutANamePictureLetsTheMapInitializeOnGameThread);
        }

        void BaseWithoutANamePictureLetsTheMapInitializeOnGameThread()
        {
            StartDemo();
            // Clearing one base's name picture checks that Initialize and Draw both cope with a
            // base lacking it.
            Loc("Fiji").MapTextNode.Picture = null;
            _map.Initialize();
            _map.Draw(new GameTime());
        }

        [Fact]
        public void TaskForceListsAllTaskForcesAndActiveForces()
        {
            _fixture.Run(TaskForceListsAllTaskForcesAndActiveForcesOnGameThread);
        }

        void TaskForceListsAllTaskForcesAndActiveForcesOnGameThread()
        {
            StartDemo();
            // Clicking the base's task-force display opens a list for that base, held in the
            // board's _tfList field.
            DisplayTests.Click(_map, Loc("New Caledonia").TFDisplay.ScreenRect.Center);
            TFListPanel list = Field<TFListPanel>(_map, "_tfList");
            Assert.Equal("New Caledonia", list.Title);
            Click(list, "TF 62");                          // selecting a task force starts mission mode
            // Choosing a task force closes the list.
            Assert.Null(list.OwningScreen);
            Assert.Same(TF("TF 62"), Field<TaskForce>(_map, "_selectedTF"));
            DisplayTests.Press(_map, Keys.Escape);
            // Escape ends mission mode by clearing the selected task force.
            Assert.Null(Field<TaskForce>(_map, "_selectedTF"));

            DisplayTests.Press(_map, Keys.T);
            // Read again after T, so the list checked is the one the key opened.
            list = Field<TFListPanel>(_map, "_tfList");
            Assert.Equal("Allied TF", list.Title);
            Assert.Contains("Invade Guadalcanal", Button(list, "TF 62").Text);
            // T again closes the list, and A opens and closes the active ships report the same
            // way.
            DisplayTests.Press(_map, Keys.T);
            Assert.Null(list.OwningScreen);

            DisplayTests.Press(_map, Keys.A);
            Assert.IsType<ActiveShipReportList>(Top());
            DisplayTests.Press(_map, Keys.A);
            Assert.Null(Top());
        }

        [Fact]
        public void EachReportOpensAndClosesBackToTheReportsMenu()
        {
            _fixture.Run(EachReportOpensAndClosesBackToTheReportsMenuOnGameThread);
        }

        void EachReportOpensAndClosesBackToTheReportsMenuOnGameThread()
        {
            StartDemo();
            DisplayTests.Press(_map, Keys.R);
            ReportsMenu menu = Assert.IsType<ReportsMenu>(Top());
            // One expected panel type per menu button in tab order; the last, Resume, is null and
            // the loop stops short of it.
            Type[] reports = { typeof(BattleListPanel), typeof(ReportsMenu.ShipList), typeof(ReportsMenu.ShipList),
                typeof(ReinforcementShipReportList), typeof(ReinforcementShipReportList), typeof(ActiveShipReportList),
                typeof(ActiveShipReportList), typeof(ReportsMenu.BaseList), typeof(ReportsMenu.BaseList),
                typeof(MessageBoxPanel), typeof(ReportsMenu.ShipList), null };   // the last is Resume
            List<DispButton> buttons = Field<List<DispButton>>(menu, "_tabOrder");
            Assert.Equal(reports.Length, buttons.Count);
            // Each report is opened, drawn once and closed with Escape, which must return to the
            // reports menu, not close it.
            for (int i = 0; i < reports.Length - 1; i++)
            {
                DisplayTests.Click(_map, buttons[i].ScreenRect.Center);
                Assert.IsType(reports[i], Top());
                _map.Draw(new GameTime());
                DisplayTests.Press(_map, Keys.Escape);
                Assert.Same(menu, Top());
            }
            // Escape on the menu itself closes it.
            DisplayTests.Press(_map, Keys.Escape);
            Assert.Null(Top());
        }

        [Fact]
        public void ShortcutKeysOpenAndCloseTheStatusPanelsAndToggleRouteLinesAndReplay()
        {
            _fixture.Run(ShortcutKeysOpenAndCloseTheStatusPanelsAndToggleRouteLinesAndReplayOnGameThread);
        }

        void ShortcutKeysOpenAndCloseTheStatusPanelsAndToggleRouteLinesAndReplayOnGameThread()
        {
            StartDemo();
            // Each key and the panel it opens are paired by index.
            Keys[] keys = { Keys.O, Keys.S, Keys.B, Keys.D, Keys.G };
            Type[] panels = { typeof(OilStatusPanel), typeof(SeaLanesPanel), typeof(B29Panel), typeof(DatePanel), typeof(ExecutePanel) };
            for (int i = 0; i < keys.Length; i++)
            {
                DisplayTests.Press(_map, keys[i]);
                Assert.IsType(panels[i], Top());
                _map.Draw(new GameTime());
                // Escape leaves nothing on the stack after each panel.
                DisplayTests.Press(_map, Keys.Escape);
                Assert.Null(Top());
            }
            Assert.False(Field<bool>(_map, "_countdownMode"));   // closing Go stops the countdown

            _map.ShowVictoryPanel();
            Assert.IsType<VictoryPanel>(Top());
            DisplayTests.Press(_map, Keys.Escape);
            Assert.Null(Top());

            // N flips the route web's visibility, whatever it was at the start.
            DispNode routes = Field<DispNode>(_map, "RouteWebParentNode");
            bool shown = routes.IsVisible;
            DisplayTests.Press(_map, Keys.N);
            Assert.Equal(!shown, routes.IsVisible);

            // V shows the start-of-turn message again, whose lines include the Allied greeting.
            DisplayTests.Press(_map, Keys.V);
            AutoFadeMessage replay = Field<AutoFadeMessage>(_map, "StartOfTurnMsg");
            Assert.Contains("Commanding Allied Forces", Field<List<string>>(replay, "_messages"));
        }
    }
}
