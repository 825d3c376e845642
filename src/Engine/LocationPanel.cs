using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WPPXNA.Disp;
using WPPXNA.Elements;

namespace WPPXNA.Engine
{
    /// <summary>
    /// Panel for one base: its owner, size and land-based aircraft, and every ship group there
    /// (ships in port first, then the task forces), each in a ship grid. On the player's own base
    /// in orders mode the player creates task forces, drags ships between the grids, disbands task
    /// forces, sends one to the map to pick its mission, and concentrates land-based aircraft.
    /// </summary>
    public class LocationPanel : Panel
    {
        /// <summary>The four home ports, which like major ports may base CVs, BBs and BCs.</summary>
        public static readonly string[] HomePorts = { "Home Islands", "West Coast", "Brisbane", "Ceylon" };

        const int HeaderHeight = 55;
        const int SlotHeight = 178;
        const int SideWidth = 150;
        const int ButtonH = 35;

        /// <summary>The base shown.</summary>
        public Location location;

        /// <summary>The group to bring into view first (chosen from the active-ships list), or null.</summary>
        public ShipGroup _initialShipGroupSelected;

        protected Point _position;
        protected DispNode _back;
        protected DispNode _lbaText;
        protected DispButton _scrollUp;
        protected DispButton _scrollDown;
        protected List<ShipGroup> _groups = new List<ShipGroup>();
        protected List<Slot> _slots = new List<Slot>();
        protected int _scrollPos;

        /// <summary>One visible group row: its grid, and beside it the ship counts and two buttons.</summary>
        protected class Slot
        {
            public ShipGrid grid;
            public DispNode label;
            public DispButton first;
            public DispButton second;
        }

        /// <summary>
        /// Ship grid of this panel. A ship dropped on the ships in port must be allowed to base
        /// there; other drops go through as the grid handles them.
        /// </summary>
        protected class LocationGrid : ShipGrid5x3
        {
            public LocationGrid(WPP app)
                : base(app)
            {
            }

            public override void OnDrop(Point mousePt, DispButton dragged, DispNode target)
            {
                ShipGrid dest = GridOf(target);
                InPortList port = (dest != null) ? dest.ShipList as InPortList : null;
                ShipButton button = dragged as ShipButton;
                if (port != null && button != null && button.ship != null && port.location != null && !CanBaseShip(port.location, button.ship))
                {
                    theApp.PlayCue(WPP.AudioCues.Error);
                    return;
                }
                base.OnDrop(mousePt, dragged, target);
                // The ship counts beside the grids change with the drop.
                LocationPanel panel = _owningScreen as LocationPanel;
                if (null != panel)
                {
                    panel.RecalcGroups();
                }
            }
        }

        public LocationPanel(WPP app)
            : base(app)
        {
        }

        /// <summary>Screen position of the panel's top-left corner; set before Initialize.</summary>
        public Point Position
        {
            get { return _position; }
            set { _position = value; }
        }

        /// <summary>True when the player may give orders here: orders mode and the player's own base.</summary>
        protected bool CanGiveOrders
        {
            get { return theApp.IsOrdersMode && location != null && theApp.IsPlayingSide(location.side); }
        }

        public override void Initialize()
        {
            base.Initialize();
            bModal = true;
            _rootDispNode.DispRect = theApp.ScreenRect;

            int width = theApp.ScreenRect.Width - 2 * _position.X;
            int height = theApp.ScreenRect.Height - _position.Y - 20;
            _back = new DispNode();
            _back.DispRect = new Rectangle(_position.X, _position.Y, width, height);
            _back.Picture = theApp.GameContent.Load<Texture2D>("Content\\Backgrounds\\TFListBackground");
            _back.TextColor = Color.White;
            _rootDispNode.AddChild(_back);

            DispNode flag = new DispNode();
            flag.DispRect = new Rectangle(10, 12, 48, 32);
            flag.Picture = theApp.GameContent.Load<Texture2D>((location.side == sides.Japan) ? "Content\\Graphics\\IJNFlag" : "Content\\Graphics\\USNFlag");
            _back.AddChild(flag);

            AddText(location.name, theApp.PanelHeading, new Rectangle(70, 5, 250, 45));
            AddText("Base size " + location.PortValue + (location.IsMajorBase ? " (major)" : ""), theApp.SmallFont, new Rectangle(330, 6, 190, 20));
            _lbaText = AddText("", theApp.SmallFont, new Rectangle(330, 28, 190, 20));
            AddButton("?", WPP.CommandID.ShowBaseSizeInfo, null, new Rectangle(525, 12, 30, 30));
            DispButton lba = AddButton("Concentrate LBA", WPP.CommandID.ConcentrateLBA, null, new Rectangle(width - 330, 10, 180, ButtonH));
            lba.Enabled = CanGiveOrders;
            lba.IsVisible = CanGiveOrders;
            AddButton("Close", WPP.CommandID.Resume, null, new Rectangle(width - 140, 10, 130, ButtonH));

            int numSlots = System.Math.Max(1, (height - HeaderHeight - ButtonH - 10) / SlotHeight);
            for (int i = 0; i < numSlots; i++)
            {
                CreateSlot(HeaderHeight + i * SlotHeight, width);
            }
            int yScroll = HeaderHeight + numSlots * SlotHeight;
            _scrollUp = AddButton("Previous", WPP.CommandID.ScrollUp, null, new Rectangle(width - 2 * SideWidth - 20, yScroll, SideWidth, ButtonH));
            _scrollDown = AddButton("Next", WPP.CommandID.ScrollDown, null, new Rectangle(width - SideWidth - 10, yScroll, SideWidth, ButtonH));

            RecalcGroups();
            int first = _groups.IndexOf(_initialShipGroupSelected);
            if (first > 0)
            {
                ScrollTo(first);
            }
            SetCurrentButton(null);
        }

        protected DispNode AddText(string text, SpriteFont font, Rectangle rect)
        {
            DispNode node = new DispNode();
            node.DispRect = rect;
            node.Font = font;
            node.TextColor = Color.White;
            node.TextAlign = DispNode.Alignment.Left;
            node.Text = text;
            _back.AddChild(node);
            return node;
        }

        /// <summary>A standard menu button on the panel, in the tab order.</summary>
        protected DispButton AddButton(string text, WPP.CommandID cmdID, Element subject, Rectangle rect)
        {
            DispButton b = CreateMenuButton(text, cmdID, theApp.SmallMenuFont);
            b.DispRect = rect;
            b.SubjectElement = subject;
            _back.AddChild(b);
            AddButtonToTabOrderList(b);
            return b;
        }

        protected void CreateSlot(int y, int width)
        {
            Slot slot = new Slot();
            slot.grid = new LocationGrid(theApp);
            slot.grid.Position = new Point(_position.X + 5, _position.Y + y);
            slot.grid.Initialize();
            slot.grid.SetWidthAndColumns(width - SideWidth - 15);
            slot.grid.OwningScreen = this;
            slot.grid.AllowPlayerManipulation(CanGiveOrders);
            int x = width - SideWidth - 5;
            slot.label = AddText("", theApp.SmallFont, new Rectangle(x, y + 5, SideWidth, 40));
            slot.first = AddButton("", WPP.CommandID.None, null, new Rectangle(x, y + 55, SideWidth, ButtonH));
            slot.second = AddButton("", WPP.CommandID.None, null, new Rectangle(x, y + 100, SideWidth, ButtonH));
            _slots.Add(slot);
        }

        /// <summary>
        /// Rebuilds the group list from the base (ships in port first, then its task forces) and
        /// rebinds the visible rows.
        /// </summary>
        public void RecalcGroups()
        {
            _groups.Clear();
            _groups.Add(location.ShipsInPort);
            foreach (ShipGroup sg in location.shipGroupsForces)
            {
                if (sg.IsTaskForce())
                {
                    _groups.Add(sg);
                }
            }
            ScrollTo(_scrollPos);
            if (_lbaText != null)
            {
                _lbaText.Text = "Land-based aircraft " + location.Airplanes;
            }
        }

        /// <summary>Binds groups from index pos on to the rows, clamping pos to the list.</summary>
        protected void ScrollTo(int pos)
        {
            _scrollPos = System.Math.Max(0, System.Math.Min(pos, _groups.Count - _slots.Count));
            for (int i = 0; i < _slots.Count; i++)
            {
                int idx = _scrollPos + i;
                BindSlot(_slots[i], (idx < _groups.Count) ? _groups[idx] : null);
            }
            // The arrows exist once Initialize has laid out the panel.
            if (_scrollUp != null)
            {
                _scrollUp.IsVisible = _scrollDown.IsVisible = _groups.Count > _slots.Count;
                _scrollUp.Enabled = _scrollPos > 0;
                _scrollDown.Enabled = _scrollPos < _groups.Count - _slots.Count;
            }
        }

        /// <summary>Shows the group in the row; a row without a group hides its grid.</summary>
        protected void BindSlot(Slot slot, ShipGroup sg)
        {
            slot.grid.ShipList = sg;
            slot.grid.OwningScreen = (sg != null) ? this : null;
            bool orders = CanGiveOrders && sg != null;
            slot.label.Text = (sg == null) ? "" : TFListPanel.ShipTypeText(sg);
            if (sg != null && sg.IsInPortList())
            {
                SetSlotButton(slot.first, "New TF", WPP.CommandID.CreateTF, null, orders);
                SetSlotButton(slot.second, "", WPP.CommandID.None, null, false);
            }
            else
            {
                SetSlotButton(slot.first, "Mission", WPP.CommandID.AssignTFMission, sg, orders);
                SetSlotButton(slot.second, "Disband", WPP.CommandID.Disband, sg, orders);
            }
        }

        protected void SetSlotButton(DispButton b, string text, WPP.CommandID cmdID, Element subject, bool show)
        {
            b.Text = text;
            b.cmdID = cmdID;
            b.SubjectElement = subject;
            b.IsVisible = show;
            b.Enabled = show;
        }

        /// <summary>
        /// True if the ship may stay in port at loc: CVs, BBs and BCs only at major ports or the
        /// four home ports, other ships anywhere.
        /// </summary>
        public static bool CanBaseShip(Location loc, Ship s)
        {
            if (s.Type == Ship.type.CV || s.Type == Ship.type.BB || s.Type == Ship.type.BC)
            {
                return loc.IsMajorBase || IsHomePort(loc.name);
            }
            return true;
        }

        /// <summary>True if name is one of the four home ports.</summary>
        private static bool IsHomePort(string name)
        {
            foreach (string port in HomePorts)
            {
                if (port == name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Creates an empty task force of the base's side at the base.</summary>
        public static TaskForce CreateTaskForce(GameNode game, Location loc)
        {
            OOB oob = game.GetOOB(loc.side);
            return (oob != null) ? oob.CreateTF(loc, null) : null;
        }

        /// <summary>
        /// Disbands the task force, whose ships go into port at its base. Refused (false) when a
        /// ship may not base there.
        /// </summary>
        public static bool DisbandTaskForce(TaskForce tf)
        {
            Location loc = tf.location;
            if (loc == null)
            {
                return false;
            }
            foreach (Ship s in tf)
            {
                if (!s.IsSunk && !CanBaseShip(loc, s))
                {
                    return false;
                }
            }
            tf.Disband();
            return true;
        }

        /// <summary>
        /// Moves the land-based aircraft of every friendly base that a sea route joins to loc into
        /// loc, and returns each source with the number of planes it gave.
        /// </summary>
        public static List<KeyValuePair<Location, ushort>> ConcentrateLBA(Location loc)
        {
            List<KeyValuePair<Location, ushort>> moves = new List<KeyValuePair<Location, ushort>>();
            foreach (Location.SeaRouteConnection c in loc.ConnectedBases)
            {
                Location src = c._locTo;
                if (src != null && src != loc && src.side == loc.side && src.Airplanes > 0)
                {
                    ushort n = (ushort)System.Math.Min(src.Airplanes, ushort.MaxValue);
                    src.Airplanes -= n;
                    loc.Airplanes += n;
                    moves.Add(new KeyValuePair<Location, ushort>(src, n));
                }
            }
            return moves;
        }

        protected void HandleCreateTF()
        {
            TaskForce tf = CreateTaskForce(theApp.ActiveGame, location);
            if (tf == null)
            {
                theApp.PlayCue(WPP.AudioCues.Error);
                return;
            }
            OnMenuClick();
            theApp.ActiveGame.unsaved = true;
            RecalcGroups();
            ScrollTo(_groups.IndexOf(tf));
        }

        protected void HandleDisband(TaskForce tf)
        {
            if (tf == null || !DisbandTaskForce(tf))
            {
                theApp.PlayCue(WPP.AudioCues.Error);
                return;
            }
            theApp.PlayCue(WPP.AudioCues.ReassignShip);
            theApp.ActiveGame.unsaved = true;
            RecalcGroups();
        }

        /// <summary>
        /// Hands the task force to the map, which enters mission mode, and then closes. Mission
        /// mode is set first so the map does not reopen a sticky list over it.
        /// </summary>
        protected void HandleAssignTFMission(Point mousePt, TaskForce tf)
        {
            Screen owner = _owningScreen;
            if (tf == null || owner == null)
            {
                return;
            }
            owner.OnCommand(mousePt, WPP.CommandID.SelectTF, tf, null);
            ClosePanel();
        }

        /// <summary>Pulls the aircraft in and sends the move as an LBA concentration message.</summary>
        protected void HandleConcentrateLBA()
        {
            List<KeyValuePair<Location, ushort>> moves = ConcentrateLBA(location);
            if (moves.Count == 0)
            {
                theApp.PlayCue(WPP.AudioCues.Error);
                return;
            }
            theApp.StartSendLBAConcentrate(location);
            foreach (KeyValuePair<Location, ushort> m in moves)
            {
                theApp.AddToSendLBAConcentrate(m.Key, m.Value);
            }
            theApp.SendLBAConcentrate();
            OnMenuClick();
            theApp.ActiveGame.unsaved = true;
            RecalcGroups();
        }

        protected void HandleShowBaseSizeInfo()
        {
            OnMenuIn();
            PortSizeDesc desc = new PortSizeDesc(theApp, this);
            desc.Initialize();
            OpenStackedPanel(desc);
        }

        /// <summary>Unbinds the grids so no ship keeps a button of this panel, then closes.</summary>
        protected void ClosePanel()
        {
            foreach (Slot slot in _slots)
            {
                slot.grid.DeInitialize();
            }
            OnMenuOut();
            TellOwnerToCloseUs();
        }

        public override void OnCommand(Point mousePt, WPP.CommandID CommandID, Element eSubject, Element eObject)
        {
            switch (CommandID)
            {
                case WPP.CommandID.Resume:
                case WPP.CommandID.Back:
                case WPP.CommandID.Dismiss:
                    ClosePanel();
                    break;
                case WPP.CommandID.ScrollUp:
                    ScrollTo(_scrollPos - 1);
                    break;
                case WPP.CommandID.ScrollDown:
                    ScrollTo(_scrollPos + 1);
                    break;
                case WPP.CommandID.ShowBaseSizeInfo:
                    HandleShowBaseSizeInfo();
                    break;
                case WPP.CommandID.CreateTF:
                    if (CanGiveOrders)
                    {
                        HandleCreateTF();
                    }

                    break;
                case WPP.CommandID.Disband:
                    if (CanGiveOrders)
                    {
                        HandleDisband(eSubject as TaskForce);
                    }

                    break;
                case WPP.CommandID.AssignTFMission:
                    if (CanGiveOrders)
                    {
                        HandleAssignTFMission(mousePt, eSubject as TaskForce);
                    }

                    break;
                case WPP.CommandID.ConcentrateLBA:
                    if (CanGiveOrders)
                    {
                        HandleConcentrateLBA();
                    }

                    break;
            }
        }
    }
}
