using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WPPXNA.Elements;
using WPPXNA.Disp;

namespace WPPXNA.Engine
{
    /// <summary>
    /// Box of squadron buttons on the air strike board: a base (CAP) box or a strike box of one
    /// side. Every squadron in the list has a button (AirSquadron._display) and points back at the
    /// box (_airGrid, _gridAssignment). The player drags squadrons between the lower boxes; a
    /// strike box only takes squadrons that can reach the target.
    /// </summary>
    public class AircraftGrid : Panel
    {
        public enum type { none, CAP, Base, Strike }

        protected const int ButtonWidth = 120;
        protected const int ButtonHeight = 58;
        protected const int BoxHeight = 122;

        protected type _gridType;
        protected Point _gridPosition;
        protected sides _side = sides.None;
        protected bool _allowManipulation;
        protected IList<AirSquadron> _squadronList;
        protected List<AircraftButton> _buttons = new List<AircraftButton>();

        /// <summary>Background of the box.</summary>
        public Texture2D Picture;
        /// <summary>Width of the box; the buttons wrap at it.</summary>
        public int Width = 504;
        /// <summary>Distance a squadron must reach to join this box (0 for base boxes).</summary>
        public uint RangeToTarget;

        public AircraftGrid(WPP app, type gridType)
            : base(app)
        {
            _gridType = gridType;
        }

        /// <summary>Top-left corner on the screen; set before Initialize (SetPosition moves it later).</summary>
        public Point Position
        {
            get { return _gridPosition; }
            set { SetPosition(value.X, value.Y); }
        }

        /// <summary>Moves the box.</summary>
        public void SetPosition(int x, int y)
        {
            _gridPosition = new Point(x, y);
            if (_rootDispNode != null)
            {
                _rootDispNode.DispRect = new Rectangle(x, y, Width, BoxHeight);
            }
        }

        /// <summary>Lets the player drag the squadrons, or not.</summary>
        public void AllowPlayerManipulation(bool bAllow)
        {
            _allowManipulation = bAllow;
            foreach (AircraftButton b in _buttons)
            {
                b.Dragable = bAllow;
            }
        }

        /// <summary>The side whose squadrons the box takes.</summary>
        public void SetSide(sides side)
        {
            _side = side;
        }

        /// <summary>
        /// The live squadron list of the box. Setting it claims every squadron in it for this box
        /// and rebuilds the buttons.
        /// </summary>
        public IList<AirSquadron> SquadronList
        {
            get { return _squadronList; }
            set
            {
                _squadronList = value;
                if (value != null)
                {
                    foreach (AirSquadron sq in value)
                    {
                        sq._airGrid = this;
                        sq._gridAssignment = _gridType;
                    }
                }
                RecalcList();
            }
        }

        /// <summary>Same side as the box, and for a strike box enough range to reach the target.</summary>
        public bool IsSquadronAllowed(AirSquadron sq)
        {
            if (sq == null || (_side != sides.None && sq.side != _side))
            {
                return false;
            }

            return _gridType != type.Strike || sq._maxRange >= RangeToTarget;
        }

        /// <summary>Puts a squadron in the box.</summary>
        public void AddSquadron(AirSquadron sq)
        {
            if (_squadronList == null)
            {
                _squadronList = new List<AirSquadron>();
            }

            if (!_squadronList.Contains(sq))
            {
                _squadronList.Add(sq);
            }

            sq._airGrid = this;
            sq._gridAssignment = _gridType;
            sq._strikeRange = RangeToTarget;
            RecalcList();
        }

        /// <summary>Takes a squadron out of the box.</summary>
        public void RemoveSquadron(AirSquadron sq)
        {
            if (_squadronList != null)
            {
                _squadronList.Remove(sq);
            }

            if (sq._airGrid == this)
            {
                sq._airGrid = null;
            }

            if (sq._display != null && _buttons.Contains(sq._display))
            {
                sq._display = null;
            }

            RecalcList();
        }

        /// <summary>
        /// A squadron button dropped on this box: allowed squadrons leave their old box and join
        /// this one, the same way a network assignment moves them.
        /// </summary>
        public bool AcceptDrop(AirSquadron sq)
        {
            if (sq == null || !_allowManipulation || sq._airGrid == this)
            {
                return false;
            }

            if (!IsSquadronAllowed(sq) || (sq._airGrid != null && !sq._airGrid._allowManipulation))
            {
                theApp.PlayCue(WPP.AudioCues.Error);
                return false;
            }
            if (sq._airGrid != null)
            {
                sq._airGrid.RemoveSquadron(sq);
            }

            AddSquadron(sq);
            theApp.PlayCue(WPP.AudioCues.ReassignShip);
            return true;
        }

        public override void Initialize()
        {
            base.Initialize();
            DropTarget root = new DropTarget();
            root.BackgroundButton = true;
            root.cmdTarget = this;
            _rootDispNode = root;
            _rootDispNode.DispRect = new Rectangle(_gridPosition.X, _gridPosition.Y, Width, BoxHeight);
            _rootDispNode.Picture = Picture;
            _rootDispNode.PictureColor = Color.White;
            foreach (AircraftButton b in _buttons)
            {
                _rootDispNode.AddChild(b);
            }

            RecalcList();
        }

        /// <summary>Keeps the buttons bound so the board can come back without a new Initialize.</summary>
        public override void DeInitialize()
        {
        }

        /// <summary>
        /// One button per squadron, wrapping at the box width. When more rows are needed than the
        /// box holds, the rows are drawn closer together. Nothing is shown before Initialize,
        /// which binds the buttons itself.
        /// </summary>
        public void RecalcList()
        {
            if (_rootDispNode == null)
            {
                return;
            }

            int count = _squadronList != null ? _squadronList.Count : 0;
            while (_buttons.Count < count)
            {
                AircraftButton b = new AircraftButton(theApp);
                b.cmdTarget = this;
                _buttons.Add(b);
                _rootDispNode.AddChild(b);
            }
            int perRow = Math.Max(1, (Width - 4) / (ButtonWidth + 4));
            int rows = (count + perRow - 1) / perRow;
            int rowStep = rows > 1 ? Math.Min(ButtonHeight + 2, (BoxHeight - 4 - ButtonHeight) / (rows - 1)) : 0;
            for (int i = 0; i < _buttons.Count; i++)
            {
                AircraftButton b = _buttons[i];
                AirSquadron old = b.Squadron;
                if (i < count)
                {
                    AirSquadron sq = _squadronList[i];
                    if (old != null && old != sq && old._display == b)
                    {
                        old._display = null;
                    }

                    b.DispRect = new Rectangle(4 + (i % perRow) * (ButtonWidth + 4), 2 + (i / perRow) * rowStep,
                        ButtonWidth, ButtonHeight);
                    if (old != sq)
                    {
                        b.Squadron = sq;
                    }
                    else
                    {
                        b.UpdateDisplay();
                    }

                    b.Dragable = _allowManipulation;
                    b.IsVisible = true;
                    sq._display = b;
                }
                else
                {
                    if (old != null && old._display == b)
                    {
                        old._display = null;
                    }

                    if (old != null)
                    {
                        b.Disconnect();
                    }

                    b.IsVisible = false;
                }
            }
        }

        /// <summary>One of our squadron buttons was let go: the box under it takes the squadron.</summary>
        public override void OnDrop(Point mousePt, DispButton dragged, DispNode target)
        {
            AircraftButton button = dragged as AircraftButton;
            for (DispNode node = target; node != null && button != null; node = node.Parent)
            {
                DispButton b = node as DispButton;
                if (b != null && b.cmdTarget is AircraftGrid)
                {
                    ((AircraftGrid)b.cmdTarget).AcceptDrop(button.Squadron);
                    return;
                }
            }
        }

        public override void OnCommand(Point mousePt, WPP.CommandID CommandID, Element eSubject, Element eObject)
        {
            if (CommandID != WPP.CommandID.None && _owningScreen != null)
            {
                _owningScreen.OnCommand(mousePt, CommandID, eSubject, eObject);
            }
        }
    }
}
