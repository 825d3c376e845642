/*
 * Tests the display framework's input rules in two ways. DisplayTests builds bare State and Panel
 * subclasses with no game behind them and feeds them made-up keyboard and mouse frames.
 * MainMenuJobTests drives the real menus of one started game owned by GameFixture. Each of those
 * tests passes its body to GameFixture.Run, so the body runs on the game's own thread and any
 * failure comes back to the test. The Click, Press and Mouse helpers and the reflection helpers
 * Field and Top are shared with the map-board tests.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using WPPXNA.Disp;
using WPPXNA.Elements;
using WPPXNA.Engine;
using Xunit;

// NewGameMenu opens a scenario file for itself alone (File.Open), so no test may read one at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WPPXNA.Tests
{
    /// <summary>Input rules of the display framework, on screens built without a game.</summary>
    public class DisplayTests
    {
        /// <summary>
        /// Panel with no game that records each command it receives instead of acting on it; the
        /// modal flag is set before its root node is made, and Close asks the screen that stacked
        /// it to remove it.
        /// </summary>
        class TestPanel : Panel
        {
            public List<WPP.CommandID> Commands = new List<WPP.CommandID>();
            public TestPanel(bool modal) : base(null)
            {
                bModal = modal;
                CreateRootDispNode();
            }
            public DispNode Root { get { return _rootDispNode; } }
            public override void OnCommand(Point mousePt, WPP.CommandID CommandID, Element eSubject, Element eObject)
            {
                Commands.Add(CommandID);
            }
            public void Close()
            {
                TellOwnerToCloseUs();
            }
        }

        /// <summary>
        /// State with no game that records its commands; its root gets an 800 by 600 rectangle,
        /// which covers every button and click point the tests here use.
        /// </summary>
        class TestState : State
        {
            public List<WPP.CommandID> Commands = new List<WPP.CommandID>();
            public TestState() : base(null)
            {
                CreateRootDispNode();
                _rootDispNode.DispRect = new Rectangle(0, 0, 800, 600);
            }
            public DispNode Root { get { return _rootDispNode; } }
            public override void OnCommand(Point mousePt, WPP.CommandID CommandID, Element eSubject, Element eObject)
            {
                Commands.Add(CommandID);
            }
        }

        /// <summary>
        /// Builds a button that sends id to target when clicked, placed at rect within whatever
        /// node it is added under.
        /// </summary>
        static DispButton Button(Screen target, WPP.CommandID id, Rectangle rect)
        {
            DispButton b = new DispButton();
            b.cmdTarget = target;
            b.cmdID = id;
            b.DispRect = rect;
            return b;
        }

        /// <summary>
        /// A click is two frames at the same point, left button down and then up, the way a real
        /// press and release arrive.
        /// </summary>
        internal static void Click(State s, Point pt)
        {
            GameTime gt = new GameTime();
            s.Update(gt, new KeyboardState(), Mouse(pt, ButtonState.Pressed), new GamePadState());
            s.Update(gt, new KeyboardState(), Mouse(pt, ButtonState.Released), new GamePadState());
        }

        /// <summary>
        /// The key is held for one frame and then released, so it counts as one press; the mouse
        /// stays released at the origin so no click happens meanwhile.
        /// </summary>
        internal static void Press(State s, Keys key)
        {
            GameTime gt = new GameTime();
            s.Update(gt, new KeyboardState(key), Mouse(Point.Zero, ButtonState.Released), new GamePadState());
            s.Update(gt, new KeyboardState(), Mouse(Point.Zero, ButtonState.Released), new GamePadState());
        }

        /// <summary>
        /// Only the left button is set from the argument; the wheel is zero and the other buttons
        /// are released.
        /// </summary>
        internal static MouseState Mouse(Point pt, ButtonState left)
        {
            return new MouseState(pt.X, pt.Y, 0, left, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
        }

        /// <summary>
        /// The click at (50, 50) lands on the state's Exit button, away from the panel's only
        /// button at (300, 300): while the panel is modal nothing reaches the state, and once
        /// bModal is false the same click gets through.
        /// </summary>
        [Fact]
        public void ModalPanelTakesClicksMeantForWhatLiesBelow()
        {
            TestState state = new TestState();
            state.Root.AddChild(Button(state, WPP.CommandID.Exit, new Rectangle(0, 0, 200, 200)));
            TestPanel panel = new TestPanel(true);
            panel.Root.AddChild(Button(panel, WPP.CommandID.Back, new Rectangle(300, 300, 100, 30)));
            state.OpenStackedPanel(panel);

            Click(state, new Point(50, 50));
            Assert.Empty(state.Commands);

            panel.bModal = false;
            Click(state, new Point(50, 50));
            Assert.Equal(new[] { WPP.CommandID.Exit }, state.Commands);
        }

        /// <summary>
        /// The disabled Back button lies inside the enabled Exit button and (20, 20) hits both; no
        /// command at all means the disabled button keeps the click instead of passing it to its
        /// parent.
        /// </summary>
        [Fact]
        public void DisabledButtonSwallowsItsClick()
        {
            TestState state = new TestState();
            DispButton below = Button(state, WPP.CommandID.Exit, new Rectangle(0, 0, 200, 200));
            DispButton disabled = Button(state, WPP.CommandID.Back, new Rectangle(10, 10, 50, 50));
            disabled.Enabled = false;
            state.Root.AddChild(below);
            below.AddChild(disabled);

            Click(state, new Point(20, 20));
            Assert.Empty(state.Commands);
        }

        /// <summary>
        /// The second panel has no buttons and, being modal, would take every click; once it
        /// closes, its owner link is cleared and the click at (10, 10) reaches the first panel's
        /// Resume button, recorded by that panel and not by the state.
        /// </summary>
        [Fact]
        public void ClosingStackedPanelReturnsToTheOneBelow()
        {
            TestState state = new TestState();
            TestPanel first = new TestPanel(true);
            first.Root.AddChild(Button(first, WPP.CommandID.Resume, new Rectangle(0, 0, 100, 30)));
            TestPanel second = new TestPanel(true);
            state.OpenStackedPanel(first);
            state.OpenStackedPanel(second);

            second.Close();
            Assert.Null(second.OwningScreen);
            Click(state, new Point(10, 10));
            Assert.Equal(new[] { WPP.CommandID.Resume }, first.Commands);
        }

        [Fact]
        public void HitTestSkipsHiddenAndIgnoredNodesWithTheirChildren()
        {
            DispNode root = new DispNode();
            root.DispRect = new Rectangle(0, 0, 100, 100);
            DispNode child = new DispNode();
            child.DispRect = new Rectangle(10, 10, 50, 50);
            DispNode grandChild = new DispNode();
            grandChild.DispRect = new Rectangle(5, 5, 10, 10);
            root.AddChild(child);
            child.AddChild(grandChild);
            // Nested rectangles count from the parent's corner: the child covers 10 to 60 and the
            // grandchild 10+5 = 15 to 25, so (18, 18) lies in all three and the deepest node is
            // returned.
            Point pt = new Point(18, 18);
            Assert.Same(grandChild, root.HitTest(pt, null));
            // The node passed second is skipped together with everything under it, so the hit
            // falls back to root.
            Assert.Same(root, root.HitTest(pt, child));
            // Ignoring the child also takes the grandchild out of the test, and an invisible child
            // does the same below.
            child.IgnoreHitTest = true;
            Assert.Same(root, root.HitTest(pt, null));
            child.IgnoreHitTest = false;
            child.IsVisible = false;
            Assert.Same(root, root.HitTest(pt, null));
        }
    }

    /// <summary>
    /// One started game, shared by the tests that go through the real menus. It lives on a thread
    /// of its own, because the graphics context belongs to the thread that made it.
    /// </summary>
    public class GameFixture : IDisposable
    {
        /// <summary>
        /// Actions waiting for the game thread; CompleteAdding at disposal ends the thread's loop.
        /// </summary>
        readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();
        // The tests of the collection run one after another, so one action at a time waits on these.
        readonly AutoResetEvent _done = new AutoResetEvent(false);
        /// <summary>
        /// What the last action threw, written on the game thread and read by Run after _done is
        /// signalled.
        /// </summary>
        ExceptionDispatchInfo _error;
        /// <summary>
        /// Set on the game thread by StartGame; the tests touch it only inside actions passed to
        /// Run.
        /// </summary>
        public WPP Game;

        /// <summary>
        /// A background thread does not keep the test process alive; the game is created through
        /// Run, which waits for its first frame and rethrows if starting fails.
        /// </summary>
        public GameFixture()
        {
            Thread thread = new Thread(Work);
            thread.IsBackground = true;
            thread.Start();
            Run(StartGame);
        }

        /// <summary>The game's thread: runs each action in turn, keeps what it throws and signals its end.</summary>
        void Work()
        {
            // Blocks until an action arrives, and ends once CompleteAdding has been called and the
            // queue is empty.
            foreach (Action a in _work.GetConsumingEnumerable())
            {
                try
                {
                    a();
                }
                catch (Exception e)
                {
                    // Kept instead of rethrown so one failing test does not end the loop and later
                    // actions still run.
                    _error = ExceptionDispatchInfo.Capture(e);
                }
                finally
                {
                    // Signalled after success and failure alike, so Run never waits forever on an
                    // action that threw.
                    _done.Set();
                }
            }
        }

        /// <summary>
        /// RunOneFrame runs a single pass of the game loop before any test looks at the game.
        /// </summary>
        void StartGame()
        {
            Game = new WPP();
            Game.RunOneFrame();
        }

        /// <summary>Runs an action on the game's thread and rethrows what it throws.</summary>
        public void Run(Action action)
        {
            // Cleared before queuing so an error left over from an earlier action is not rethrown
            // here.
            _error = null;
            _work.Add(action);
            _done.WaitOne();
            ExceptionDispatchInfo error = _error;
            if (error != null)
            {
                // Rethrows with the stack trace from the game thread.
                error.Throw();
            }
        }

        public void Dispose()
        {
            // The game is disposed on its own thread first; CompleteAdding then lets Work's loop
            // finish so the thread ends.
            Run(Game.Dispose);
            _work.CompleteAdding();
            _done.Dispose();
        }
    }

    /// <summary>
    /// Every test class marked with this name shares one GameFixture, and xUnit runs their tests
    /// one at a time.
    /// </summary>
    [CollectionDefinition("WPP game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }

    /// <summary>The start-to-main-menu jobs, on the started game (run under Xvfb).</summary>
    [Collection("WPP game")]
    public class MainMenuJobTests
    {
        readonly GameFixture _fixture;

        public MainMenuJobTests(GameFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Walks up from the runtime type because GetField does not return private fields declared
        /// on a base class; the first type that declares name wins, a missing field throws
        /// MissingFieldException and a wrong T throws InvalidCastException.
        /// </summary>
        internal static T Field<T>(object o, string name)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null)
                {
                    return (T)f.GetValue(o);
                }
            }
            throw new MissingFieldException(name);
        }

        /// <summary>
        /// The panel on top of the screen's private _MenuStack, or null when none is open.
        /// </summary>
        internal static Panel Top(Screen s)
        {
            Stack<Panel> stack = Field<Stack<Panel>>(s, "_MenuStack");
            return stack.Count > 0 ? stack.Peek() : null;
        }

        static Point Center(DispButton b)
        {
            return b.ScreenRect.Center;
        }

        /// <summary>The splash, after its seconds are up, with the main menu on top.</summary>
        internal static State SplashWithMainMenu(WPP game)
        {
            // Other tests on this game may have left it on the map: go back as BuyFullGame does.
            game.GotoSplashScreen();
            SplashScreen splash = Assert.IsType<SplashScreen>(game.CurrentState());
            splash.ClosePanelStack();
            splash.bShowMainMenu = true;
            // Two frames, at total game time zero and one hour later, so any delay under an hour
            // that is measured in game time has run out by the second.
            foreach (TimeSpan t in new[] { TimeSpan.Zero, TimeSpan.FromHours(1) })
            {
                splash.Update(new GameTime(t, TimeSpan.Zero), new KeyboardState(),
                    DisplayTests.Mouse(Point.Zero, ButtonState.Released), new GamePadState());
            }
            Assert.IsType<MainMenu>(Top(splash));
            return splash;
        }

        [Fact]
        public void StartShowsMainMenuWithSixButtonsAndResumeDisabled()
        {
            // The body runs on the game's thread, and a failed assertion there is rethrown here by
            // Run.
            _fixture.Run(StartShowsMainMenuWithSixButtonsAndResumeDisabledOnGameThread);
        }

        void StartShowsMainMenuWithSixButtonsAndResumeDisabledOnGameThread()
        {
            State splash = SplashWithMainMenu(_fixture.Game);
            MainMenu menu = (MainMenu)Top(splash);
            List<DispButton> buttons = Field<List<DispButton>>(menu, "_tabOrder");
            Assert.Equal(6, buttons.Count);
            Assert.Equal("Resume", buttons[0].Text);
            Assert.False(buttons[0].Enabled);

            // The mouse highlights the button under it; Tab skips the disabled Resume.
            splash.Update(new GameTime(), new KeyboardState(),
                DisplayTests.Mouse(Center(buttons[2]), ButtonState.Released), new GamePadState());
            // Hovering with the button released is enough to highlight.
            Assert.True(buttons[2].IsHighlighted);
            DisplayTests.Press(splash, Keys.Tab);
            Assert.True(buttons[1].HasFocus);

            // Without a game, Escape leaves the main menu open.
            DisplayTests.Press(splash, Keys.Escape);
            Assert.Same(menu, Top(splash));
            // Drawing the whole menu stack must not throw.
            splash.Draw(new GameTime());
        }

        [Fact]
        public void NewGameOpensNewGameMenuAndBackReturns()
        {
            _fixture.Run(NewGameOpensNewGameMenuAndBackReturnsOnGameThread);
        }

        void NewGameOpensNewGameMenuAndBackReturnsOnGameThread()
        {
            State splash = SplashWithMainMenu(_fixture.Game);
            MainMenu menu = (MainMenu)Top(splash);
            DisplayTests.Click(splash, Center(Field<DispButton>(menu, "newGameButton")));
            NewGameMenu newGame = Assert.IsType<NewGameMenu>(Top(splash));
            splash.Draw(new GameTime());

            DisplayTests.Click(splash, Center(Field<DispButton>(newGame, "backButton")));
            Assert.Same(menu, Top(splash));
        }

        [Fact]
        public void OptionsShowNoDeviceLabelsAndSetSizeResizes()
        {
            _fixture.Run(OptionsShowNoDeviceLabelsAndSetSizeResizesOnGameThread);
        }

        void OptionsShowNoDeviceLabelsAndSetSizeResizesOnGameThread()
        {
            State splash = SplashWithMainMenu(_fixture.Game);
            MainMenu menu = (MainMenu)Top(splash);
            DisplayTests.Click(splash, Center(Field<DispButton>(menu, "optionsMenuButton")));
            OptionsMenu options = Assert.IsType<OptionsMenu>(Top(splash));
            DispButton sound = Field<DispButton>(options, "SoundToggleButton");
            // The test expects no sound device where it runs, so the toggle shows this text and is
            // disabled.
            Assert.Equal("(no sound device)", sound.Text);
            Assert.False(sound.Enabled);

            DisplayTests.Click(splash, Center(Field<DispButton>(options, "SetScreenResolutionButton")));
            SetScreenSizeMenu sizes = Assert.IsType<SetScreenSizeMenu>(Top(splash));
            DisplayTests.Click(splash, Center(Field<DispButton>(sizes, "Set1280x960")));
            Assert.Equal(new Rectangle(0, 0, 1280, 960), _fixture.Game.ScreenRect);
            // Exit saves the chosen size, and the next start reads it back.
            _fixture.Game.SaveUserSettings();
            UserSettings saved = Assert.IsType<UserSettings>(new Parser.TagFactory().Parse("UserSettings.xml"));
            // Deleted before the asserts, so a failing assert does not leave the file in the
            // working directory for later runs.
            File.Delete("UserSettings.xml");
            Assert.Equal(WPP.DisplaySize.m1280x960, saved.PersistedDisplaySize);

            // Back on the sizes menu pops it and shows the options menu again.
            DisplayTests.Click(splash, Center(Field<DispButton>(sizes, "backButton")));
            Assert.Same(options, Top(splash));
        }

        [Fact]
        public void ExitAsksFirstWithAnUnsavedGameAndEscapeClosesTheMenuWithAGame()
        {
            _fixture.Run(ExitAsksFirstWithAnUnsavedGameAndEscapeClosesTheMenuWithAGameOnGameThread);
        }

        void ExitAsksFirstWithAnUnsavedGameAndEscapeClosesTheMenuWithAGameOnGameThread()
        {
            WPP app = _fixture.Game;
            // The scenario comes from a string and is loaded from memory, so no scenario file is
            // opened.
            app.StartNewLocalGame(sides.Japan, app.LoadGameFromStream(new MemoryStream(Encoding.UTF8.GetBytes(ResolutionTests.Scenario(false)))));
            State map = app.CurrentState();
            app.ActiveGame.unsaved = true;
            // Whatever was on top before the menu opened, possibly null; the last Escape must
            // bring it back.
            Panel below = Top(map);

            DisplayTests.Press(map, Keys.M);
            MainMenu menu = Assert.IsType<MainMenu>(Top(map));
            // With a game running, Resume is enabled, unlike on the splash.
            Assert.True(Field<DispButton>(menu, "resumeButton").Enabled);
            DisplayTests.Click(map, Center(Field<DispButton>(menu, "exitButton")));
            AbandonGamePanel ask = Assert.IsType<AbandonGamePanel>(Top(map));
            // No keeps the game and returns to the main menu.
            DisplayTests.Click(map, Center(Field<DispButton>(ask, "noButton")));
            Assert.Same(menu, Top(map));

            // A game flagged bogus may not be resumed by Escape, as by Resume.
            menu.bActiveGameBogus = true;
            DisplayTests.Press(map, Keys.Escape);
            Assert.Same(menu, Top(map));
            menu.bActiveGameBogus = false;

            // With a valid game, Escape closes the main menu as Resume would.
            DisplayTests.Press(map, Keys.Escape);
            Assert.Same(below, Top(map));
            map.Draw(new GameTime());
        }

        [Fact]
        public void BackToTheMainMenuDuringAResolutionEndsIt()
        {
            _fixture.Run(BackToTheMainMenuDuringAResolutionEndsItOnGameThread);
        }

        void BackToTheMainMenuDuringAResolutionEndsItOnGameThread()
        {
            WPP app = _fixture.Game;
            app.StartNewLocalGame(sides.Japan, app.LoadGameFromStream(new MemoryStream(Encoding.UTF8.GetBytes(ResolutionTests.Scenario(false)))));
            app.StartResolutionMode();
            // BuyFullGame's way back drops the game, so no resolution may run on without it
            SplashWithMainMenu(app);
            // Going back to the splash must leave the game in orders mode, not in resolution mode.
            Assert.True(app.IsOrdersMode);
        }

        [Fact]
        public void SpriteWithoutFramesDrawsNothing()
        {
            _fixture.Run(SpriteWithoutFramesDrawsNothingOnGameThread);
        }

        void SpriteWithoutFramesDrawsNothingOnGameThread()
        {
            Texture2D picture = new Texture2D(_fixture.Game.GraphicsDevice, 32, 32);
            SpriteBatch batch = new SpriteBatch(_fixture.Game.GraphicsDevice);
            Rectangle rect = new Rectangle(0, 0, 32, 32);
            batch.Begin();
            // a picture too small for its strip is dropped; a strip of no frames has no phases
            new PictureSprite(picture, 32, 32, 2).Draw(batch, 0, rect, Color.White);
            new PictureSprite(picture, 32, 32, 0).Draw(batch, 1, rect, Color.White);
            // The test passes as long as neither draw throws; the batch and texture are disposed
            // because they hold resources on the shared device.
            batch.End();
            batch.Dispose();
            picture.Dispose();
        }
    }
}
