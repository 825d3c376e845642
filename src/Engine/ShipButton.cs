using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WPPXNA.Elements;
using WPPXNA.Disp;

namespace WPPXNA.Engine
{
    /// <summary>
    /// Button for one ship: name, type icon, damage state and the hit recap, laid out to the
    /// button's size when a ship is bound. A ship grid keeps Ship.DisplayButton pointing at the
    /// button that shows the ship, and the battle animations play their hit, splash and fire
    /// effects on it.
    /// </summary>
    public class ShipButton : DispButton
    {
        protected WPP theApp;
        protected Ship _ship;

        /// <summary>The grid this button belongs to; null for list entries.</summary>
        public ShipGrid ParentGrid;
        /// <summary>Draws the name on a gradient band across the top.</summary>
        public bool UseNameBackground = true;

        protected DispNode _nameNode;
        protected DispNode _iconNode;
        protected DispNode _statusNode;
        protected DispNode _recapNode;
        protected DispNode _effectNode;

        public ShipButton(WPP app)
        {
            theApp = app;
            DontHistTestChildren = true;
            Picture = theApp.BlueGradient1Texture;
            PictureColor = Color.White;
            Alpha = 220;
            SetStandardColors(theApp);
            cmdID = WPP.CommandID.SelectShip;

            _nameNode = AddNode(theApp.NormalFont, Alignment.Left);
            _iconNode = AddNode(null, Alignment.Left);
            _statusNode = AddNode(theApp.SmallFont, Alignment.Left);
            _recapNode = AddNode(theApp.SmallFont, Alignment.Left);
            _recapNode.TextColor = Color.Yellow;
            _effectNode = AddNode(theApp.PanelHeading, Alignment.Center);
            _effectNode.IsVisible = false;
        }

        private DispNode AddNode(SpriteFont font, Alignment align)
        {
            DispNode node = new DispNode();
            node.Font = font;
            node.TextColor = Color.White;
            node.PictureColor = Color.White;
            node.TextAlign = align;
            node.IgnoreHitTest = true;
            AddChild(node);
            return node;
        }

        /// <summary>
        /// The ship shown. Setting it binds the button (SubjectElement too) and refreshes the
        /// display; Ship.DisplayButton is left to the grid.
        /// </summary>
        public Ship ship
        {
            get { return _ship; }
            set
            {
                _ship = value;
                SubjectElement = value;
                UpdateDisplay();
            }
        }

        public override void Disconnect()
        {
            _ship = null;
            base.Disconnect();
        }

        /// <summary>Asset of the small type icon: IJN or USN, and CV, BB, CA or TT.</summary>
        protected static string IconAssetFor(Ship s)
        {
            string type;
            switch (s.Type)
            {
                case Ship.type.CV:
                case Ship.type.CVL:
                    type = "CV";
                    break;
                case Ship.type.BB:
                case Ship.type.BC:
                    type = "BB";
                    break;
                case Ship.type.CA:
                case Ship.type.CL:
                    type = "CA";
                    break;
                default:
                    type = "TT";
                    break;
            }
            return "Content\\Graphics\\" + (s.side == sides.Japan ? "IJN" : "USN") + type;
        }

        /// <summary>Second line of the button: damage state.</summary>
        protected virtual string StatusText()
        {
            if (_ship.IsSunk)
            {
                return _ship.Type.ToString() + "  SUNK";
            }

            string text = _ship.Type.ToString();
            if (_ship.DamagePct > 0)
            {
                text += "  damage " + ((int)Math.Round(_ship.DamagePct * 100)).ToString() + "%";
            }

            return text;
        }

        /// <summary>Lays the children out for the current size and refreshes every text.</summary>
        public virtual void UpdateDisplay()
        {
            int w = DispRect.Width;
            int h = DispRect.Height;
            _nameNode.DispRect = new Rectangle(4, 0, w - 8, Math.Min(22, h / 2));
            _effectNode.DispRect = new Rectangle(0, 0, w, h);
            if (_ship == null)
            {
                _nameNode.Text = "";
                _statusNode.Text = "";
                _iconNode.Picture = null;
                _recapNode.IsVisible = false;
                return;
            }
            _nameNode.Text = _ship.name;
            _nameNode.Picture = UseNameBackground ? theApp.BlueGradient1Texture : null;
            _nameNode.TextColor = _ship.IsSunk ? Color.Gray : Color.White;
            _iconNode.Picture = theApp.GameContent.Load<Texture2D>(IconAssetFor(_ship));
            _statusNode.Text = StatusText();
            _statusNode.TextColor = _ship.IsSunk ? Color.Red : (_ship.DamagePct >= 0.5 ? Color.Orange : Color.White);
            UpdateDamageRecapDisplay();
        }

        /// <summary>Shows this round's shell, torpedo and bomb hits while the ship's recap flag is set.</summary>
        public void UpdateDamageRecapDisplay()
        {
            _recapNode.IsVisible = _ship != null && _ship.ShowDamageRecap;
            if (_recapNode.IsVisible)
            {
                _recapNode.Text = "Hits: " + _ship.ShellHits + " shell, " + _ship.TorpedoHits
                    + " torp, " + _ship.BombHits + " bomb";
            }
            PlaceStatusLines();
        }

        /// <summary>
        /// Places the icon, the status line and the hits line below the name. A button too short
        /// for the hits line below the status line (the rows of the battle report and of the loss
        /// lists) shows the status on the name band, to the right, and the hits line in place of
        /// the icon and status, so that both read.
        /// </summary>
        private void PlaceStatusLines()
        {
            int w = DispRect.Width;
            int h = DispRect.Height;
            int nameH = Math.Min(22, h / 2);
            if (_recapNode.IsVisible && h < nameH + 38)
            {
                _iconNode.IsVisible = false;
                _statusNode.TextAlign = Alignment.Right;
                _statusNode.DispRect = new Rectangle(4, 0, w - 8, nameH);
                _recapNode.DispRect = new Rectangle(4, nameH, w - 8, h - nameH);
            }
            else
            {
                _iconNode.IsVisible = true;
                _statusNode.TextAlign = Alignment.Left;
                _iconNode.DispRect = new Rectangle(4, nameH + 2, 45, 17);
                _statusNode.DispRect = new Rectangle(54, nameH, w - 58, 20);
                _recapNode.DispRect = new Rectangle(4, nameH + 20, w - 8, 18);
            }
        }

        /// <summary>
        /// Flashes a short text over the button and fades it out through the owning screen's
        /// effect list. Without a screen (a list entry) only the text is set.
        /// </summary>
        protected void ShowEffect(string text, Color color)
        {
            _effectNode.Text = text;
            _effectNode.TextColor = color;
            _effectNode.Alpha = 255;
            _effectNode.IsVisible = true;
            Screen screen = ParentGrid != null ? ParentGrid.OwningScreen : null;
            if (screen != null)
            {
                screen.AddDispEffect(new TextFadeEffect(_effectNode, theApp.LastRealTime,
                    TimeSpan.FromMilliseconds(1500), 255, 0));
            }
        }

        /// <summary>Shows the ship firing.</summary>
        public void FireShells(int count)
        {
            ShowEffect("FIRE", Color.Orange);
        }

        /// <summary>Shows shells missing the ship.</summary>
        public void SplashShells(int count)
        {
            ShowEffect(count.ToString() + " splashes", Color.LightBlue);
        }

        /// <summary>Shows shell hits on the ship.</summary>
        public void ExplodeHits(int count)
        {
            UpdateDisplay();
            ShowEffect(count == 1 ? "HIT" : count.ToString() + " HITS", Color.Red);
        }

        /// <summary>Shows a torpedo missing the ship.</summary>
        public void MissTorpedo(int count)
        {
            theApp.PlayCue(WPP.AudioCues.TorpedoMiss);
            ShowEffect("torpedo missed", Color.LightBlue);
        }

        /// <summary>Shows torpedo hits on the ship.</summary>
        public void HitTorpedo(int count)
        {
            theApp.PlayCue(WPP.AudioCues.TorpedoHit);
            UpdateDisplay();
            ShowEffect(count == 1 ? "TORPEDO HIT" : count.ToString() + " TORPEDO HITS", Color.Red);
        }

        /// <summary>Shows bombs missing the ship.</summary>
        public void SplashBombs(int count)
        {
            ShowEffect(count == 1 ? "near miss" : count.ToString() + " near misses", Color.LightBlue);
        }
    }
}
