/*
 * Builds the modal reports menu and turns each of its buttons into a report on the active game.
 * OnCommand maps a button's command to one of the Show methods. Each Show method filters the
 * game's orders of battle or location list, fills a list or message panel, and opens it over the
 * menu through TellOwnerToTransitionTo. The nested ShipList and BaseList classes are two of those
 * report panels. JoinNames and ForceSummaryText are static and read only their arguments.
 */
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using WPPXNA.Disp;
using WPPXNA.Elements;

namespace WPPXNA.Engine
{
    /// <summary>
    /// Menu of the war reports opened from the map. Each report opens on top of this menu, so
    /// closing a report returns here.
    /// </summary>
    public class ReportsMenu : Menu
    {
        /// <summary>
        /// Parallel to ButtonCommands: the text at index i labels the button that sends the command
        /// at index i. Both arrays hold twelve entries, so any entry added to one needs its partner
        /// at the same index in the other.
        /// </summary>
        static readonly string[] ButtonTexts =
        {
            "Battles Of The War", "Allied Losses", "Japanese Losses", "Allied Reinforcements",
            "Japanese Reinforcements", "Allied Active Ships", "Japanese Active Ships", "Allied Bases",
            "Japanese Bases", "Force Summary", "British Withdrawals", "Resume"
        };

        /// <summary>
        /// The order here is also the on-screen and tab order of the buttons, because Initialize
        /// walks both arrays by the same index.
        /// </summary>
        static readonly WPP.CommandID[] ButtonCommands =
        {
            WPP.CommandID.BattleList, WPP.CommandID.AlliedLoses, WPP.CommandID.JapaneseLoses,
            WPP.CommandID.AlliedReinforcements, WPP.CommandID.JapaneseReinforcements,
            WPP.CommandID.AlliedActiveShips, WPP.CommandID.JapaneseActiveShips, WPP.CommandID.AlliedBases,
            WPP.CommandID.JapaneseBases, WPP.CommandID.ForceSummary, WPP.CommandID.BritishWithdrawls,
            WPP.CommandID.Resume
        };

        public ReportsMenu(WPP app)
            : base(app)
        {
        }

        public override void Initialize()
        {
            Title = "Reports";
            Margin_Top = 10;
            Margin_Side = 30;
            Margin_Title = 10;
            Margin_Bottom = 25;
            Margin_Button = 5;
            ButtontWidth = 340;
            // Twelve buttons need a taller box than the usual 350; (768 - 520) / 2 = 124 centres it.
            SelfCenterOnScreen(124);
            Height = 520;
            TitleFont = theApp.PanelHeading;
            ButtonFont = theApp.MenuFont;
            MenuFontColor = Color.White;
            bModal = true;

            base.Initialize();

            // The buttons are collected first and then registered for tabbing in the same order,
            // so tabbing follows the array order from the top button to Resume.
            List<DispButton> buttons = new List<DispButton>();
            for (int i = 0; i < ButtonTexts.Length; i++)
            {
                buttons.Add(AddButton(ButtonTexts[i], ButtonCommands[i], null, null));
            }
            foreach (DispButton b in buttons)
            {
                AddButtonToTabOrderList(b);
            }
            SetCurrentButton(null);
        }

        /// <summary>Joins names as "A, B and C"; "no bases" when there are none.</summary>
        public static string JoinNames(IList<string> names)
        {
            // An empty list yields the fixed text rather than an empty string, and a single name
            // is returned unchanged with no "and".
            if (names.Count == 0)
            {
                return "no bases";
            }
            if (names.Count == 1)
            {
                return names[0];
            }
            // Every name except the last is copied, comma-joined, and the last is attached with "
            // and ". For example, ["Truk", "Rabaul", "Lae"] gives "Truk, Rabaul and Lae", and two
            // names give "A and B" with no comma.
            string[] allButLast = new string[names.Count - 1];
            for (int i = 0; i < allButLast.Length; i++)
            {
                allButLast[i] = names[i];
            }
            return string.Join(", ", allButLast) + " and " + names[names.Count - 1];
        }

        /// <summary>The ships of one side's order of battle.</summary>
        protected List<Ship> ShipsOfSide(sides side)
        {
            // A side without an order of battle yields an empty list rather than null, so callers
            // can loop over the result directly.
            List<Ship> ships = new List<Ship>();
            OOB oob = theApp.ActiveGame.GetOOB(side);
            if (oob != null)
            {
                // Only direct children of the order of battle that are Ships are taken. Elements
                // of any other type among those children are skipped.
                foreach (Element e in oob.children)
                {
                    Ship s = e as Ship;
                    if (s != null)
                    {
                        ships.Add(s);
                    }
                }
            }
            return ships;
        }

        /// <summary>Every battle report held anywhere in the game's element tree, in tree order.</summary>
        protected static void CollectBattleReports(Element e, List<BattleReport> reports)
        {
            // Depth-first and pre-order: a report is added before its own children are searched,
            // so reports nested under another report are found as well.
            foreach (Element child in e.children)
            {
                if (child is BattleReport)
                {
                    reports.Add(child as BattleReport);
                }
                CollectBattleReports(child, reports);
            }
        }

        /// <summary>Lays out a ship report list the way the map's active-ships list is laid out, and opens it.</summary>
        protected void OpenShipReport(ShipReportList list, string title, IList<Ship> ships)
        {
            list.ShowTitle = false;
            list.Title = title;
            list.Position = new Point((theApp.ScreenRect.Width - 324) / 2, 10);
            list.IsModal = true;
            // The list is initialized before ShipList is assigned, so the ships are set on a list
            // whose layout is already in place. With a screen width of 1024, (1024 - 324) / 2 =
            // 350 is the left edge.
            list.Initialize();
            list.ShipList = ships;
            TellOwnerToTransitionTo(list);
        }

        protected void ShowBattleList()
        {
            List<BattleReport> reports = new List<BattleReport>();
            CollectBattleReports(theApp.ActiveGame, reports);
            BattleListPanel panel = new BattleListPanel(theApp);
            panel.Initialize();
            panel.BattleList = reports;
            TellOwnerToTransitionTo(panel);
        }

        protected void ShowLosses(sides side)
        {
            List<Ship> ships = new List<Ship>();
            foreach (Ship s in ShipsOfSide(side))
            {
                if (s.IsSunk)
                {
                    ships.Add(s);
                }
            }
            OpenShipReport(new ShipList(theApp), (side == sides.Allies) ? "Allied Losses" : "Japanese Losses", ships);
        }

        /// <summary>Ships still to arrive, soonest first.</summary>
        protected void ShowReinforcements(sides side)
        {
            // A ship counts as a reinforcement only when it arrives after the current turn. A ship
            // whose Arrives equals the turn has already arrived, and sunk ships are left out.
            uint turn = theApp.ActiveGame.turn;
            List<Ship> ships = new List<Ship>();
            foreach (Ship s in ShipsOfSide(side))
            {
                if (s.Arrives > turn && !s.IsSunk)
                {
                    // Goes after every ship that arrives on the same turn or sooner, so ships due
                    // on the same turn keep the order they have in the order of battle.
                    int pos = ships.Count;
                    // This is an insertion sort that steps back only past ships arriving strictly
                    // later. For example, arrival turns 5, 3, 5, 4 in order-of-battle order give
                    // 3, 4, 5, 5, with the two turn-5 ships kept in their original order.
                    while (pos > 0 && ships[pos - 1].Arrives > s.Arrives)
                    {
                        pos--;
                    }
                    ships.Insert(pos, s);
                }
            }
            OpenShipReport(new ReinforcementShipReportList(theApp), (side == sides.Allies) ? "Allied Reinforcements" : "Japanese Reinforcements", ships);
        }

        protected void ShowActiveShips(sides side)
        {
            uint turn = theApp.ActiveGame.turn;
            // SortedShipList does the ordering here, so no sort happens in this method. Only ships
            // that IsInPlay reports as in play on the current turn are added.
            SortedShipList ships = new SortedShipList();
            foreach (Ship s in ShipsOfSide(side))
            {
                if (s.IsInPlay(turn))
                {
                    ships.Add(s);
                }
            }
            OpenShipReport(new ActiveShipReportList(theApp), (side == sides.Allies) ? "Allied Active Ships" : "Japanese Active Ships", ships);
        }

        protected void ShowBritishWithdrawals()
        {
            List<Ship> ships = new List<Ship>();
            // Only the Allied order of battle is searched, and only ships flagged IsWithdrawn are
            // shown.
            foreach (Ship s in ShipsOfSide(sides.Allies))
            {
                if (s.IsWithdrawn)
                {
                    ships.Add(s);
                }
            }
            OpenShipReport(new ShipList(theApp), "British Withdrawals", ships);
        }

        protected void ShowBases(sides side)
        {
            List<Location> bases = new List<Location>();
            foreach (Location loc in theApp.ActiveGame.GetLocationList())
            {
                // A base belongs to a side when its side field matches. The bases keep the order
                // of GetLocationList.
                if (loc.side == side)
                {
                    bases.Add(loc);
                }
            }
            BaseList list = new BaseList(theApp);
            list.Title = (side == sides.Allies) ? "Allied Bases" : "Japanese Bases";
            // This list is centred on a 314-pixel span, where the ship reports use 324. Title and
            // Position are set before Initialize and Bases after it, as in OpenShipReport.
            list.Position = new Point((theApp.ScreenRect.Width - 314) / 2, 10);
            list.Initialize();
            list.Bases = bases;
            TellOwnerToTransitionTo(list);
        }

        /// <summary>
        /// One paragraph per side: ships in play by type, task forces, bases and their land-based
        /// aircraft.
        /// </summary>
        public static string ForceSummaryText(GameNode game, sides side)
        {
            uint carriers = 0;
            uint battleships = 0;
            uint cruisers = 0;
            uint lsts = 0;
            uint aks = 0;
            int taskForces = 0;
            OOB oob = game.GetOOB(side);
            if (oob != null)
            {
                foreach (Element e in oob.children)
                {
                    Ship s = e as Ship;
                    // Null entries, non-ship elements and ships not in play on game.turn are all
                    // skipped.
                    if (s == null || !s.IsInPlay(game.turn))
                    {
                        continue;
                    }
                    // Each count covers two hull types: CV and CVL as carriers, BB and BC as
                    // battleships, CA and CL as cruisers. Any other type, apart from LST and AK,
                    // is counted nowhere.
                    switch (s.Type)
                    {
                        case Ship.type.CV:
                        case Ship.type.CVL:
                            carriers++;
                            break;
                        case Ship.type.BB:
                        case Ship.type.BC:
                            battleships++;
                            break;
                        case Ship.type.CA:
                        case Ship.type.CL:
                            cruisers++;
                            break;
                        case Ship.type.LST:
                            lsts++;
                            break;
                        case Ship.type.AK:
                            aks++;
                            break;
                    }
                }
                // The task force count is taken from the order of battle as a whole, not from the
                // ships counted above, and it stays 0 when the side has no order of battle.
                taskForces = oob.taskForces.Count;
            }
            int bases = 0;
            uint aircraft = 0;
            // Bases and land-based aircraft come from the location list rather than the order of
            // battle, so they are still counted when the order of battle is null.
            foreach (Location loc in game.GetLocationList())
            {
                if (loc.side == side)
                {
                    bases++;
                    aircraft += loc.Airplanes;
                }
            }
            StringBuilder sb = new StringBuilder((side == sides.Allies) ? "Allied forces: " : "Japanese forces: ");
            sb.AppendFormat("{0} CV, {1} BB, {2} CA, {3} LST and {4} AK in {5} task forces or in port; ", carriers, battleships, cruisers, lsts, aks, taskForces);
            sb.AppendFormat("{0} bases with {1} land-based aircraft.", bases, aircraft);
            return sb.ToString();
        }

        protected void ShowForceSummary()
        {
            MessageBoxPanel panel = new MessageBoxPanel(theApp);
            panel._MsgBoxTitle = "Force Summary";
            // The Allied paragraph always comes first, and the " \n \n" between the two paragraphs
            // puts a blank line between them in the message box.
            panel._Message = ForceSummaryText(theApp.ActiveGame, sides.Allies) + " \n \n" + ForceSummaryText(theApp.ActiveGame, sides.Japan);
            panel.Initialize();
            TellOwnerToTransitionTo(panel);
        }

        public override void OnCommand(Point mousePt, WPP.CommandID CommandID, Element eSubject, Element eObject)
        {
            // The closing commands are handled before the active-game check, so the menu can still
            // be closed when no game is loaded.
            if (CommandID == WPP.CommandID.Resume || CommandID == WPP.CommandID.Back || CommandID == WPP.CommandID.Dismiss)
            {
                OnMenuOut();
                TellOwnerToCloseUs();
                return;
            }
            // Every Show method dereferences theApp.ActiveGame, so report commands are ignored
            // while no game is active.
            if (theApp.ActiveGame == null)
            {
                return;
            }
            // OnMenuIn runs for every command that passes the check, including commands the switch
            // below does not handle.
            OnMenuIn();
            switch (CommandID)
            {
                case WPP.CommandID.BattleList:
                    ShowBattleList();
                    break;
                case WPP.CommandID.AlliedLoses:
                    ShowLosses(sides.Allies);
                    break;
                case WPP.CommandID.JapaneseLoses:
                    ShowLosses(sides.Japan);
                    break;
                case WPP.CommandID.AlliedReinforcements:
                    ShowReinforcements(sides.Allies);
                    break;
                case WPP.CommandID.JapaneseReinforcements:
                    ShowReinforcements(sides.Japan);
                    break;
                case WPP.CommandID.AlliedActiveShips:
                    ShowActiveShips(sides.Allies);
                    break;
                case WPP.CommandID.JapaneseActiveShips:
                    ShowActiveShips(sides.Japan);
                    break;
                case WPP.CommandID.AlliedBases:
                    ShowBases(sides.Allies);
                    break;
                case WPP.CommandID.JapaneseBases:
                    ShowBases(sides.Japan);
                    break;
                case WPP.CommandID.ForceSummary:
                    ShowForceSummary();
                    break;
                case WPP.CommandID.BritishWithdrawls:
                    ShowBritishWithdrawals();
                    break;
            }
        }

        /// <summary>
        /// Ship report with plain ship entries (losses, withdrawals). Selecting a ship does nothing.
        /// </summary>
        public class ShipList : ShipReportList
        {
            public ShipList(WPP app)
                : base(app)
            {
            }

            protected override void CreateButton(int nextY)
            {
                ShipReportEntry button = new ShipReportEntry(theApp);
                button.DispRect = new Rectangle(ButtonXMargin, nextY, ButtonWidth, ButtonHeight - 5);
                button.IsVisible = false;
                // The entry is disabled and sends CommandID.None, which is why selecting a loss or
                // withdrawal row triggers nothing. It starts hidden.
                button.Enabled = false;
                button.UseNameBackground = false;
                button.cmdID = WPP.CommandID.None;
                button.cmdTarget = this;
                button.Dragable = false;
                button.ParentGrid = null;
                // The entry is added both to the panel's child tree, which draws it, and to
                // _buttons, the list's own button list.
                _menuBack.AddChild(button);
                _buttons.Add(button);
            }
        }

        /// <summary>
        /// List of one side's bases with size and land-based aircraft. A row sends SelectBase to
        /// the map, which opens the base's panel.
        /// </summary>
        public class BaseList : ListPanel
        {
            IList<Location> _bases;

            public BaseList(WPP app)
                : base(app)
            {
                ButtonWidth = 300;
                ButtonHeight = 40;
                ButtonXMargin = 5;
                // This is the number of 40-pixel rows that fit in the screen height minus 100,
                // using integer division. For a height of 768, 668 / 40 gives 16.
                MaxVisibleEntries = (theApp.ScreenRect.Height - 100) / ButtonHeight;
                _isModal = true;
            }

            public IList<Location> Bases
            {
                set
                {
                    _bases = value;
                    // Assigning the list rebuilds the rows at once. There is no getter, so the
                    // list can only be replaced, not read back.
                    RecalcList();
                }
            }

            protected override int NumListItems()
            {
                // A BaseList whose Bases was never set shows zero rows instead of failing.
                return (_bases != null) ? _bases.Count : 0;
            }

            /// <summary>Example: "Truk  size 60  LBA 40".</summary>
            protected override void AttachItem(DispButton db, int listIdx)
            {
                Location loc = _bases[listIdx];
                // A major base gets " major" after its size, as in "Truk  size 60 major  LBA 40".
                // The row carries its location as SubjectElement, so SelectBase can reach that
                // base.
                db.Text = string.Format("{0}  size {1}{2}  LBA {3}", loc.name, loc.PortValue, loc.IsMajorBase ? " major" : "", loc.Airplanes);
                db.Font = theApp.SmallMenuFont;
                db.SubjectElement = loc;
                db.cmdID = WPP.CommandID.SelectBase;
            }

            protected override void HandleDismiss()
            {
                OnMenuOut();
                TellOwnerToCloseUs();
            }

            public override void OnCommand(Point mousePt, WPP.CommandID CommandID, Element eSubject, Element eObject)
            {
                // Only Resume and Back close the list here. Every other command, including a row's
                // SelectBase, goes on to ListPanel.OnCommand.
                if (CommandID == WPP.CommandID.Resume || CommandID == WPP.CommandID.Back)
                {
                    HandleDismiss();
                }
                else
                {
                    base.OnCommand(mousePt, CommandID, eSubject, eObject);
                }
            }
        }
    }
}
