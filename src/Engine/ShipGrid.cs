using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WPPXNA.Elements;
using WPPXNA.Disp;

namespace WPPXNA.Engine
{
    /// <summary>
    /// Fixed grid of ship buttons over a ship list, with an optional header row and scroll arrows
    /// when the list is longer than the grid. Ships are laid out line by line (a line is a column
    /// when scrolling horizontally, a row when scrolling vertically). Bound ships have
    /// Ship.DisplayButton set to their button; ships off the grid have it null. Ships can be
    /// dragged from one grid and dropped on another of the same side.
    /// </summary>
    public class ShipGrid : Panel
    {
        /// <summary>Width of one ship column; 5 columns fit a 1024 wide grid.</summary>
        public const int CellWidth = 184;
        protected const int HeaderHeight = 24;

        protected int _numColumns;
        /// <summary>Ship rows, not counting the header.</summary>
        protected int _numRows;
        protected int _XMargin;
        protected int _YMargin;
        protected int _Height;
        protected int _Width;
        protected int _scrollButtonWidth;
        protected int _scrollButtonHeight;
        protected bool _bScrollVert;
        protected bool _AreButtonsDraggable;
        protected bool _provideOurOwnBackground;
        protected Point _position;

        /// <summary>Picture drawn faintly behind the ships (the port picture on the air strike board).</summary>
        public Texture2D Background;
        public int BackgroundAlpha = 255;
        /// <summary>Header text for a list that is not a ship group.</summary>
        public string Caption;

        protected IList<Ship> _shipList;
        protected List<Ship> _ships = new List<Ship>();
        protected int _scrollPos;
        protected List<ShipButton> _buttons = new List<ShipButton>();
        protected DispButton _scrollLess;
        protected DispButton _scrollMore;
        protected DispNode _headerNode;

        public ShipGrid(WPP app)
            : base(app)
        {
            _numColumns = 5;
            _numRows = 1;
            _XMargin = 12;
            _YMargin = 6;
            _Height = 122;
            _Width = 1024;
            _scrollButtonWidth = 40;
            _scrollButtonHeight = 122;
            _bScrollVert = false;
            _AreButtonsDraggable = false;
            _provideOurOwnBackground = false;
        }

        /// <summary>Top-left corner on the screen; moves the grid when it is already built.</summary>
        public Point Position
        {
            get { return _position; }
            set
            {
                _position = value;
                if (_rootDispNode != null)
                {
                    Rectangle r = _rootDispNode.DispRect;
                    _rootDispNode.DispRect = new Rectangle(value.X, value.Y, r.Width, r.Height);
                }
            }
        }

        /// <summary>
        /// The ships shown. A ShipGroup also gets a header with its name and mission, and its Grid
        /// field points back here.
        /// </summary>
        public IList<Ship> ShipList
        {
            get { return _shipList; }
            set
            {
                ShipGroup oldGroup = _shipList as ShipGroup;
                if (oldGroup != null && oldGroup.Grid == this)
                {
                    oldGroup.Grid = null;
                }

                if (value != _shipList)
                {
                    _scrollPos = 0;
                }

                _shipList = value;
                ShipGroup group = value as ShipGroup;
                if (group != null)
                {
                    group.Grid = this;
                }

                Rebind();
            }
        }

        /// <summary>Lets the player drag ships out of and into this grid.</summary>
        public void AllowPlayerManipulation(bool bAllow)
        {
            _AreButtonsDraggable = bAllow;
            Rebind();
        }

        protected int PerLine { get { return _bScrollVert ? _numColumns : _numRows; } }
        protected int VisibleLines { get { return _bScrollVert ? _numRows : _numColumns; } }
        protected int NumLines { get { return (_ships.Count + PerLine - 1) / PerLine; } }
        protected int MaxScrollPos { get { return Math.Max(0, NumLines - VisibleLines); } }

        /// <summary>
        /// Builds the grid afresh. The root is a background target, so a ship dropped anywhere on
        /// the grid finds it.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            DropTarget root = new DropTarget();
            root.BackgroundButton = true;
            root.cmdTarget = this;
            _rootDispNode = root;
            _rootDispNode.DispRect = new Rectangle(_position.X, _position.Y, _Width, _Height);
            Layout();
        }

        /// <summary>Sets the width and fits as many ship columns as the width allows.</summary>
        public void SetWidthAndColumns(int width)
        {
            _Width = width;
            _numColumns = Math.Max(1, (width - 2 * _scrollButtonWidth - 2 * _XMargin) / CellWidth);
            if (_rootDispNode != null)
            {
                Rectangle r = _rootDispNode.DispRect;
                _rootDispNode.DispRect = new Rectangle(r.X, r.Y, width, r.Height);
                Layout();
            }
        }

        /// <summary>Builds the header, the scroll arrows and one button per cell.</summary>
        protected void Layout()
        {
            UnbindAll();
            foreach (ShipButton b in _buttons)
            {
                _rootDispNode.RemoveChild(b);
            }

            _buttons.Clear();
            _rootDispNode.RemoveChild(_headerNode);
            _rootDispNode.RemoveChild(_scrollLess);
            _rootDispNode.RemoveChild(_scrollMore);

            _headerNode = new DispNode();
            _headerNode.DispRect = new Rectangle(_scrollButtonWidth + _XMargin, _YMargin / 2,
                _Width - 2 * (_scrollButtonWidth + _XMargin), HeaderHeight);
            _headerNode.Font = theApp.NormalFont;
            _headerNode.TextColor = Color.White;
            _headerNode.TextAlign = DispNode.Alignment.Left;
            _rootDispNode.AddChild(_headerNode);

            _scrollLess = CreateScrollButton(0, _bScrollVert ? WPP.CommandID.ScrollUp : WPP.CommandID.ScrollLeft,
                _bScrollVert ? "^" : "<");
            _scrollMore = CreateScrollButton(_Width - _scrollButtonWidth,
                _bScrollVert ? WPP.CommandID.ScrollDown : WPP.CommandID.ScrollRight, _bScrollVert ? "v" : ">");

            int top = _YMargin + HeaderHeight;
            int cellW = (_Width - 2 * (_scrollButtonWidth + _XMargin)) / _numColumns;
            int cellH = (_Height - top - _YMargin) / _numRows;
            for (int row = 0; row < _numRows; row++)
            {
                for (int col = 0; col < _numColumns; col++)
                {
                    ShipButton b = new ShipButton(theApp);
                    b.DispRect = new Rectangle(_scrollButtonWidth + _XMargin + col * cellW + 2,
                        top + row * cellH + 2, cellW - 4, cellH - 4);
                    b.cmdTarget = this;
                    b.ParentGrid = this;
                    b.IsVisible = false;
                    _rootDispNode.AddChild(b);
                    _buttons.Add(b);
                }
            }
            Rebind();
        }

        private DispButton CreateScrollButton(int x, WPP.CommandID cmd, string text)
        {
            DispButton b = new DispButton();
            b.DispRect = new Rectangle(x, (_Height - _scrollButtonHeight) / 2, _scrollButtonWidth, _scrollButtonHeight);
            b.Text = text;
            b.Font = theApp.MenuFont;
            b.Picture = theApp.BlueGradient1Texture;
            b.AlwaysUseNormalColorForPicture = true;
            b.SetStandardColors(theApp);
            b.cmdID = cmd;
            b.cmdTarget = this;
            _rootDispNode.AddChild(b);
            return b;
        }

        /// <summary>Clears the buttons and the ships' DisplayButton links.</summary>
        protected void UnbindAll()
        {
            foreach (ShipButton b in _buttons)
            {
                if (b.ship != null && b.ship.DisplayButton == b)
                {
                    b.ship.DisplayButton = null;
                }

                b.ship = null;
                b.IsVisible = false;
            }
        }

        /// <summary>
        /// Binds the visible part of the list to the buttons and refreshes header, background and
        /// scroll arrows. Call it whenever the list changed.
        /// </summary>
        public void Rebind()
        {
            _ships.Clear();
            if (_shipList != null)
            {
                foreach (Ship s in _shipList)
                {
                    _ships.Add(s);
                }
            }

            _scrollPos = Math.Min(_scrollPos, MaxScrollPos);
            if (_rootDispNode == null)
            {
                return;
            }

            if (Background != null)
            {
                _rootDispNode.Picture = Background;
                _rootDispNode.Alpha = (byte)BackgroundAlpha;
            }
            else
            {
                _rootDispNode.Picture = _provideOurOwnBackground
                    ? theApp.GameContent.Load<Texture2D>("Content\\Backgrounds\\TFListBackground") : null;
                _rootDispNode.Alpha = 255;
            }
            _rootDispNode.PictureColor = Color.White;

            ShipGroup group = _shipList as ShipGroup;
            if (group != null)
            {
                string mission = group.MissionText(false);
                _headerNode.Text = group.name + (string.IsNullOrEmpty(mission) ? "" : "  -  " + mission);
            }
            else
            {
                if (null != Caption)
                {
                    _headerNode.Text = Caption;
                }
                else
                {
                    _headerNode.Text = "";
                }
            }

            UnbindAll();
            int first = _scrollPos * PerLine;
            for (int cell = 0; cell < _buttons.Count; cell++)
            {
                // The button index runs row by row; the list runs line by line.
                int row = cell / _numColumns;
                int col = cell % _numColumns;
                int idx = _bScrollVert ? first + row * _numColumns + col : first + col * _numRows + row;
                ShipButton b = _buttons[cell];
                if (idx < _ships.Count)
                {
                    Ship s = _ships[idx];
                    b.Dragable = _AreButtonsDraggable;
                    b.ship = s;
                    s.DisplayButton = b;
                    b.IsVisible = true;
                }
            }

            bool bScrolls = NumLines > VisibleLines;
            _scrollLess.IsVisible = bScrolls;
            _scrollMore.IsVisible = bScrolls;
            _scrollLess.Enabled = _scrollPos > 0;
            _scrollMore.Enabled = _scrollPos < MaxScrollPos;
        }

        /// <summary>
        /// Scrolls just far enough that the ship has a button. Afterwards Ship.DisplayButton and
        /// its screen position are current.
        /// </summary>
        public void ScrollShipIntoView(Ship ship)
        {
            Rebind();
            int idx = _ships.IndexOf(ship);
            if (idx < 0)
            {
                return;
            }

            int line = idx / PerLine;
            if (line < _scrollPos)
            {
                _scrollPos = line;
            }
            else if (line >= _scrollPos + VisibleLines)
            {
                _scrollPos = line - VisibleLines + 1;
            }

            Rebind();
        }

        /// <summary>
        /// Takes a ship dragged from another grid. A ship group takes it through its own Add,
        /// which removes it from its old group; a plain list takes it from the source grid's
        /// list. Only ships of the same side are accepted.
        /// </summary>
        public bool AcceptDrop(ShipButton dragged)
        {
            Ship s = dragged != null ? dragged.ship : null;
            ShipGrid from = dragged != null ? dragged.ParentGrid : null;
            if (s == null || from == this || !_AreButtonsDraggable || _shipList == null)
            {
                return false;
            }

            ShipGroup group = _shipList as ShipGroup;
            if (group != null)
            {
                if (group.side != s.side)
                {
                    return false;
                }

                ((ICollection<Ship>)group).Add(s);
            }
            else
            {
                foreach (Ship other in _shipList)
                {
                    if (other.side != s.side)
                    {
                        return false;
                    }
                }

                if (from == null || from._shipList == null || !from._shipList.Remove(s))
                {
                    return false;
                }

                _shipList.Add(s);
            }
            theApp.PlayCue(WPP.AudioCues.ReassignShip);
            if (from != null)
            {
                from.Rebind();
            }

            Rebind();
            return true;
        }

        /// <summary>
        /// Drops the ships' links to this grid's buttons (they are off screen now) but keeps the
        /// grid attached, showing and reusable; a later Rebind or scroll links them again.
        /// </summary>
        public override void DeInitialize()
        {
            foreach (ShipButton b in _buttons)
            {
                if (b.ship != null && b.ship.DisplayButton == b)
                {
                    b.ship.DisplayButton = null;
                }
            }
        }

        /// <summary>The grid under a node: the one whose button or background it is.</summary>
        protected static ShipGrid GridOf(DispNode node)
        {
            for (; node != null; node = node.Parent)
            {
                DispButton b = node as DispButton;
                if (b != null && b.cmdTarget is ShipGrid)
                {
                    return (ShipGrid)b.cmdTarget;
                }
            }
            return null;
        }

        /// <summary>One of our ship buttons was dragged and let go: the grid under it takes the ship.</summary>
        public override void OnDrop(Point mousePt, DispButton dragged, DispNode target)
        {
            ShipGrid dest = GridOf(target);
            if (dest != null)
            {
                dest.AcceptDrop(dragged as ShipButton);
            }
        }

        public override void OnCommand(Point mousePt, WPP.CommandID CommandID, Element eSubject, Element eObject)
        {
            switch (CommandID)
            {
                case WPP.CommandID.ScrollLeft:
                case WPP.CommandID.ScrollUp:
                    if (_scrollPos > 0)
                    {
                        _scrollPos--;
                        Rebind();
                    }
                    break;
                case WPP.CommandID.ScrollRight:
                case WPP.CommandID.ScrollDown:
                    if (_scrollPos < MaxScrollPos)
                    {
                        _scrollPos++;
                        Rebind();
                    }
                    break;
                case WPP.CommandID.None:
                    break;
                default:
                    if (_owningScreen != null)
                    {
                        _owningScreen.OnCommand(mousePt, CommandID, eSubject, eObject);
                    }

                    break;
            }
        }
    }
}
