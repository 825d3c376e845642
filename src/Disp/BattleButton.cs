/*
 * Shows one BattleReport as a clickable button: its location, its turn date, the winner's flag, a
 * captured sticker, one ship icon per side and a transport icon for invasions. The constructor
 * builds every child node once, with fixed positions and fonts. Assigning the Battle property
 * stores the report, sets SubjectElement and calls RefreshDisplay, which changes only the
 * pictures, texts and visibility of those children. HitTest treats the whole button as a single
 * target, so a click on any child returns the button.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WPPXNA.Elements;

namespace WPPXNA.Disp
{
    public class BattleButton:DispButton
    {
        /// <summary>
        /// Public field. Assigning it directly skips RefreshDisplay and SubjectElement, which the
        /// Battle property sets along with it.
        /// </summary>
        public BattleReport _battle;

        private DispNode _LocationNode;
        private DispNode _DateNode;
        private DispNode _VictoryFlag;

        private DispNode _IJNShips;
        private DispNode _AlliedShips;
        private DispNode _IJNTransports;
        private DispNode _AlliedTransports;

        private DispNode _capturedSticker;

        private WPP theApp;

        public BattleButton(WPP app):base()
        {
            // The button stays hidden until RefreshDisplay runs with a non-null report.
            IsVisible = false;
            theApp = app;
            TextColor = Color.White;
            _selectedColor = Color.White;
            _highlightColor = Color.Yellow;
            _normalColor = Color.GhostWhite;
            _disabledColor = Color.Gray;

            // Sits to the right of the location text, covering x 200 to 269. Its picture is chosen
            // per victor in RefreshDisplay, so none is loaded here.
            _VictoryFlag = new DispNode();
            _VictoryFlag.TextColor = _normalColor;
            _VictoryFlag.PictureColor = Color.White;
            _VictoryFlag.DispRect = new Rectangle(200, 20, 69,45);
            _VictoryFlag.Font = theApp.NormalFont;
            _VictoryFlag.TextAlign = Alignment.Center;
            AddChild(_VictoryFlag);

            // Alpha 192 of 255 draws it about 75% opaque over the location text. It is hidden
            // until a report has _InvasionSuccessful set.
            _capturedSticker = new DispNode();
            _capturedSticker.TextColor = Color.White;
            _capturedSticker.Alpha = 192;
            _capturedSticker.IsVisible = false;
            _capturedSticker.Picture = theApp.GameContent.Load<Texture2D>("Content\\Graphics\\Captured");
            _capturedSticker.DispRect = new Rectangle(50, 10, 100, 22);
            AddChild(_capturedSticker);

            _LocationNode = new DispNode();
            _LocationNode.TextColor = _normalColor;
            _LocationNode.DispRect = new Rectangle(5, 0, 190, 60);
            _LocationNode.Font = theApp.MenuFont;
            _LocationNode.TextAlign = Alignment.Center;
            AddChild(_LocationNode);

            _DateNode = new DispNode();
            _DateNode.TextColor = _normalColor;
            _DateNode.DispRect = new Rectangle(45, 40, 110, 30);
            _DateNode.Font = theApp.NormalFont;
            _DateNode.TextAlign = Alignment.Center;
            AddChild(_DateNode);

            // The picture of each ship node is chosen in RefreshDisplay. Both nodes start hidden,
            // so a side with no matching flag shows nothing.
            _IJNShips = new DispNode();
            _IJNShips.TextColor = _normalColor;
            _IJNShips.PictureColor = Color.White;
            _IJNShips.DispRect = new Rectangle(0, 40, 45, 17);
            _IJNShips.Font = theApp.NormalFont;
            _IJNShips.TextAlign = Alignment.Center;
            _IJNShips.IsVisible = false;
            AddChild(_IJNShips);

            _AlliedShips = new DispNode();
            _AlliedShips.TextColor = _normalColor;
            _AlliedShips.PictureColor = Color.White;
            _AlliedShips.DispRect = new Rectangle(153, 40, 45, 17);
            _AlliedShips.Font = theApp.NormalFont;
            _AlliedShips.TextAlign = Alignment.Center;
            _AlliedShips.IsVisible = false;
            AddChild(_AlliedShips);

            // Unlike the ship nodes, the transport pictures are loaded once here, and later code
            // changes only their visibility.
            _IJNTransports = new DispNode();
            _IJNTransports.TextColor = _normalColor;
            _IJNTransports.PictureColor = Color.White;
            _IJNTransports.DispRect = new Rectangle(5, 55, 45, 17);
            _IJNTransports.Font = theApp.NormalFont;
            _IJNTransports.TextAlign = Alignment.Center;
            _IJNTransports.Picture = theApp.Content.Load<Texture2D>("Content\\Graphics\\IJNTT");
            _IJNTransports.IsVisible = false;
            AddChild(_IJNTransports);

            _AlliedTransports = new DispNode();
            _AlliedTransports.TextColor = _normalColor;
            _AlliedTransports.PictureColor = Color.White;
            _AlliedTransports.DispRect = new Rectangle(150, 55, 45, 17);
            _AlliedTransports.Font = theApp.NormalFont;
            _AlliedTransports.TextAlign = Alignment.Center;
            _AlliedTransports.Picture = theApp.Content.Load<Texture2D>("Content\\Graphics\\USNTT");
            _AlliedTransports.IsVisible = false;
            AddChild(_AlliedTransports);
        }

        public void RefreshDisplay()
        {
            if (_battle != null)
            {
                // The location and date are read without checks, so a report passed in must carry
                // a location.
                _LocationNode.Text = _battle._loc.name;
                _DateNode.Text = theApp.ActiveGame.DateDisplay(_battle._turn);

                // Allies gets the USN flag and Japan the IJN flag. Any other value of _victor
                // hides the flag, so no stale flag stays when the button is reused.
                switch (_battle._victor)
                {
                    case WPPXNA.Elements.sides.Allies:
                        _VictoryFlag.Picture = theApp.GameContent.Load<Texture2D>("Content\\Battleboard\\USNControlFlag");
                        _VictoryFlag.IsVisible = true;
                        break;
                    case WPPXNA.Elements.sides.Japan:
                        _VictoryFlag.Picture = theApp.GameContent.Load<Texture2D>("Content\\Battleboard\\IJNControlFlag");
                        _VictoryFlag.IsVisible = true;
                        break;
                    default:
                        _VictoryFlag.IsVisible = false;
                        break;
                }

                if (_battle._InvasionSuccessful)
                {
                    _capturedSticker.IsVisible = true;
                }
                else
                {
                    _capturedSticker.IsVisible = false;
                }

                // Each side shows at most one icon, from the first flag that is true in the order
                // CV, BB, CA. For example, a report with both bIJNBB and bIJNCA set shows the
                // IJNBB picture.
                if (_battle.bIJNCV)
                {
                    _IJNShips.Picture = theApp.Content.Load<Texture2D>("Content\\Graphics\\IJNCV");
                    _IJNShips.IsVisible = true;
                }
                else if (_battle.bIJNBB)
                {
                    _IJNShips.Picture = theApp.Content.Load<Texture2D>("Content\\Graphics\\IJNBB");
                    _IJNShips.IsVisible = true;
                }
                else if (_battle.bIJNCA)
                {
                    _IJNShips.Picture = theApp.Content.Load<Texture2D>("Content\\Graphics\\IJNCA");
                    _IJNShips.IsVisible = true;
                }
                else
                {
                    _IJNShips.IsVisible = false;
                }

                if (_battle.bAlliedCV)
                {
                    _AlliedShips.Picture = theApp.Content.Load<Texture2D>("Content\\Graphics\\USNCV");
                    _AlliedShips.IsVisible = true;
                }
                else if (_battle.bAlliedBB)
                {
                    _AlliedShips.Picture = theApp.Content.Load<Texture2D>("Content\\Graphics\\USNBB");
                    _AlliedShips.IsVisible = true;
                }
                else if (_battle.bAlliedCA)
                {
                    _AlliedShips.Picture = theApp.Content.Load<Texture2D>("Content\\Graphics\\USNCA");
                    _AlliedShips.IsVisible = true;
                }
                else
                {
                    _AlliedShips.IsVisible = false;
                }

                // Both icons are reset first so that a reused button doesn't keep the previous
                // report's transports. Only Invade missions show one, and the IJN flag is checked
                // first, so if both invasion flags are set only the IJN transport appears.
                _IJNTransports.IsVisible = false;
                _AlliedTransports.IsVisible = false;
                if (_battle._mission == ShipGroup.MissionType.Invade)
                {
                    if (_battle.bIJNInvasion)
                    {
                        _IJNTransports.IsVisible = true;
                    }
                    else if (_battle.bAlliedInvasion)
                    {
                        _AlliedTransports.IsVisible = true;
                    }
                }

                // The button is made visible only after every child has been updated.
                IsVisible = true;
            }
            else
            {
                // A null report hides the whole button, children included.
                IsVisible = false;
            }
        } // RefreshDisplay

        /// <summary>
        /// The children are never tested, so a point anywhere in _screenRect returns the button
        /// itself. When the button is ignoreNode or hidden, it returns null.
        /// </summary>
        public override DispNode HitTest(Point pt, DispNode ignoreNode)
        {
            if (IsVisible && this != ignoreNode && _screenRect.Contains(pt))
            {
                return this;
            }
            return null;
        }

        public BattleReport Battle
        {
            get { return _battle; }
            // The setter refreshes immediately, so assigning null hides the button.
            set
            {
                _battle = value;
                SubjectElement = _battle;
                RefreshDisplay();
            }
        } // Battle

    }

}
