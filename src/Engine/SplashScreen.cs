using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using WPPXNA.Disp;

namespace WPPXNA.Engine
{
    /// <summary>
    /// The title screen: the Pacific map with the game's name. After SplashSeconds it opens the
    /// main menu if bShowMainMenu is set. It also stays behind the menus and while a game loads.
    /// </summary>
    public class SplashScreen : State
    {
        public int SplashSeconds;
        /// <summary>Open the main menu once the splash time is up; cleared when it opens.</summary>
        public bool bShowMainMenu = true;

        protected Texture2D _splashImage;
        protected TimeSpan? _startTime;

        public SplashScreen(WPP app)
            : base(app)
        {
        }

        public override void LoadGraphicsContent(bool loadAllContent)
        {
            base.LoadGraphicsContent(loadAllContent);
            _splashImage = theApp.GameContent.Load<Texture2D>("Content\\Backgrounds\\PacificMap");
            if (_rootDispNode != null)
            {
                _rootDispNode.Picture = _splashImage;
            }
        }

        public override void Initialize()
        {
            BuildDisplay();
            base.Initialize();
        }

        /// <summary>The map over the whole screen, the title and the version under it.</summary>
        protected void BuildDisplay()
        {
            CreateRootDispNode();
            _rootDispNode.DispRect = theApp.ScreenRect;
            _rootDispNode.Picture = _splashImage;

            DispNode title = new DispNode();
            title.Font = theApp.TitleFont;
            title.TextColor = theApp.TitleColor;
            title.Text = "War Plan Pacific";
            title.DispRect = new Rectangle(0, theApp.ScreenRect.Height / 12, theApp.ScreenRect.Width, 60);
            _rootDispNode.AddChild(title);

            DispNode version = new DispNode();
            version.Font = theApp.NormalFont;
            version.TextColor = theApp.TitleColor;
            version.Text = theApp.VersionString;
            version.DispRect = new Rectangle(0, theApp.ScreenRect.Height / 12 + 60, theApp.ScreenRect.Width, 30);
            _rootDispNode.AddChild(version);
        }

        public override void Resize()
        {
            if (_rootDispNode != null)
            {
                BuildDisplay();
            }
            base.Resize();
        }

        /// <summary>
        /// Opens the main menu once SplashSeconds have passed since the first update, even when
        /// the flag is set again long after.
        /// </summary>
        public override void Update(GameTime gameTime, KeyboardState kbdState, MouseState mouseState, GamePadState gamepad1State)
        {
            if (_rootDispNode == null)
            {
                BuildDisplay();
            }
            if (_startTime == null)
            {
                _startTime = gameTime.TotalGameTime;
            }
            if (bShowMainMenu && gameTime.TotalGameTime - _startTime.Value >= TimeSpan.FromSeconds(SplashSeconds))
            {
                bShowMainMenu = false;
                MainMenu menu = new MainMenu(theApp);
                menu.DimBackground = true;
                menu.Initialize();
                OpenStackedPanel(menu);
            }
            base.Update(gameTime, kbdState, mouseState, gamepad1State);
        }
    }
}
