/*
 * Runs the game as an XNA Game subclass. It picks a window size from the desktop mode and saved
 * user settings, loads fonts, textures and XACT audio, and hands each Update and Draw to one
 * current Engine.State. A private mode of orders, resolution or end of game decides whether Update
 * also advances the active game's current resolution step, and the CurMode setter mirrors that
 * mode into the game. The constructor opens the XML error log and sizes the screen before the
 * graphics manager exists. Initialize then applies the back buffer and loads audio, and the first
 * Update installs the splash screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace WPPXNA
{
    /// <summary>
    /// One instance drives the program: engine states are constructed with it, and loaded games
    /// receive it through theApp, so its public fields act as shared state for them.
    /// </summary>
    public class WPP : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Every member has an explicit value, so reordering or inserting members does not renumber
        /// the others. The Res* commands are numbered apart from DisplaySize: Res1280x960 is 88
        /// here while DisplaySize.m1280x960 is 8, so a cast between the two enums does not map one
        /// resolution to the other.
        /// </summary>
        public enum CommandID
        {
            None = 0,
            MainMenu = 1,
            NewGame = 2,
            SaveGame = 3,
            LoadGame = 4,
            Options = 5,
            Resume = 6,
            Exit = 7,
            PlayAllies = 8,
            PlayJapan = 9,
            PlayBoth = 10,
            NetworkPlay = 11,
            JoinGame = 12,
            Connect = 13,
            Back = 14,
            Dismiss = 15,

            OilReservesPanel = 16,
            SeaLanesPanel = 17,
            B29Panel = 18,
            DatePanel = 19,

            SelectBase = 20,
            HoverBase = 21,
            SelectShipGroup = 22,
            SelectTF = 23,
            SelectShip = 24,
            SelectSquadron = 25,
            SquadronInfo = 26,

            ScrollUp = 27,
            ScrollDown = 28,
            ScrollLeft = 29,
            ScrollRight = 30,

            Disband = 31,
            CreateTF = 32,
            AssignTFMission = 33,
            InvokeTFList = 34,
            SetPatrolMission = 35,
            SetRaidMission = 36,
            SetInvasionMission = 37,
            ExecuteMissions = 38,
            Launch = 39,
            CloseRange = 40,
            HoldRange = 41,
            Withdraw = 42,
            Pursue = 43,
            DontPursue = 44,
            SkipAnimation = 45,
            SelectFile = 46,
            CofirmYes = 47,
            ConfirmNo = 48,
            SoundToggle = 49,
            MusicToggle = 50,
            FullScreenToggle = 51,
            SetScreenSize = 52,
            Reports = 53,
            BattleList = 54,
            AlliedLoses = 55,
            JapaneseLoses = 56,
            AlliedReinforcements = 57,
            JapaneseReinforcements = 58,
            AlliedActiveShips = 59,
            JapaneseActiveShips = 60,
            AlliedBases = 61,
            JapaneseBases = 62,
            ForceSummary = 63,
            BritishWithdrawls = 64,
            ToggleRouteLines = 65,
            ReplayMessages = 66,
            AlliedForces = 67,
            JapaneseForces = 68,
            ActiveForces = 69,
            AllTaskForces = 70,
            ConcentrateLBA = 71,
            ShowBaseSizeInfo = 72,
            EditSavedGameFile = 73,
            OpenFile = 74,
            DeleteFile = 75,
            EditFileName = 76,
            CreateDir = 77,
            ReactionMove = 78,
            SelectBattleReport = 79,
            ShowCredits = 80,
            ResNatural = 81,
            Res1600x1200 = 82,
            Res1920x1080 = 83,
            Res1440x1080 = 84,
            Res1366x1024 = 85,
            Res1365x768 = 86,
            Res1024x768 = 87,
            Res1280x960 = 88,
            BuyFullGame = 89,
        }

        /// <summary>
        /// Values are implicit from none = 0 upward, so inserting a member shifts every later
        /// value. PlayCue has no case for none, so asking for it plays nothing.
        /// </summary>
        public enum AudioCues
        {
            none,
            MenuIn,
            MenuOut,
            Okay,
            Cancel,
            Allies,
            Japanese,
            Sunk,
            Dogfight,
            LBABomberHit,
            LBABomberMiss,
            DiveBomberHit,
            DiveBomberMiss,
            TorpBomberHit,
            TorpBomberMiss,
            TorpedoHit,
            TorpedoMiss,
            ShellFire,
            ShellSplash,
            ShellHit,
            Klaxon,
            StdClick,
            LightClick,
            HeavyClick,
            Error,
            TimerTick,
            ReassignShip,
            MissionAccepted,
        }
        /// <summary>
        /// Only mNatural is explicit; the rest count up from it, giving m1600x1200 = 1 through
        /// m1280x960 = 8. SetDisplaySize stores a value of this enum in the user settings, so
        /// inserting a member renumbers every later one.
        /// </summary>
        public enum DisplaySize
        {
            mNatural = 0,
            m1600x1200,
            m1920x1080,
            m1440x1080,
            m1366x1024,
            m1365x768,
            m1024x768,
            m1280x720,
            m1280x960
        }
        private DisplaySize _curDisplaySize;
        /// <summary>
        /// Filled by CalcAvailDisplaySizes with a fixed list of seven sizes; mNatural and m1280x720
        /// are not in it.
        /// </summary>
        private List<DisplaySize> _availDisplaySizes;
        /// <summary>
        /// Written by CalcInteriorRect from ScreenRect: the interior is a centred area as tall as
        /// the screen, and xOffset is its left edge.
        /// </summary>
        public int xOffset = 0;
        public int xInteriorWidth = 0;
        public int yInteriorHeight = 0;
        /// <summary>
        /// Written only by FindBestGraphicMode, and only true there for a full-screen request on a
        /// desktop at least 16:10 wide.
        /// </summary>
        private bool bIsWideScreen = false;

        /// <summary>
        /// Derives the interior from the screen height with a 1.34 width ratio. For a 1920x1080
        /// screen, the width is (int)(1080 * 1.34) = 1447 and xOffset is (1920 - 1447) / 2 = 236
        /// with integer division. It must be rerun whenever ScreenRect changes.
        /// </summary>
        protected void CalcInteriorRect()
        {
            yInteriorHeight = ScreenRect.Height;
            xInteriorWidth = (int)(yInteriorHeight * 1.34);
            xOffset = (ScreenRect.Width - xInteriorWidth) / 2;
        }

        /// <summary>
        /// Calls FindBestGraphicMode(false) first, which refreshes BestWidth, BestHeight and
        /// bIsWideScreen and writes a CheckGraphicsMode node to the error log; its return value is
        /// not used here. The list is reused and cleared on later calls, so entries from an earlier
        /// run do not pile up.
        /// </summary>
        protected void CalcAvailDisplaySizes()
        {
            FindBestGraphicMode(false);

            if (_availDisplaySizes == null)
            {
                _availDisplaySizes = new List<DisplaySize>();
            }
            else
            {
                _availDisplaySizes.Clear();
            }
            _availDisplaySizes.Add(DisplaySize.m1920x1080);
            _availDisplaySizes.Add(DisplaySize.m1365x768);
            _availDisplaySizes.Add(DisplaySize.m1280x960);
            _availDisplaySizes.Add(DisplaySize.m1600x1200);
            _availDisplaySizes.Add(DisplaySize.m1440x1080);
            _availDisplaySizes.Add(DisplaySize.m1366x1024);
            _availDisplaySizes.Add(DisplaySize.m1024x768);
        }
        /// <summary>
        /// Maps the enum to a pixel size and records it as the persisted size. It then resizes
        /// ScreenRect, the interior, the back buffer and the states in that order, so the states
        /// see the new ScreenRect when Resize runs.
        /// </summary>
        public void SetDisplaySize(DisplaySize sizeToSet)
        {
            int newWidth = ScreenRect.Width;
            int newHeight = ScreenRect.Height;

            // newWidth and newHeight start from the current ScreenRect. A value without a case,
            // such as m1280x720, therefore keeps the present size while still being saved as the
            // persisted size.
            switch(sizeToSet)
            {
                case DisplaySize.m1600x1200:
                    newWidth = 1600;
                    newHeight = 1200;
                    break;
                case DisplaySize.m1365x768:
                    newWidth = 1365;
                    newHeight = 768;
                    break;
                case DisplaySize.m1920x1080:
                    newWidth = 1920;
                    newHeight = 1080;
                    break;
                case DisplaySize.m1440x1080:
                    newWidth = 1440;
                    newHeight = 1080;
                    break;
                case DisplaySize.m1366x1024:
                    newWidth = 1366;
                    newHeight = 1024;
                    break;
                case DisplaySize.m1280x960:
                    newWidth = 1280;
                    newHeight = 960;
                    break;
                case DisplaySize.m1024x768:
                    newWidth = 1024;
                    newHeight = 768;
                    break;
                // mNatural uses the desktop's current display mode rather than a fixed size.
                case DisplaySize.mNatural:
                    DisplayMode mode = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
                    newWidth = mode.Width;
                    newHeight = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;
                    break;
            }
            // _currentUserSettings must already be loaded; the constructor loads it before its
            // first call here.
            _currentUserSettings.PersistedDisplaySize = sizeToSet;
            ScreenRect = new Rectangle(0, 0, newWidth, newHeight);
            CalcInteriorRect();
            // The constructor calls this method before the GraphicsDeviceManager is created, so
            // graphics is still null then and only ScreenRect changes. Initialize applies that
            // size to the back buffer later.
            if (null != graphics)
            {
                graphics.PreferredBackBufferHeight = newHeight;
                graphics.PreferredBackBufferWidth = newWidth;
                graphics.ApplyChanges();
            }
            ResizeStates();
        }
        /// <summary>
        /// Resizes the current state and also the cached map board, so the map's layout matches the
        /// new screen even while another state, such as the splash screen, is current.
        /// </summary>
        protected void ResizeStates()
        {
            if (null != curState)
            {
                curState.Resize();
            }
            if (null != _mapState)
            {
                _mapState.Resize();
            }
        }

        /// <summary>
        /// True only when all three XACT objects exist. Initialize sets all three to null when any
        /// of them fails to load.
        /// </summary>
        public bool IsAudioAvailable
        {
            get
            {
                return null != _audioEngine
                    && null != _waveBank
                    && null != _soundBank;
            }
        }

        /// <summary>
        /// When true, ToggleFullScreen first recomputes the best mode for the window state it is
        /// switching to.
        /// </summary>
        public bool _useDefaultDisplaySize = true;
        private enum Mode
        {
            Orders,
            AIPlanning,
            Resolution,
            EndGame
        };
        /// <summary>
        /// Backing field, written by this setter, SetModeFromActiveGame and GotoSplashScreen.
        /// Writing the field directly skips the side effects in the CurMode setter.
        /// </summary>
        private Mode _curMode;
        /// <summary>
        /// Setting the mode keeps the active game's ResolutionMode flag equal to whether the mode
        /// is Resolution, which SetModeFromActiveGame reads back after a load. When
        /// bDeferredShowBeginTurnMessage is set and the map board is current, any mode change also
        /// calls ShowBeginTurnMessage with a false argument.
        /// </summary>
        private Mode CurMode
        {
            get { return _curMode; }
            set {
                _curMode = value;
                if (null != _activeGame)
                {
                    _activeGame.ResolutionMode = Mode.Resolution == _curMode;
                }
                if ( bDeferredShowBeginTurnMessage
                    && curState is Engine.MapBoard )
                {
                    Engine.MapBoard mapBoard = curState as Engine.MapBoard;
                    if (null != mapBoard)
                    {
                        mapBoard.ShowBeginTurnMessage(false);
                    }
                }
            }
        }
        /// <summary>
        /// True only in the orders phase; Resolution and EndGame both return false.
        /// </summary>
        public bool IsOrdersMode
        {
            get
            {
                return Mode.Orders == _curMode;
            }
        }
        /// <summary>
        /// Rebuilds the mode from a freshly loaded game. A winner takes precedence, so a game with
        /// a winner goes to EndGame even if its ResolutionMode flag is set. Otherwise a set flag
        /// resumes resolution, and ReInitResolutionMode restarts its step state. The field is
        /// written directly, so ResolutionMode is not rewritten and no begin-turn message is
        /// triggered. With no active game the mode is left unchanged.
        /// </summary>
        protected void SetModeFromActiveGame()
        {
            if (_activeGame != null)
            {
                Elements.sides winner = _activeGame.Winner;
                if (Elements.sides.None != winner)
                {
                    _curMode = Mode.EndGame;
                }
                else if (_activeGame.ResolutionMode)
                {
                    _curMode = Mode.Resolution;
                    _activeGame.ReInitResolutionMode();
                }
                else
                {
                    _curMode = Mode.Orders;
                }
            }
        }
        /// <summary>
        /// Goes through the setter, which clears the game's ResolutionMode flag. While the mode
        /// stays EndGame and the map board is current, every active Update calls ShowVictoryPanel.
        /// </summary>
        public void EndGame()
        {
            CurMode = Mode.EndGame;
        }
        /// <summary>
        /// Read only by the CurMode setter. While it is set and the map board is current, each mode
        /// change calls ShowBeginTurnMessage.
        /// </summary>
        public bool bDeferredShowBeginTurnMessage = false;

        /// <summary>
        /// Created in the constructor after the starting screen size is chosen. It is null before
        /// that, which SetDisplaySize checks.
        /// </summary>
        private GraphicsDeviceManager graphics;
        private ContentManager content;

        /// <summary>
        /// The full back-buffer rectangle, always at origin 0,0; CalcInteriorRect and
        /// ScreenAspectRatio work from it.
        /// </summary>
        public Rectangle ScreenRect;
        /// <summary>
        /// Fixed limits set by CheckDevCaps rather than queried from the graphics device, and
        /// logged there.
        /// </summary>
        public int _maxTextureHeight = 0;
        public int _maxTextureWidth = 0;
        public int _maxTextureAspectRatio = 0;
        public int _maxPrimitiveCount = 0;
        /// <summary>
        /// Output of FindBestGraphicMode, read by the constructor and ToggleFullScreen right after
        /// each call.
        /// </summary>
        private int BestWidth = 0;
        private int BestHeight = 0;

        /// <summary>
        /// Null only until the constructor loads it. SoundsOn and MusicOn check for null because
        /// the constructor sets them once before the load.
        /// </summary>
        private Elements.UserSettings _currentUserSettings = null;

        /// <summary>
        /// Backing fields for SoundsOn and MusicOn. PlayCue and PlayMusic check these before
        /// touching the sound bank.
        /// </summary>
        protected bool _soundsOn = false;
        protected bool _musicOn = false;

        private AudioEngine _audioEngine;
        private WaveBank _waveBank;
        private SoundBank _soundBank;
        private Cue _MenuInCue;
        private Cue _MenuOutCue;
        /// <summary>
        /// The music cue now playing; PlayMusic replaces it and HaltMusic clears it.
        /// </summary>
        private Cue _currentMusicCue;
        /// <summary>
        /// Cue names PlayCue uses for menu sounds. Initialize sets them, and SetSoundCuesForSide
        /// sets them again when a game starts or loads.
        /// </summary>
        private string _MenuInCueName;
        private string _MenuOutCueName;
        /// <summary>
        /// Keep the last random variant PlayCue chose for the dogfight and shell-fire sounds.
        /// </summary>
        private uint nextDogfight;
        private uint nextShellFire;

        /// <summary>
        /// Created on the first Update and reused as the holding state while games load;
        /// GotoSplashScreen recreates it if it is null.
        /// </summary>
        private Engine.SplashScreen splash;
        /// <summary>
        /// Read only in Update's startup step. RevertToInitialize sets it to 0, so a restart passes
        /// 0 seconds to the new splash screen.
        /// </summary>
        private int SecondsToShowSplash;
        private SpriteBatch sbTest;
        /// <summary>
        /// Built lazily by MapState. StartNewLocalGame, LoadLocalGame and LoadNetworkGame drop it,
        /// so the next ShowMainMap builds a fresh board.
        /// </summary>
        private Engine.MapBoard _mapState;
        /// <summary>
        /// Intro tune waiting to start; None means nothing is pending. Update plays it about 250 ms
        /// after it is set, then resets it to None.
        /// </summary>
        private MusicCues introMusic;

        /// <summary>
        /// Total game time from the latest Update or Draw, used as the time stamp in
        /// logErrorWriteEventWithTime.
        /// </summary>
        public TimeSpan LastRealTime;

        public SpriteFont PanelHeading;
        public SpriteFont MenuFont;
        public SpriteFont SmallMenuFont;
        public SpriteFont NormalFont;
        public SpriteFont SmallFont;
        public SpriteFont TitleFont;
        public Texture2D BlueGradient1;
        public Color TitleColor;
        public Color MenuNormalColor;
        public Color MenuHighlightColor;
        public Color MenuSelectedColor;
        public Color MenuDisabledColor;

        /// <summary>
        /// bInStartup makes the next Update build and show a fresh splash screen. It starts true,
        /// and RevertToInitialize sets it again.
        /// </summary>
        private bool bInStartup;
        /// <summary>
        /// Tells SetCurrentState whether to load and unload state graphics on a switch. It is true
        /// between LoadGraphicsContent and UnloadGraphicsContent.
        /// </summary>
        private bool bGraphicsLoaded;
        /// <summary>
        /// The one state that receives Update and Draw. Change it only through SetCurrentState, so
        /// the old state is deinitialized and graphics move with the switch.
        /// </summary>
        private Engine.State curState;
        /// <summary>
        /// Null when no game is loaded. Methods such as UpdateResolutions, CurrentBattleBoard and
        /// the resolution-step helpers require it to be non-null.
        /// </summary>
        protected Elements.GameNode _activeGame;
        /// <summary>
        /// Side the local player controls. Both means one player runs both sides, which
        /// IsPlayingSide accepts for either side.
        /// </summary>
        public Elements.sides PlayAs;

        /// <summary>
        /// State of the asynchronous storage-device selector: _GameStorageRequested is true while a
        /// request is pending, and Update polls _gameStorageResult until it completes.
        /// </summary>
        private StorageDevice _saveGameDevice;
        private bool _GameStorageRequested;
        private bool _bAutosaving;
        private IAsyncResult _gameStorageResult;

        /// <summary>
        /// Sets fixed device limits, rebuilds the display-size list, and writes a devCaps node with
        /// the four values to the error log. The log must already be open, which the constructor
        /// ensures by calling WriteErrorLog first.
        /// </summary>
        private void CheckDevCaps()
        {
            _maxTextureHeight = 4096;
            _maxTextureWidth = 4096;
            _maxTextureAspectRatio = 2048;
            _maxPrimitiveCount = 1048575;

            CalcAvailDisplaySizes();

            LogErrorOpenNode("devCaps");
            LogErrorWriteAttribute("MaxTextureHeight", _maxTextureHeight.ToString() );
            LogErrorWriteAttribute("MaxTextureWidth", _maxTextureWidth.ToString());
            LogErrorWriteAttribute("MaxTextureAspectRatio", _maxTextureAspectRatio.ToString());
            LogErrorWriteAttribute("MaxPrimitiveCount", _maxPrimitiveCount.ToString());
            LogErrorCloseNode();
        }
        /// <summary>
        /// MonoGame offers Depth24Stencil8 as its only stencil format.
        /// </summary>
        private DepthFormat SelectStencilMode()
        {
            return DepthFormat.Depth24Stencil8;
        }
        /// <summary>
        /// Width over height as a float; for example, 1920/1080 is about 1.78 and 1024/768 about
        /// 1.33. Because this is float division, a zero height gives infinity rather than an
        /// exception.
        /// </summary>
        public float ScreenAspectRatio
        {
            get
            {
                return ((float)ScreenRect.Width / (float)ScreenRect.Height);
            }
        }

        /// <summary>
        /// Chooses BestWidth and BestHeight from the desktop's current display mode and logs the
        /// result. It returns true when the chosen size reaches the desktop height, and the
        /// constructor takes that as the cue to go full screen.
        /// </summary>
        protected bool FindBestGraphicMode(bool bFullScreen)
        {
            int maxWidth, maxHeight;
            bool bFoundSmallScreen = false;

            DisplayMode curMode = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
            maxWidth = curMode.Width;
            maxHeight = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;

            bFoundSmallScreen = false;
            bIsWideScreen = false;

            // Full screen simply takes the desktop size. The wide-screen test is width over height
            // of at least 1.6: 1920x1200 gives exactly 1.6 and counts, while 1600x1200 gives 1.33
            // and does not. This branch always returns true.
            if (bFullScreen)
            {
                BestHeight = maxHeight;
                BestWidth = maxWidth;
                double aspectTest = (double)maxWidth / (double)maxHeight;
                bIsWideScreen = aspectTest >= (16.0 / 10.0);
                bFoundSmallScreen = true;
            }
            else
            {
                // Windowed sizes step down by desktop height, then by width, falling back to
                // 1024x768. A 1600x1200 desktop fails the 1920 width test and takes 1600x1200. A
                // 1280x1024 desktop takes 1024x768 because its width is under 1366.
                if (maxHeight >= 1080)
                {
                    if (maxWidth >= 1920)
                    {
                        // A 1920-wide desktop gets a window 1050 high. On a 1920x1080 desktop the
                        // height test below therefore fails, and the game starts windowed.
                        BestHeight = 1050;
                        BestWidth = 1920;
                    }
                    else if ((maxHeight >= 1200) && (maxWidth >= 1600))
                    {
                        BestHeight = 1200;
                        BestWidth = 1600;
                    }
                    else if (maxWidth >= 1440)
                    {
                        BestHeight = 1080;
                        BestWidth = 1440;
                    }
                    else if (maxWidth >= 1366)
                    {
                        BestWidth = 1366;
                        BestHeight = 1024;
                    }
                    else
                    {
                        BestWidth = 1024;
                        BestHeight = 768;
                    }
                }
                else if (maxHeight >= 1024)
                {
                    if (maxWidth >= 1366)
                    {
                        BestWidth = 1366;
                        BestHeight = 1024;
                    }
                    else
                    {
                        BestWidth = 1024;
                        BestHeight = 768;
                    }
                }
                else if (maxHeight >= 768)
                {
                    if (maxWidth >= 1365)
                    {
                        BestWidth = 1365;
                        BestHeight = 768;
                    }
                    else
                    {
                        BestWidth = 1024;
                        BestHeight = 768;
                    }
                }
                else
                {
                    BestWidth = 1024;
                    BestHeight = 768;
                }
                // True when the chosen height reaches the desktop height. A 1366x768 desktop picks
                // 1365x768, and 768 >= 768, so the result is true. A 1920x1200 desktop picks
                // 1920x1050 and returns false. On a desktop under 768 high, the 1024x768 fallback
                // also returns true.
                if (BestHeight >= maxHeight)
                {
                    bFoundSmallScreen = true;
                }
            }
            LogErrorOpenNode("CheckGraphicsMode");
            LogErrorWriteAttribute("CurrentDispWidth", maxWidth.ToString());
            LogErrorWriteAttribute("CurrentDispHeight", maxHeight.ToString());
            LogErrorWriteAttribute("BestWidth", BestWidth.ToString());
            LogErrorWriteAttribute("BestHeight", BestHeight.ToString());
            LogErrorCloseNode();
            return bFoundSmallScreen;
        }

        /// <summary>
        /// Parses UserSettings.xml through the tag factory. When parsing yields nothing, or a root
        /// of another element type, a new default UserSettings is returned instead of null.
        /// </summary>
        private Elements.UserSettings LoadUserSettings()
        {
            Parser.TagFactory tf = new Parser.TagFactory();
            Elements.Element elem = tf.Parse("UserSettings.xml");

            if (null != elem && elem is Elements.UserSettings)
            {
                return elem as Elements.UserSettings;
            }
            else
            {
                return new Elements.UserSettings();
            }


        }


        /// <summary>
        /// FileMode.Create truncates an existing file, so the settings file is fully rewritten from
        /// the current object. Nothing is written while the settings are null.
        /// </summary>
        public void SaveUserSettings()
        {
            if (null != _currentUserSettings)
            {
                FileStream strm = File.Open("UserSettings.xml", FileMode.Create);

                _currentUserSettings.WriteSettingsToStream(strm);
                strm.Close();
                strm.Dispose();
            }
        }

        /// <summary>
        /// Reports false until the settings are loaded.
        /// </summary>
        public bool WriteNetLog
        {
            get
            {
                if (null != _currentUserSettings)
                    return _currentUserSettings.WriteNetLog;

                return false;
            }
        }

        /// <summary>
        /// One generator shared by PlayRandomMusic and by the random dogfight and shell-fire picks
        /// in PlayCue.
        /// </summary>
        private System.Random rand = new Random();

        public enum MusicCues { None, MorningInThePacific, FleetsAtSea, SetTheMood, AlliedIntro, IJNIntro };
        /// <summary>
        /// TimeSpan.Zero means no start time has been scheduled yet for the pending intro.
        /// </summary>
        private System.TimeSpan timeToPlayIntro = System.TimeSpan.Zero;

        /// <summary>
        /// stopwatch1 is started by BeginReceiveBattles. Start on a running Stopwatch leaves it
        /// running, so repeated calls keep accumulating time.
        /// </summary>
        protected System.Diagnostics.Stopwatch stopwatch1 = new System.Diagnostics.Stopwatch();
        protected System.Diagnostics.Stopwatch stopwatch2 = new System.Diagnostics.Stopwatch();
        public System.Diagnostics.Stopwatch stopwatchX = new System.Diagnostics.Stopwatch();
        public System.Diagnostics.Stopwatch stopwatchY = new System.Diagnostics.Stopwatch();

        /// <summary>
        /// The order matters. The error log opens first so later steps can write nodes to it.
        /// Settings load before the sound flags and screen size are read from them. ScreenRect is
        /// settled before the GraphicsDeviceManager is created. IsFixedTimeStep is false, so Update
        /// and Draw run once per frame with variable elapsed time.
        /// </summary>
        public WPP()
        {
            bWriteErrorLog = true;
            curState = null;
            bInStartup = true;
            bGraphicsLoaded = false;
            _activeGame = null;
            SecondsToShowSplash = 4;
            _GameStorageRequested = false;
            _bAutosaving = false;
            // The settings are still null here, so these setters only store the flags; the loaded
            // settings overwrite them a few lines below.
            this.SoundsOn = true;
            this.MusicOn = true;
            base.IsFixedTimeStep = false;
            WriteErrorLog();

            _currentUserSettings = LoadUserSettings();

            // Assigning through the setters writes the volume back into the settings as 1.0 or
            // 0.0. A false MusicOn calls HaltMusic, which does nothing while no music cue exists.
            this.SoundsOn = _currentUserSettings.IsSoundOn;
            this.MusicOn = _currentUserSettings.IsMusicOn;
            _currentUserSettings.IsFullScreen = false;  // Fix to not Full on Load

            // Starting size. FindBestGraphicMode below also writes a CheckGraphicsMode node to the
            // log.
            ScreenRect = new Rectangle(0, 0, 1024, 768);
            bool bUseBest = FindBestGraphicMode(false);
            // Cleared above, IsFullScreen is always false here. The best-mode size is used when
            // the window would not fit or the settings ask for the default resolution; otherwise
            // the persisted size is used.
            if ( bUseBest || _currentUserSettings.IsFullScreen || _currentUserSettings.UseDefaultScreenResolution )
            {
                // When the best windowed size already reaches the desktop height, the settings'
                // IsFullScreen is set back to true for this case. Otherwise the best size is used
                // only because the settings ask for the default resolution.
                if (bUseBest)
                {
                    _currentUserSettings.IsFullScreen = true;
                }
                ScreenRect = new Rectangle(0, 0, BestWidth, BestHeight);
            }
            else
            {
                SetDisplaySize(_currentUserSettings.PersistedDisplaySize);
            }
            CalcInteriorRect();

            // Creating the manager registers it with this Game; the back-buffer size is applied
            // later in Initialize.
            graphics = new GraphicsDeviceManager(this);

            // The manager has no root directory, which is why every asset name in this class
            // starts with Content\\.
            content = new ContentManager(Services);
            // Runs CalcAvailDisplaySizes, which calls FindBestGraphicMode(false) again and so
            // rewrites BestWidth and BestHeight with the same windowed choice.
            CheckDevCaps();
            graphics.PreferredDepthStencilFormat = SelectStencilMode();

            // Full screen is requested only when the best size reached the desktop height.
            if (bUseBest)
            {
                graphics.IsFullScreen = true;
            }
        }

        /// <summary>
        /// Setting the flag also stores the sound volume in the settings, as 1.0 or 0.0, once they
        /// exist.
        /// </summary>
        public bool SoundsOn
        {
            get { return _soundsOn; }
            set 
            { 
                _soundsOn = value;
                if (null != _currentUserSettings)
                {
                    _currentUserSettings.SoundVolume = _soundsOn ? 1.0f : 0.0f;
                }
            }
        }

        /// <summary>
        /// Turning music off stops the current cue at once. Turning it on starts nothing until the
        /// next PlayMusic call.
        /// </summary>
        public bool MusicOn
        {
            get { return _musicOn; }
            set 
            { 
                _musicOn = value;
                if (!_musicOn)
                {
                    HaltMusic();
                }

                if (null != _currentUserSettings)
                {
                    _currentUserSettings.MusicVolume = _musicOn ? 1.0f : 0.0f;
                }
            }
        }

        /// <summary>
        /// Queues an intro tune for Update rather than playing it. trackNum is 0 to 9 from 10 *
        /// NextDouble(), so each of the three tunes has a one-in-ten chance, and the other seven
        /// outcomes queue None, which plays nothing. For example, NextDouble() = 0.15 gives 1,
        /// which queues MorningInThePacific.
        /// </summary>
        public void PlayRandomMusic()
        {
            uint trackNum = (uint)(10 * rand.NextDouble());
            switch (trackNum)
            {
                case 0:
                    introMusic = MusicCues.FleetsAtSea;
                    break;
                case 1:
                    introMusic = MusicCues.MorningInThePacific;
                    break;
                case 2:
                    introMusic = MusicCues.SetTheMood;
                    break;
                default:
                    introMusic = MusicCues.None;
                    break;
            }
        }

        /// <summary>
        /// Does nothing when music is off. A cue without a case, including None, leaves nextCue
        /// null, so the music already playing continues.
        /// </summary>
        public void PlayMusic(MusicCues cue)
        {
            if (this.MusicOn)
            {
                Cue nextCue = null;
                Cue curCue = null;

                switch (cue)
                {
                    case MusicCues.MorningInThePacific:
                        nextCue = _soundBank.GetCue("Morning_In_the_Pacific");
                        break;
                    case MusicCues.FleetsAtSea:
                        nextCue = _soundBank.GetCue("Fleets_at_Sea");
                        break;
                    case MusicCues.SetTheMood:
                        nextCue = _soundBank.GetCue("SetTheMood");
                        break;
                    case MusicCues.AlliedIntro:
                        nextCue = _soundBank.GetCue("Allied_Intro");
                        break;
                    case MusicCues.IJNIntro:
                        nextCue = _soundBank.GetCue("IJN_Intro");
                        break;
                }
                // The previous cue is stopped as authored before the new one starts. The field
                // then holds the newest cue, so HaltMusic can stop it.
                if (null != nextCue)
                {
                    curCue = _currentMusicCue;
                    if (null != curCue && curCue != nextCue)
                    {
                        curCue.Stop(AudioStopOptions.AsAuthored);
                    }
                    _currentMusicCue = nextCue;
                    nextCue.Play();
                }
            }
        }

        /// <summary>
        /// Stops and forgets the current music cue; with no music playing it does nothing.
        /// </summary>
        public void HaltMusic()
        {
            if (null != _currentMusicCue)
            {
                _currentMusicCue.Stop(AudioStopOptions.AsAuthored);
                _currentMusicCue = null;
            }
        }
        /// <summary>
        /// Plays a one-shot XACT cue by name when sounds are on. The sound bank is not checked
        /// here; when audio fails to load, Initialize turns SoundsOn off, which skips this switch.
        /// </summary>
        public void PlayCue(AudioCues cue)
        {
            if (this.SoundsOn)
            {
                switch (cue)
                {
                    case AudioCues.MenuIn:
                        _soundBank.PlayCue(_MenuInCueName);
                        break;
                    case AudioCues.MenuOut:
                        _soundBank.PlayCue(_MenuOutCueName);
                        break;
                    // Okay and Cancel reuse the menu-out cue name, so they follow
                    // SetSoundCuesForSide too.
                    case AudioCues.Okay:
                        _soundBank.PlayCue(_MenuOutCueName);
                        break;
                    case AudioCues.Cancel:
                        _soundBank.PlayCue(_MenuOutCueName);
                        break;
                    // Both side choices and StdClick play the same Click cue. HeavyClick and Error
                    // share Halt, and ReassignShip and MissionAccepted share Reassigned.
                    case AudioCues.Allies:
                        _soundBank.PlayCue("Click");
                        break;
                    case AudioCues.Japanese:
                        _soundBank.PlayCue("Click");
                        break;
                    case AudioCues.Sunk:
                        _soundBank.PlayCue("sunk");
                        break;
                    case AudioCues.Dogfight:
                        // rand.NextDouble() is in [0,1), so 100*r is in [0,100) and its remainder
                        // mod 3 truncates to 0, 1 or 2. Example: r=0.75 gives 75 % 3 = 0, which
                        // plays Dogfight1.
                        nextDogfight = (uint)(100 * rand.NextDouble() % 3);
                        switch (nextDogfight)
                        {
                            case 0:
                                _soundBank.PlayCue("Dogfight1");
                                break;
                            case 1:
                                _soundBank.PlayCue("Dogfight2");
                                break;
                            case 2:
                                _soundBank.PlayCue("Dogfight3");
                                break;
                        }
                        break;

                    case AudioCues.LBABomberHit:
                        _soundBank.PlayCue("LBAHit");
                        break;
                    case AudioCues.LBABomberMiss:
                        _soundBank.PlayCue("LBAMiss");
                        break;
                    case AudioCues.DiveBomberHit:
                        _soundBank.PlayCue("DiveBomberHit");
                        break;
                    case AudioCues.DiveBomberMiss:
                        _soundBank.PlayCue("DiveBomberMiss");
                        break;
                    case AudioCues.TorpBomberHit:
                        _soundBank.PlayCue("TorpedoBomberHit");
                        break;
                    case AudioCues.TorpBomberMiss:
                        _soundBank.PlayCue("TorpedoBomberMiss");
                        break;
                    case AudioCues.TorpedoHit:
                        _soundBank.PlayCue("TorpedoHit");
                        break;
                    case AudioCues.TorpedoMiss:
                        _soundBank.PlayCue("TorpedoWake");
                        break;

                     case AudioCues.ShellFire:
                        // Same 0..2 selection as the dogfight sound. Example: r=0.25 gives 25 % 3
                        // = 1, which plays Shellfire2.
                        nextShellFire = (uint)(100 * rand.NextDouble() % 3);
                        switch (nextShellFire)
                        {
                            case 0:
                                _soundBank.PlayCue("Shellfire1");
                                break;
                            case 1:
                                _soundBank.PlayCue("Shellfire2");
                                break;
                            case 2:
                                _soundBank.PlayCue("Shellfire3");
                                break;
                        }
                        break;
                    case AudioCues.ShellSplash:
                        _soundBank.PlayCue("ShellSplash");
                        break;
                    case AudioCues.ShellHit:
                        _soundBank.PlayCue("Explosion");
                        break;

                    case AudioCues.Klaxon:
                        _soundBank.PlayCue("Klaxon");
                        break;
                    case AudioCues.StdClick:
                        _soundBank.PlayCue("Click");
                        break;
                    case AudioCues.LightClick:
                        _soundBank.PlayCue("Snare");
                        break;
                    case AudioCues.HeavyClick:
                        _soundBank.PlayCue("Halt");
                        break;

                    case AudioCues.Error:
                        _soundBank.PlayCue("Halt");
                        break;
                    case AudioCues.TimerTick:
                        _soundBank.PlayCue("Timer");
                        break;
                    case AudioCues.ReassignShip:
                    case AudioCues.MissionAccepted:
                        _soundBank.PlayCue("Reassigned");
                        break;
                }
            }
        }
        protected override void Initialize()
        {
            try
            {
                // Call the function to set the graphics device
                // to the size of the application window
                graphics.PreferredBackBufferWidth = this.ScreenRect.Width;
                graphics.PreferredBackBufferHeight = this.ScreenRect.Height;
                // This overrides the full-screen request made in the constructor, so the first
                // ApplyChanges gives a window of ScreenRect's size.
                graphics.IsFullScreen = false;
                graphics.ApplyChanges();

                Window.Title = "War Plan Pacific";
                IsMouseVisible = true;
                // Binds mouse input to this window's handle, so Mouse.GetState in Update reads
                // positions relative to it.
                Mouse.WindowHandle = Window.Handle;

                try
                {
                    // The three XACT files load in order: engine settings, then the wave bank,
                    // then the sound bank that names the cues. A failure in any of them is caught
                    // below. Sounds and music are turned off and all three are nulled, so
                    // IsAudioAvailable reports false and the game continues without audio.
                    _audioEngine = new AudioEngine("Content\\Audio\\WPPGameAudio.xgs");
                    _waveBank = new WaveBank(_audioEngine, "Content\\Audio\\Wave Bank.xwb");
                    _soundBank = new SoundBank(_audioEngine, "Content\\Audio\\Sound Bank.xsb");
                    _MenuInCueName = "Snare";
                    _MenuOutCueName = "Click";
                    _MenuInCue = _soundBank.GetCue(_MenuInCueName);
                    _MenuOutCue = _soundBank.GetCue(_MenuOutCueName);
                }
                catch (Exception)
                {
                    this.SoundsOn = false;
                    this.MusicOn = false;
                    _audioEngine = null;
                    _waveBank = null;
                    _soundBank = null;
                }

                // Any exception in this method, including one from base.Initialize, is logged
                // and rethrown, so the game does not run on without a device or content.
                base.Initialize();
            }
            catch (Exception e)
            {
                string s = "Graphics Initialization Error:  ";
                s += e.Message;
                logErrorWriteEvent(s, e);
                throw;
            }
        }    

        /// <summary>
        /// Forwards a refresh to the current state. Any exception is logged as a refresh error and
        /// not rethrown.
        /// </summary>
        public void Refresh()
        {
            try
            {
                if (null != curState)
                {
                    curState.Refresh();
                }
            }
            catch (Exception e)
            {
                string s = "refresh Error:  ";
                s += e.Message;
                logErrorWriteEvent(s, e);
            }
        }

        /// <summary>
        /// MonoGame's content load at start-up: a full load of the graphics content.
        /// </summary>
        protected override void LoadContent()
        {
            LoadGraphicsContent(true);
        }

        /// <summary>
        /// With loadAllContent true, it loads the shared fonts, menu colours and background, then
        /// lets the current state load its own content. Any exception is logged and swallowed, so
        /// an asset that fails leaves that field, and any loaded after it, unset without stopping
        /// the game.
        /// </summary>
        protected void LoadGraphicsContent(bool loadAllContent)
        {
            try
            {
                // The flag is set before loading starts, so SetCurrentState treats graphics as
                // loaded from this point, even if a load below throws.
                bGraphicsLoaded = true;
                if (loadAllContent)
                {
                    // Load all fonts here...
                    PanelHeading = content.Load<SpriteFont>("Content\\Fonts\\PanelHeading");
                    MenuFont = content.Load<SpriteFont>("Content\\Fonts\\MenuFont");
                    SmallMenuFont = content.Load<SpriteFont>("Content\\Fonts\\SmallMenuFont");
                
                    NormalFont = content.Load<SpriteFont>("Content\\Fonts\\Normal");
                    SmallFont = content.Load<SpriteFont>("Content\\Fonts\\Small");
                    TitleFont = content.Load<SpriteFont>("Content\\Fonts\\TitleFont");

                    TitleColor = Color.Navy;
                    // Opaque RGBA colours: white for normal menu items, yellow for highlighted,
                    // red for selected and grey 120 for disabled.
                    MenuNormalColor = new Color(255, 255, 255, 255 );
                    MenuHighlightColor = new Color(255, 255, 0, 255);
                    MenuSelectedColor = new Color(255, 0, 0, 255 );
                    MenuDisabledColor = new Color(120, 120, 120, 255);

                    BlueGradient1 = content.Load<Texture2D>("Content\\Backgrounds\\BlueGradient1");
                }


                if (null != curState)
                {
                    curState.LoadGraphicsContent(loadAllContent);
                }
            }
            catch (Exception e)
            {
                string s = "LoadGraphicsContent Error:  ";
                s += e.Message;
                logErrorWriteEvent(s, e);
            }
        }

        /// <summary>
        /// MonoGame's content unload at shut-down: a full unload of the graphics content.
        /// </summary>
        protected override void UnloadContent()
        {
            UnloadGraphicsContent(true);
        }

        /// <summary>
        /// content.Unload frees every asset loaded through this manager, including the cached
        /// map-text, aircraft and blue gradient textures, so those caches are emptied with it.
        /// </summary>
        protected void UnloadGraphicsContent(bool unloadAllContent)
        {
            // A partial unload only asks the current state to release its own content; the shared
            // fonts and caches stay loaded.
            if (unloadAllContent)
            {
                content.Unload();
                MapText = null;
                AircraftTextures = null;
                _blueGradient1Texture = null;
            }
            if (null != curState)
            {
                curState.UnloadGraphicsContent(unloadAllContent);
            }
            bGraphicsLoaded = false;
        }

        /// <summary>
        /// Requires an active game. It completes the current resolution step, if any, before asking
        /// the game to update combat from the last turn.
        /// </summary>
        public void OnClientGotFullGameUpdate()
        {
            Engine.Resolution.ResolutionStep rStep = _activeGame.CurStep;
            if (null != rStep)
            {
                rStep.MarkComplete();
            }
            _activeGame.NetUpdateForCombatLastTurn();
        }

        /// <summary>
        /// Only a WrapTurn step is completed by this request; any other step, or no step, is left
        /// as it is.
        /// </summary>
        public void OnServerGotFullGameUpdateRequest()
        {
            Engine.Resolution.ResolutionStep rStep = _activeGame.CurStep;
            if (null != rStep)
            {
                if (rStep is Engine.Resolution.WrapTurn)
                {
                    rStep.MarkComplete();
                }
            }
        }
        
        /// <summary>
        /// Advances the current resolution step once per active frame, unless IsWaiting pauses it.
        /// With no step left, a local game returns to orders through the CurMode setter, which
        /// clears the game's ResolutionMode flag. IsNetGame is always false in this class, so that
        /// return always happens.
        /// </summary>
        private void UpdateResolutions(GameTime gameTime)
        {
            Engine.Resolution.ResolutionStep rStep = _activeGame.CurStep;
            if (null != rStep)
            {
                if (!rStep.IsWaiting)
                {
                    rStep.Update(gameTime);
                }
            }
            else
            {
                if (!IsNetGame)
                {
                    if (CurMode == Mode.Resolution)
                    {
                        CurMode = Mode.Orders;
                    }
                }
            }
        }


        /// <summary>
        /// Starts the storage-device selector once. Further calls are ignored until Update sees the
        /// request complete and clears the flag.
        /// </summary>
        public void GetStorageForGame()
        {
            if (!_GameStorageRequested)
            {
                _GameStorageRequested = true;
                _gameStorageResult = Guide.BeginShowStorageDeviceSelector(PlayerIndex.One, null, null);
            }
        }
        protected void ReturnStorageForGame(StorageDevice device)
        {
        }

        protected void ReturnFailedStorage()
        {
 
        }
        // Allows the game to run logic such as updating the world,
        // checking for collisions, gathering input, and playing audio.
        protected override void Update(GameTime gameTime)
        {
            // LastRealTime is taken first, so log entries written during this frame carry this
            // frame's time.
            LastRealTime = gameTime.TotalGameTime;

            KeyboardState ks = Keyboard.GetState();
            MouseState ms = Mouse.GetState();
            GamePadState gs = GamePad.GetState(PlayerIndex.One);

            // The first Update after start, or after RevertToInitialize, builds a new splash
            // screen and makes it current. It initializes the splash after SetCurrentState has
            // loaded its graphics, then requests the storage device through ValidateScenarioDir.
            if (bInStartup)
            {
                splash = new Engine.SplashScreen(this);
                splash.SplashSeconds = SecondsToShowSplash;
                SetCurrentState(splash);
                splash.Initialize();

                ValidateScenarioDir();

                bInStartup = false;
            }
            else if (_GameStorageRequested)
            {
                // The selector result is polled each frame. Because of this else-if chain, the
                // intro-music timer below waits while a request is pending.
                if (_gameStorageResult.IsCompleted)
                {
                    StorageDevice device = Guide.EndShowStorageDeviceSelector(_gameStorageResult);
                    // EndShowStorageDeviceSelector may return a device that is not connected,
                    // which goes to ReturnFailedStorage. Either way the request flag is cleared,
                    // so another request can be made.
                    if (device.IsConnected)
                    {
                        ReturnStorageForGame(device);
                    }
                    else
                    {
                        ReturnFailedStorage();
                    }
                    _GameStorageRequested = false;
                }
            }

            else if (MusicCues.None != introMusic)
            {
                // This is a two-step delay. The first frame that sees a pending tune sets the
                // start time 250 ms ahead, and the first later frame past that time plays the
                // tune. A tune noticed at 12.000 s plays on the first frame after 12.250 s.
                if (System.TimeSpan.Zero == timeToPlayIntro)
                {
                    timeToPlayIntro = gameTime.TotalGameTime;
                    timeToPlayIntro = timeToPlayIntro.Add(new System.TimeSpan(0, 0, 0, 0, 250));
                }
                else if (gameTime.TotalGameTime > timeToPlayIntro)
                {
                    PlayMusic(introMusic);
                    introMusic = MusicCues.None;
                    timeToPlayIntro = System.TimeSpan.Zero;
                }
            }
            // While the window is inactive, neither resolution nor the current state advances, so
            // the game pauses in the background; base.Update still runs.
            if (IsActive)
            {
                if (CurMode == Mode.Resolution)
                {
                    UpdateResolutions(gameTime);
                }
                else if ((CurMode == Mode.EndGame) && (curState is Engine.MapBoard ))
                {
                    // In EndGame the victory panel is shown on every active frame while the map
                    // board is current.
                    Engine.MapBoard mapBoard = curState as Engine.MapBoard;
                    mapBoard.ShowVictoryPanel();
                }

                // The state updates after any resolution step, so in one frame it sees that step's
                // changes.
                if (null != curState)
                {
                    curState.Update(gameTime, ks, ms, gs);
                }
            }
            base.Update(gameTime);
        }
        /// <summary>
        /// Drops the active game and sets the startup flag, so the next Update rebuilds a splash
        /// screen with 0 seconds and requests storage again. The mode is reset through the setter.
        /// </summary>
        public void RevertToInitialize()
        {
            _activeGame = null;
            SecondsToShowSplash = 0;
            CurMode = Mode.Orders;
            bInStartup = true;
        }

        /// <summary>
        /// Reports the graphics manager's flag, so it changes only after ToggleFullScreen calls
        /// graphics.ToggleFullScreen.
        /// </summary>
        public bool IsFullScreen
        {
            get { return graphics.IsFullScreen; }
        }

        /// <summary>
        /// IsFullScreen is read before graphics.ToggleFullScreen runs, so the settings record the
        /// state being switched to. Full screen then uses the desktop size. A windowed return uses
        /// the persisted size unless it is mNatural, and otherwise the best windowed size. For
        /// example, leaving full screen with m1280x960 persisted sets a 1280x960 window through
        /// SetDisplaySize.
        /// </summary>
        public void ToggleFullScreen()
        {
            if (_useDefaultDisplaySize)
            {
                // Refreshes BestWidth, BestHeight and bIsWideScreen for the target state before
                // the switch.
                FindBestGraphicMode(!IsFullScreen);
                ScreenRect = new Rectangle(0, 0, BestWidth, BestHeight);
                CalcInteriorRect();
            }
            _currentUserSettings.IsFullScreen = !IsFullScreen;

            graphics.ToggleFullScreen();
            if (_currentUserSettings.IsFullScreen)
            {
                int maxWidth, maxHeight;

                DisplayMode curMode = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
                maxWidth = curMode.Width;
                maxHeight = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;

                ScreenRect = new Rectangle(0, 0, maxWidth, maxHeight);
                CalcInteriorRect();
            }
            else if (null != _currentUserSettings
                && DisplaySize.mNatural != _currentUserSettings.PersistedDisplaySize)
            {
                // SetDisplaySize also applies the back buffer and resizes the states, and
                // ResizeStates below then runs again.
                SetDisplaySize(_currentUserSettings.PersistedDisplaySize);
            }

            else
            {
                // When the persisted size is mNatural, a windowed return uses the best windowed
                // size and applies it to the back buffer directly.
                FindBestGraphicMode(false);
                ScreenRect = new Rectangle(0, 0, BestWidth, BestHeight);
                CalcInteriorRect();
                if (null != graphics)
                {
                    graphics.PreferredBackBufferHeight = BestHeight;
                    graphics.PreferredBackBufferWidth = BestWidth;
                    graphics.ApplyChanges();
                }
            }
            ResizeStates();
        }

        /// <summary>
        /// Same toggle without applying a back-buffer size afterward. It logs the desktop size when
        /// entering full screen, or the current ScreenRect when leaving it.
        /// </summary>
        public void OldToggleFullScreen()
        {
            if (_useDefaultDisplaySize)
            {
                FindBestGraphicMode(!IsFullScreen);
                ScreenRect = new Rectangle(0, 0, BestWidth, BestHeight);
                CalcInteriorRect();
            }
            _currentUserSettings.IsFullScreen = !IsFullScreen;

            graphics.ToggleFullScreen();
            if (_currentUserSettings.IsFullScreen)
            {
                int maxWidth, maxHeight;

                DisplayMode curMode = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
                maxWidth = curMode.Width;
                maxHeight = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;

                ScreenRect = new Rectangle(0, 0, maxWidth, maxHeight);
                CalcInteriorRect();
                LogErrorOpenNode("ToggleFullScreen");
                LogErrorWriteAttribute("CurrentDispWidth", maxWidth.ToString());
                LogErrorWriteAttribute("CurrentDispHeight", maxHeight.ToString());
                LogErrorCloseNode();
            }
            else
            {
                LogErrorOpenNode("UnToggleFullScreen");
                LogErrorWriteAttribute("CurrentScreenWidth", ScreenRect.Width.ToString());
                LogErrorWriteAttribute("CurrentScreenHeight", ScreenRect.Height.ToString());
                LogErrorCloseNode();
            }
            ResizeStates();
        }

        // This is called when the game should draw itself.
        protected override void Draw(GameTime gameTime)
        {
            LastRealTime = gameTime.TotalGameTime;
            // Clears to a fixed colour first, so a state that draws nothing still shows a cleared
            // frame.
            graphics.GraphicsDevice.Clear(Color.CornflowerBlue);
            if (null != curState)
            {
                try
                {
                    curState.Draw(gameTime);
                }
                catch (System.Exception ex)
                {
                    // A drawing exception is logged with the state's ToString and swallowed, so
                    // the loop keeps running and the same error can be logged again on later
                    // frames.
                    string s = "Drawing Error, curState:";
                    s += curState.ToString();
                    s += "\n";
                    s += ex.Message;
                    logErrorWriteEvent(s, ex);
                }
            }

            base.Draw(gameTime);
        }

        /// <summary>
        /// Creates the map board on first use and keeps it until a new or loaded game drops it.
        /// </summary>
        private Engine.MapBoard MapState
        {
            get 
            {
                if (_mapState == null)
                {
                    _mapState = new Engine.MapBoard(this);
                }
                return _mapState; 
            }
        }
        public Engine.State CurrentState()
        {
            return curState;
        }
        /// <summary>
        /// The old state is deinitialized and its graphics unloaded, then the new one loads
        /// graphics. The new state's Initialize is left to the caller. Passing the current state
        /// again would deinitialize it and reload it, which GotoSplashScreen avoids by comparing
        /// first.
        /// </summary>
        public void SetCurrentState(Engine.State newState)
        {
            if (null != curState)
            {
                curState.DeInitialize();
                if (bGraphicsLoaded)
                {
                    curState.UnloadGraphicsContent(true);
                }
            }

            curState = newState;
            if (bGraphicsLoaded
                && null != curState)
            {
                curState.LoadGraphicsContent(true);
            }
        }
        /// <summary>
        /// If the map board is not current, it is bound to the active game, made current,
        /// initialized and given task-force icons. Otherwise it is rebound only when the game
        /// object has changed, then refreshed. The begin-turn message is shown in both cases.
        /// </summary>
        public void ShowMainMap(bool bOnLoad)
        {
            Engine.MapBoard mapBoard = null;

            if ( !(curState is Engine.MapBoard ))
            {
                mapBoard = MapState;
                if (null != mapBoard)
                {
                    mapBoard.gameNode = _activeGame;
                    SetCurrentState(mapBoard);
                    mapBoard.Initialize();
                    mapBoard.UpdateTaskForceIcons();
                }
            }
            else
            {
                mapBoard = curState as Engine.MapBoard;
                if (_activeGame != mapBoard.gameNode)
                {
                    mapBoard.gameNode = _activeGame;
                }
                mapBoard.Refresh();
                mapBoard.UpdateTaskForceIcons();
            }
            mapBoard.ShowBeginTurnMessage(true);
        }

        /// <summary>
        /// Acts only when the map board is current. It clears route highlights and target
        /// animations, hides the begin-turn message, and rebuilds mission highlights from the order
        /// of battle of the side being played.
        /// </summary>
        public void ResetMainMapForNewTurn()
        {
            if (curState is Engine.MapBoard)
            {
                Engine.MapBoard mb = curState as Engine.MapBoard;
                mb.ClearAllRouteHightlights();
                mb.ClearAllTargetAnims();
                mb.ShowBeginTurnMessage(false);
                if (null != _activeGame)
                {
                    Elements.OOB activeOoB = _activeGame.GetOOB(PlayAs);
                    if (null != activeOoB)
                    {
                        mb.InitializedMissionHighlights(activeOoB);
                    }
                }
            }
        }
        public void AutosaveCurrentGame()
        {
        }

        /// <summary>
        /// Must run after PlayAs is set, since it picks the menu cue names PlayCue uses for that
        /// side.
        /// </summary>
        private void SetSoundCuesForSide()
        {
            if (Elements.sides.Allies == PlayAs)
            {
                _MenuInCueName = "Snare";
                _MenuOutCueName = "Click";
            }
            else
            {
                _MenuInCueName = "Snare";
                _MenuOutCueName = "Click";
            }
        }

        /// <summary>
        /// Starts a local game from a chosen scenario or, when scenario is null, from the bundled
        /// standard scenario. The map board is discarded and the splash made current first, so the
        /// game is built without a live map. The game is then prepared for play, the intro tune
        /// queued, and the map shown in orders mode.
        /// </summary>
        public void StartNewLocalGame(Elements.sides playAs, Elements.GameNode scenario)
        {
            _mapState = null;
            SetCurrentState(splash);
            _activeGame = null;

            if (null != scenario)
            {
                _activeGame = scenario;
                // Marks the scenario as a game in play rather than a scenario file;
                // LoadGameFromStream and LoadLocalGame branch on this flag.
                _activeGame._scenarioFile = false;
            }
            else
            {
                // The fallback goes through the same post-processing as loaded games: PostProcess,
                // theApp, IDs, then task-force validation.
                Parser.TagFactory tf = new Parser.TagFactory();
                Elements.Element elem = tf.Parse("Content/Scenarios/standard.xml");
                if (null != elem)
                {
                    _activeGame = elem as Elements.GameNode;
                    _activeGame.PostProcess();
                    _activeGame.theApp = this;
                    _activeGame.AssignIDsToElmentTree();
                    _activeGame.ValidateTFs();
                }
            }

            if (null != _activeGame)
            {
                // Side and play type are set before PrepForPlay and IniializeLSTs run.
                _activeGame.PlayingSide = playAs;
                _activeGame._playType = Elements.GameNode.PlayType.local;
                _activeGame.PrepForPlay();
                _activeGame.IniializeLSTs();
                if ((null != curState)
                    && curState is Engine.MapBoard)
                {
                    curState.Resize();
                }
            }
            PlayAs = playAs;
            SetSoundCuesForSide();
            // Any side other than Japan, including Both, gets the Allied intro.
            if (PlayAs == Elements.sides.Japan)
            {
                introMusic = WPP.MusicCues.IJNIntro;
            }
            else
            {
                introMusic = WPP.MusicCues.AlliedIntro;
            }
            // Stops any playing music now; Update starts the queued intro about 250 ms later.
            HaltMusic();
            // Goes through the setter, so the game's ResolutionMode flag is cleared.
            CurMode = Mode.Orders;
            ShowMainMap(true);
        }
        /// <summary>
        /// Parses a binary stream, closes it, and returns null when nothing was parsed or the root
        /// is not an OOB.
        /// </summary>
        public Elements.OOB ReadOOBFromStream(Stream stream)
        {
            Elements.OOB newOOB = null;
            Parser.TagFactory tf = new Parser.TagFactory();
            Elements.Element elem = tf.ParseBinaryStream(stream);
            stream.Close();
            stream.Dispose();
            if (null != elem)
            {
                newOOB = elem as Elements.OOB;
            }
            return newOOB;
        }
        /// <summary>
        /// Swaps one side's order of battle for the one in the stream; requires an active game.
        /// FlagTree(1) marks the old tree before it is detached and removed, and FlagTree(2) marks
        /// the new tree after PostProcess. When either OOB is missing, nothing changes and false is
        /// returned, though the stream has still been read and closed.
        /// </summary>
        public bool ReplaceOOBWithOOBFromStream(Stream stream, Elements.sides sideToReplace)
        {
            Elements.OOB newOOB = ReadOOBFromStream( stream );
            Elements.OOB oldOOB = _activeGame.GetOOB(sideToReplace);
            if ((null != newOOB) && (null != oldOOB))
            {
                oldOOB.FlagTree(1);
                oldOOB.DisconnectFromTree();
                _activeGame.RemoveChild(oldOOB);
                _activeGame.AddChild(newOOB);
                newOOB.PostProcess();
                newOOB.FlagTree(2);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the current step's location, or null when there is no step or the step has no
        /// location; requires an active game.
        /// </summary>
        protected Elements.Location GetLocFromCurResStep()
        {
            Engine.Resolution.ResolutionStep resStep = _activeGame.CurStep;
            if (null != resStep)
            {
                Elements.Location resLoc = resStep._location;
                if (null != resLoc)
                {
                    return resLoc;
                }
            }
            return null;
        }

        /// <summary>
        /// Clears every air squadron at the current step's location. Nothing happens when there is
        /// no step or no location.
        /// </summary>
        public void BeginReceiveAirSquadrons()
        {
            Engine.Resolution.ResolutionStep resStep = _activeGame.CurStep;
            if (null != resStep)
            {
                Elements.Location resLoc = resStep._location;
                if (null != resLoc)
                {
                    resLoc.ClearAllAirSquadrons();
                }
            }
        }
        /// <summary>
        /// Binary parse that closes the stream and returns null when the root is of another type;
        /// the single-squadron reader below works the same way.
        /// </summary>
        public Elements.AirSquadronList ReadAirSquadronListFromStream(Stream stream)
        {
            Elements.AirSquadronList newASL = null;
            Parser.TagFactory tf = new Parser.TagFactory();
            Elements.Element elem = tf.ParseBinaryStream(stream);
            stream.Close();
            stream.Dispose();
            if (null != elem)
            {
                newASL = elem as Elements.AirSquadronList;
            }
            return newASL;
        }

        public Elements.AirSquadron ReadAirSquadronFromStream(Stream stream)
        {
            Elements.AirSquadron newAS = null;
            Parser.TagFactory tf = new Parser.TagFactory();
            Elements.Element elem = tf.ParseBinaryStream(stream);
            stream.Close();
            stream.Dispose();
            if (null != elem)
            {
                newAS = elem as Elements.AirSquadron;
            }
            return newAS;
        }

        /// <summary>
        /// Reads the list first, then looks up the client step by sequence ID. The list is kept
        /// only on a ResolveASPBattle step, which returns true; any other outcome returns false
        /// after the stream has been consumed.
        /// </summary>
        public bool AddAirSquadronFromStream(Stream stream, uint seqID)
        {
            bool bResult = false;

            Elements.AirSquadronList newASL = ReadAirSquadronListFromStream(stream);
            if (null != newASL)
            {
                Engine.Resolution.ResolutionStep resStep = ActiveGame.GetClientResStep(seqID);
                if (null != resStep)
                {
                    // client allows only one res state at a time, but we should check it matches
                    if (resStep is Engine.Resolution.ResolveASPBattle)
                    {
                        Engine.Resolution.ResolveASPBattle aspBattle = resStep as Engine.Resolution.ResolveASPBattle;
                        if (null != aspBattle)
                        {
                            aspBattle._clientASL = newASL;
                            bResult = true;
                        }
                    }
                }
            }
            return bResult;
        }

        /// <summary>
        /// Unlike the other readers, this one uses the text parser, the one that reads the XML
        /// files, rather than the binary one.
        /// </summary>
        public Elements.TaskForce ReadNewTaskForceFromStream(Stream stream)
        {
            Elements.TaskForce newTF = null;
            Parser.TagFactory tf = new Parser.TagFactory();
            Elements.Element elem = tf.Parse(stream);
            stream.Close();
            stream.Dispose();
            if (null != elem)
            {
                newTF = elem as Elements.TaskForce;
            }
            return newTF;
        }

        /// <summary>
        /// Reading and attaching are left to TaskForce.ReadContainedFromStream against the active
        /// game; the new TaskForce only supplies that method.
        /// </summary>
        public bool AddNewTaskForceFromStream(Stream stream)
        {
            Elements.TaskForce newTF = new Elements.TaskForce();
            return newTF.ReadContainedFromStream(stream, ActiveGame);
        }
        public Elements.BattleList ReadBattleListFromStream(Stream stream)
        {
            Elements.BattleList newBattleList = null;
            Parser.TagFactory tf = new Parser.TagFactory();
            Elements.Element elem = tf.ParseBinaryStream(stream);
            stream.Close();
            stream.Dispose();
            if (null != elem)
            {
                newBattleList = elem as Elements.BattleList;
            }
            return newBattleList;
        }

        /// <summary>
        /// The step is looked up before the list is read, and both must be non-null before
        /// SetClientBattleList receives the list with its sequence ID.
        /// </summary>
        public bool AddBattleFromStream(Stream stream, uint seqID)
        {
            bool bResult = false;

            Engine.Resolution.ResolutionStep resStep = ActiveGame.GetClientResStep(seqID);

            Elements.BattleList newBattleList = ReadBattleListFromStream(stream);
            if ((null != newBattleList)
                && (null != resStep))
            {
                resStep.SetClientBattleList(newBattleList, seqID);
                bResult = true;
            }

            return bResult;
        }
        /// <summary>
        /// Resets the transfer totals, starts stopwatch1 and empties the step's battle list before
        /// battles arrive.
        /// </summary>
        public void BeginReceiveBattles(uint seqID)
        {
            lTotalReceiveBattles = 0;
            lTotalReadAndParseBattles = 0;
            stopwatch1.Start();
            Engine.Resolution.ResolutionStep resStep = ActiveGame.GetClientResStep(seqID);
            if (null != resStep)
            {
                resStep.ClearBattleList();
            }
        }
        /// <summary>
        /// Totals reset by BeginReceiveBattles.
        /// </summary>
        private long lTotalReceiveBattles = 0;
        private long lTotalReadAndParseBattles = 0;
        private long lNumBattles = 0;

        public Engine.Resolution.Battle ReadBattleFromStream(Stream stream)
        {
            Engine.Resolution.Battle newB = null;
            Parser.TagFactory tf = new Parser.TagFactory();
            Elements.Element elem = tf.ParseBinaryStream(stream);
            stream.Close();
            stream.Dispose();
            if (null != elem)
            {
                newB = elem as Engine.Resolution.Battle;
            }
            return newB;
        }

        /// <summary>
        /// Buffer and writer for an LBA concentration message, alive from StartSendLBAConcentrate
        /// until SendLBAConcentrate.
        /// </summary>
        MemoryStream LBAConcentrateStream;
        BinaryWriter LBAConcentrateWriter;
        long lTotalSendResStep = 0;

        public void SendTFReactionMove(Elements.TaskForce tf)
        {

        }
        /// <summary>
        /// Begins the message with the gaining location's ID as a ushort. With a null location
        /// nothing is created, and AddToSendLBAConcentrate then ignores every call.
        /// </summary>
        public void StartSendLBAConcentrate(Elements.Location locGain)
        {
            if (null != locGain)
            {
                LBAConcentrateStream = new MemoryStream();
                LBAConcentrateWriter = new BinaryWriter(LBAConcentrateStream);
                LBAConcentrateWriter.Write((ushort)locGain.ID);
            }
        }
        /// <summary>
        /// Appends a pair of ushorts, location ID then plane count; pairs with zero planes are
        /// skipped. Starting at location 12, adding 8 planes from location 5, then sending writes
        /// 12, 5, 8, 0 as four little-endian ushorts, 8 bytes in all.
        /// </summary>
        public void AddToSendLBAConcentrate(Elements.Location locLose, ushort numPlanes)
        {
            if ((null != LBAConcentrateWriter)
                && (null != locLose)
                && (numPlanes > 0))
            {
                LBAConcentrateWriter.Write((ushort)locLose.ID);
                LBAConcentrateWriter.Write(numPlanes);
            }
        }

        /// <summary>
        /// Writes the 0 ushort that ends the pair list, then drops the writer and stream.
        /// </summary>
        public void SendLBAConcentrate()
        {
            if (null != LBAConcentrateStream)
            {
                LBAConcentrateWriter.Write((ushort)0);
                LBAConcentrateWriter = null;
                LBAConcentrateStream = null;
            }
        }
        /// <summary>
        /// Same binary pattern; returns null when the root is not a ResolutionStep.
        /// </summary>
        public Engine.Resolution.ResolutionStep ReadResolutionStepFromStream(Stream stream)
        {
            Engine.Resolution.ResolutionStep newRes = null;
            Parser.TagFactory tf = new Parser.TagFactory();
            Elements.Element elem = tf.ParseBinaryStream(stream);
            stream.Close();
            stream.Dispose();
            if (null != elem)
            {
                newRes = elem as Engine.Resolution.ResolutionStep;
            }
            return newRes;
        }
        public bool AddClientResolutionStep(Stream stream)
        {
            return false;
        }
        /// <summary>
        /// Scenario files skip PrepForPlay and IniializeLSTs; StartNewLocalGame does those steps
        /// once a side is chosen. A document whose root is not a GameNode loads as null.
        /// </summary>
        public Elements.GameNode LoadGameFromStream(Stream stream)
        {
            Elements.GameNode gn = null;
            Parser.TagFactory tf = new Parser.TagFactory();
            Elements.Element elem = tf.Parse(stream);
            stream.Close();
            stream.Dispose();
            if(null != (elem as Elements.GameNode))
            {
                gn = elem as Elements.GameNode;
                // PostProcess runs before PrepForPlay and IniializeLSTs, and IDs are assigned last
                // so they cover the whole prepared tree.
                gn.PostProcess();
                if( ! gn._scenarioFile )
                {
                    gn.PrepForPlay();
                    gn.IniializeLSTs();
                }
                gn.theApp = this;
                gn.AssignIDsToElmentTree();
            }
            return gn;
        }

        /// <summary>
        /// Binary counterpart used by LoadNetworkGame. Unlike LoadGameFromStream, it post-processes
        /// and prepares the game but neither initializes the LSTs nor assigns IDs.
        /// </summary>
        public Elements.GameNode LoadGameFromBinaryStream(Stream stream)
        {
            Elements.GameNode gn = null;
            Parser.TagFactory tf = new Parser.TagFactory();
            Elements.Element elem = tf.ParseBinaryStream(stream);
            stream.Close();
            stream.Dispose();
            if (null != elem)
            {
                gn = elem as Elements.GameNode;
                gn.PostProcess();
                gn.PrepForPlay();
                gn.theApp = this;
            }
            return gn;
        }

        /// <summary>
        /// Round-trips the active game through the binary format in memory, then replaces it with
        /// the re-parsed copy, which is post-processed, prepared and given fresh IDs.
        /// </summary>
        public void LoadLocalGameTest()
        {
            if (null != _activeGame)
            {
                Stream stream = new MemoryStream();
                _activeGame.WriteToBinaryStream(stream);
                stream.Seek(0, SeekOrigin.Begin);

                Parser.TagFactory tf = new Parser.TagFactory();
                Elements.Element elem = tf.ParseBinaryStream(stream);
                if (null != elem)
                {
                    elem.PostProcess();
                    _activeGame = elem as Elements.GameNode;
                    _activeGame.theApp = this;
                    _activeGame.PrepForPlay();
                    _activeGame.AssignIDsToElmentTree();
                }
            }
        }
        /// <summary>
        /// Discards the map board and shows the splash while loading. A scenario file opens the
        /// new-game menu over the current state with that scenario preselected. A saved game
        /// restores the side, cue names and mode, then shows the map unless it is a network host
        /// game.
        /// </summary>
        public void LoadLocalGame(string sFullPath)
        {
            _mapState = null;
            SetCurrentState(splash);

            // File.Open throws when the path cannot be opened, and nothing here catches it, so the
            // caller must.
            Stream stream = File.Open(sFullPath, FileMode.Open);

            _activeGame = LoadGameFromStream(stream);

            if (_activeGame != null)
            {
                _activeGame.SaveGameFileName = Path.GetFileNameWithoutExtension(sFullPath);
                _activeGame.SaveGameFileFullPath = sFullPath;

                // _activeGame keeps the scenario while the new-game menu is open.
                if (_activeGame._scenarioFile)
                {
                    Engine.NewGameMenu ngm = new Engine.NewGameMenu(this);
                    ngm._scenarioToPlay = _activeGame;
                    ngm.DimBackground = true;
                    ngm.Initialize();
                    if (null != curState)
                    {
                        curState.OpenStackedPanel(ngm);
                    }
                }
                else
                {
                    PlayAs = _activeGame.PlayingSide;
                    SetSoundCuesForSide();

                    SetModeFromActiveGame();

                    if (Elements.GameNode.PlayType.networkHost == _activeGame._playType)
                    {
                        // passive host waits for client to request connect before going to main map
                    }
                    else
                    {
                        ShowMainMap(true);
                        if ((null != curState)
                            && curState is Engine.MapBoard)
                        {
                            curState.Resize();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Loads a game received in binary form and keeps PlayAs as the playing side. It marks the
        /// game as a network client game, restores the cue names and mode, and shows the map;
        /// bShowStartMsg is passed through to ShowMainMap.
        /// </summary>
        public void LoadNetworkGame(MemoryStream memStream, bool bShowStartMsg)
        {
            _mapState = null;
            SetCurrentState(splash);

            _activeGame = LoadGameFromBinaryStream(memStream);

            if (_activeGame != null)
            {
                _activeGame.PlayingSide = PlayAs;
                _activeGame._playType = Elements.GameNode.PlayType.networkClient;
                SetSoundCuesForSide();
                SetModeFromActiveGame();
                ShowMainMap(bShowStartMsg);

                if ((null != curState)
                    && curState is Engine.MapBoard)
                {
                    curState.Resize();
                }
            }
        }
        /// <summary>
        /// Only starts the storage selector through GetStorageForGame; Update handles the result.
        /// </summary>
        protected void ValidateScenarioDir()
        {
            GetStorageForGame();
        }
        /// <summary>
        /// Opens the WarPlanPacific container. Only when its Scenarios folder is missing does it
        /// create the folder and copy the three bundled scenarios into it; an existing folder is
        /// left untouched even if files are missing from it. The container is disposed at the end.
        /// </summary>
        protected void EnsureScenarioDir(StorageDevice device)
        {
            if (null != device)
            {
                StorageContainer container = device.OpenContainer("WarPlanPacific");
                string subPath = "Scenarios";
                string fullPath = Path.Combine(container.Path, subPath);

                if (!Directory.Exists(fullPath))
                {
                    Directory.CreateDirectory(fullPath);
                    string orgFilePath = "Content/Scenarios/standard.xml";
                    string newFilePath = Path.Combine(fullPath, "standard.xml");
                    System.IO.File.Copy(orgFilePath, newFilePath);

                    orgFilePath = "Content/Scenarios/AfterInfamy.xml";
                    newFilePath = Path.Combine(fullPath, "AfterInfamy.xml");
                    System.IO.File.Copy(orgFilePath, newFilePath);

                    orgFilePath = "Content/Scenarios/NoSleep.xml";
                    newFilePath = Path.Combine(fullPath, "NoSleep.xml");
                    System.IO.File.Copy(orgFilePath, newFilePath);
                }
                container.Dispose();
            }
        }
        public void StartResolutionMode()
        {
            CurMode = Mode.Resolution;
        }
        /// <summary>
        /// Clears the unsaved flag, writes the settings only when they are marked dirty, then asks
        /// the framework to exit.
        /// </summary>
        public void ExitGame()
        {
            AbandonGame();
            if (_currentUserSettings != null && _currentUserSettings._bDirty)
            {
                SaveUserSettings();
            }
            base.Exit();
        }

        public ContentManager GameContent
        {
            get { return content; }
        }

        public GraphicsDeviceManager GraphicsManager
        {
            get { return graphics; }
        }

        public Elements.GameNode ActiveGame
        {
            get { return _activeGame; }
        }

        /// <summary>
        /// Japan for any PlayAs other than Japan, including Both and None.
        /// </summary>
        public Elements.sides OtherSide
        {
            get
            {
                if (Elements.sides.Japan == PlayAs)
                {
                    return Elements.sides.Allies;
                }
                return Elements.sides.Japan;
            }
        }
        /// <summary>
        /// With PlayAs set to Both, Allies and Japan both return true and None returns false. With
        /// PlayAs set to Allies, only Allies returns true.
        /// </summary>
        public bool IsPlayingSide(Elements.sides sideToCheck)
        {
            return sideToCheck == PlayAs
                || (Elements.sides.Both == PlayAs
                    && sideToCheck != Elements.sides.None);
        }

        /// <summary>
        /// Loads through the content manager on each call; a nationality without a case returns
        /// null.
        /// </summary>
        public Texture2D GetControlFlagTextureByNationality(Elements.nationality nat)
        {
            Texture2D tex = null;
            switch (nat)
            {
                case Elements.nationality.USN:
                    tex = content.Load<Texture2D>("Content\\Battleboard\\USNControlFlag");
                    break;
                case Elements.nationality.RN:
                    tex = content.Load<Texture2D>("Content\\Battleboard\\RNControlFlag");
                    break;
                case Elements.nationality.RAN:
                    tex = content.Load<Texture2D>("Content\\Battleboard\\RANControlFlag");
                    break;
                case Elements.nationality.DN:
                    tex = content.Load<Texture2D>("Content\\Battleboard\\DNControlFlag");
                    break;
                case Elements.nationality.MIXED:
                    tex = content.Load<Texture2D>("Content\\Battleboard\\AlliedControlFlag");
                    break;
                case Elements.nationality.IJN:
                    tex = content.Load<Texture2D>("Content\\Battleboard\\IJNControlFlag");
                    break;
            }
            return tex;
        }

        /// <summary>
        /// Cache of map-text textures keyed by asset name. UnloadGraphicsContent discards it
        /// together with the assets.
        /// </summary>
        protected Hashtable MapText = null;
        /// <summary>
        /// Returns the cached texture, or loads and caches it; a null result from Load is not
        /// cached.
        /// </summary>
        public Texture2D GetMapTextTexture2D(string mapTextString)
        {
            if (null == MapText)
            {
                MapText = new Hashtable();
            }

            Texture2D text = null;
            if (MapText.ContainsKey(mapTextString))
            {
                text = MapText[mapTextString] as Texture2D;
            }
            else
            {
                text = content.Load<Texture2D>(mapTextString);
                if (null != text)
                {
                    MapText.Add(mapTextString, text);
                }
            }

            return text;
        }

        protected Hashtable AircraftTextures = null;
        /// <summary>
        /// A null name falls back to the Zero aircraft texture, and that name then serves as the
        /// cache key.
        /// </summary>
        public Texture2D GetAircraftTexture2D(string textureName)
        {
            if (null == AircraftTextures)
            {
                AircraftTextures = new Hashtable();
            }

            Texture2D text = null;
            if (null == textureName)
                textureName = "Content\\Aircraft\\Zero";
            if (AircraftTextures.ContainsKey(textureName))
            {
                text = AircraftTextures[textureName] as Texture2D;
            }
            else
            {
                text = content.Load<Texture2D>(textureName);
                if (null != text)
                {
                    AircraftTextures.Add(textureName, text);
                }
            }

            return text;
        }


        /// <summary>
        /// Lazily loaded from the same asset as BlueGradient1. It is reset to null when all content
        /// is unloaded, so the next read loads it again.
        /// </summary>
        protected Texture2D _blueGradient1Texture = null;
        public Texture2D BlueGradient1Texture
        {
            get
            {
                if (null == _blueGradient1Texture)
                {
                    _blueGradient1Texture = content.Load<Texture2D>("Content\\Backgrounds\\BlueGradient1");
                }
                return _blueGradient1Texture;
            }
        }

        /// <summary>
        /// Asks only when the active game is unsaved, since IsNetGame is always false and never
        /// adds a case here.
        /// </summary>
        public bool ShouldAskToAbandon()
        {
            if ((ActiveGame != null) && (ActiveGame.unsaved))
            {
                return true;
            }
            if (IsNetGame)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Marks the game as saved so ShouldAskToAbandon stops asking; the game itself stays
        /// loaded.
        /// </summary>
        public void AbandonGame()
        {
            if (null != _activeGame)
            {
                    _activeGame.unsaved = false;
            }
        }
        
        public void GotoSplashScreen()
        {
            if (null != curState)
            {
                curState.ClosePanelStack();
            }
            _activeGame = null;
            // With no game left, a resolution in progress must not run on; _curMode is written
            // directly, as SetModeFromActiveGame does, so no begin-turn message is shown.
            _curMode = Mode.Orders;

            if (null == splash)
            {
                splash = new Engine.SplashScreen(this);
            }
            // Asks the splash screen to show the main menu, whether it is new or reused.
            splash.bShowMainMenu = true;

            if( curState != splash)
            {
                SetCurrentState(splash);
            }
            
        }

        public void TellClientHostDisconnected()
        {
        }

        public void TellHostClientDisconnected()
        {
        }
        public void OnCancelExecute()
        {
            
        }
        /// <summary>
        /// Requires a current state, on whose panel stack the purchase panel opens.
        /// </summary>
        public void ShowBuyGamePanel()
        {
            Engine.BuyFullGame buyGame = new Engine.BuyFullGame(this);
            buyGame.Initialize();
            curState.OpenStackedPanel(buyGame);
        }
        /// <summary>
        /// These three network flags are fixed at false, so every network branch in this class
        /// takes its local path.
        /// </summary>
        public bool IsNetGame
        {
            get { return false; }
        }
        public bool IsNetHost
        {
            get { return false; }
        }
        public bool IsNetClient
        {
            get { return false; }
        }

        /// <summary>
        /// Requires an active game. When a step exists, its location must be non-null, since its
        /// battle board is read directly.
        /// </summary>
        public Engine.BattleBoard CurrentBattleBoard
        {
            get
            {
                Engine.Resolution.ResolutionStep resStep = _activeGame.CurStep;
                if (null != resStep)
                {
                    return resStep._location._battleBoard;
                }
                return null;
            }
        }

        /// <summary>
        /// Does nothing when no step, and so no battle board, is current.
        /// </summary>
        public void MakeNetGridAssignmetns(MemoryStream stream )
        {
            Engine.BattleBoard bb = CurrentBattleBoard;
            if (null != bb)
            {
                bb.MakeNetGridAssignmentsFromMemoryStream(stream);
            }
        }
        public void NetworkMadeActionDecision(Elements.Location.ActionDecision ad)
        {
            Engine.Resolution.ResolutionStep resStep = _activeGame.CurStep;
            if (null != resStep)
            {
                resStep.SetNetworkActionDecision(ad);
            }
        }

        /// <summary>
        /// Setting IsWaiting makes UpdateResolutions skip the step's Update until
        /// ResumeResolutionStep clears it.
        /// </summary>
        public void PauseResolutionStep()
        {
            Engine.Resolution.ResolutionStep resStep = _activeGame.CurStep;
            if (null != resStep)
            {
                resStep.IsWaiting = true;
            }
        }
        /// <summary>
        /// ClientGotoNextUpdateState is never called here, because IsNetClient is always false.
        /// </summary>
        public void ResumeResolutionStep()
        {
            Engine.Resolution.ResolutionStep resStep = _activeGame.CurStep;
            if (null != resStep)
            {
                if (IsNetClient)
                {
                    resStep.ClientGotoNextUpdateState();
                }
                resStep.IsWaiting = false;
            }
        }

        /// <summary>
        /// Looks the step up by resolution ID rather than taking the current step.
        /// </summary>
        public void SetMoreCombatTomorrowForCurRes(bool bMoreCombat, uint resID )
        {
            Engine.Resolution.ResolutionStep resStep = _activeGame.GetClientResStep(resID);
            if (null != resStep)
            {
                resStep.SetMoreCombatTomorrow(bMoreCombat);
            }
        }

        public void NetLogInfo(string smgs)
        {
        }


        /// <summary>
        /// The constructor sets this to true before calling WriteErrorLog, so the log is opened on
        /// every start.
        /// </summary>
        public bool bWriteErrorLog = false;
        /// <summary>
        /// Creates WPPErrorLog.xml with four-space indents and attributes on separate lines, then
        /// opens the WPPErrorLog root, which CloseErrorLog ends. Any failure is swallowed and
        /// leaves logWriter null, which turns every LogError call into a no-op.
        /// </summary>
        public void WriteErrorLog()
        {
            try
            {
                if (bWriteErrorLog)
                {
                    XmlWriterSettings settings = new XmlWriterSettings();
                    settings.Indent = true;
                    settings.IndentChars = "    ";
                    settings.NewLineOnAttributes = true;
                    logWriter = XmlWriter.Create("WPPErrorLog.xml", settings);
                    if (null != logWriter)
                    {
                        LogErrorOpenNode("WPPErrorLog");
                    }
                }
                else
                {
                    logWriter = null;
                }
            }
            catch (System.Exception)
            {
            }
        }

        protected XmlWriter logWriter = null;
        /// <summary>
        /// Opens a child element. Every call needs a matching LogErrorCloseNode, and the element's
        /// attributes must be written before any child, as XmlWriter requires.
        /// </summary>
        public void LogErrorOpenNode(string tag)
        {
            try
            {
                if (null != logWriter)
                {
                    logWriter.WriteStartElement(tag);
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Writes one attribute on the element last opened. Errors, including one from writing an
        /// attribute after child content, are swallowed.
        /// </summary>
        public void LogErrorWriteAttribute(string AttrName, string AttrValue)
        {
            try
            {
                if (null != logWriter)
                {
                    logWriter.WriteStartAttribute(AttrName);
                    logWriter.WriteValue(AttrValue);
                    logWriter.WriteEndAttribute();
                }
            }
            catch (System.Exception)
            {
            }
        }

        public void LogErrorCloseNode()
        {
            try
            {
                if (null != logWriter)
                {
                    logWriter.WriteEndElement();
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// GC.GetTotalMemory(false) reports managed heap bytes without forcing a collection.
        /// </summary>
        protected void logErrorWriteAvailMem()
        {
            LogErrorWriteAttribute("AvailMemory", System.GC.GetTotalMemory(false).ToString());
        }

        /// <summary>
        /// Writes an Error element holding the exception text, the message and the managed memory
        /// size, and closes it in the same call so the log stays balanced.
        /// </summary>
        public void logErrorWriteEvent(string eventText, System.Exception e)
        {
            try
            {
                LogErrorOpenNode("Error");
                if (null != e)
                {
                    LogErrorWriteAttribute("exception", e.ToString());
                }
                LogErrorWriteAttribute("text", eventText);
                logErrorWriteAvailMem();
                LogErrorCloseNode();
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// The flush comes before the element closes, so the end tag reaches the file only on a
        /// later flush. With logging off, logWriter is null and Flush throws, which the catch turns
        /// into a silent return with no element written.
        /// </summary>
        public void logErrorWriteEvent(string eventText)
        {
            try
            {
                LogErrorOpenNode("Event");
                LogErrorWriteAttribute("text", eventText);
                logWriter.Flush();
                LogErrorCloseNode();
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Same as the event writer above, plus a time attribute: LastRealTime in milliseconds,
        /// such as 12250 for 12.25 s of game time.
        /// </summary>
        public void logErrorWriteEventWithTime(string eventText)
        {
            try
            {
                LogErrorOpenNode("Event");
                LogErrorWriteAttribute("time", LastRealTime.TotalMilliseconds.ToString());
                LogErrorWriteAttribute("text", eventText);
                logWriter.Flush();
                LogErrorCloseNode();
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Closes the root element opened by WriteErrorLog, then flushes and closes the file.
        /// Errors are swallowed like the other log calls.
        /// </summary>
        public void CloseErrorLog()
        {
            try
            {
                if (null != logWriter)
                {
                    LogErrorCloseNode();
                    logWriter.Flush();
                    logWriter.Close();
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Public counts and millisecond totals grouped by kind of step; this class declares them
        /// but does not update them.
        /// </summary>
        public long lStopwatchXMS = 0;
        public ushort numResolutionStepCompleteSent = 0;

        public uint numPrepDays = 0;
        public long lPrepDaysTotalMS = 0;

        public uint numResolveAirToAir = 0;
        public long lResolveAirToAirTotalMS = 0;

        public uint numWrapDays = 0;
        public long lWrapDaysTotalMS = 0;

        public uint numResolveAirToShip = 0;
        public long lResolveAirToshipTotalMS = 0;

        public uint numResolveInvasion = 0;
        public long lResolveInvastionTotalMS = 0;

        public uint numOther = 0;
        public long lOtherTotalMS = 0;

        /// <summary>
        /// Fixed label, the same on every call.
        /// </summary>
        public string VersionString
        {
            get
            {
                return "Demo Version";
            }
        }
    }
}
