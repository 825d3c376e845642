using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Microsoft.Xna.Framework;
using WPPXNA.Engine;
using WPPXNA.AI;

namespace WPPXNA.Elements
{
    /// <summary>
    /// Root of a scenario or saved game (tag "game"): the location and route lists, one OOB per
    /// side, the turn, the dice, the victory scores and the Japanese control regions drawn on the
    /// map. Turn 1 is December 1941 and each turn is one month.
    /// </summary>
    public partial class GameNode : Element
    {
        public enum PlayType { unspecified, local, networkHost, networkClient };

        /// <summary>One point of a control fan's rim: its angle (radians) and distance from the fan origin.</summary>
        public struct RadialControl
        {
            public float _angleFromOrigin;
            public float _controlDistance;
            public bool _bStraightLine;
            public RadialControl(float angle, float dist)
            {
                _angleFromOrigin = angle;
                _controlDistance = dist;
                _bStraightLine = false;
            }
        }

        #region game state
        /// <summary>Set by WPP after loading; not used by PrepForPlay or IniializeLSTs.</summary>
        public WPP theApp;
        public Random rand = new Random();
        public uint turn = 1;
        public uint MaxTurnNumber = 45;
        public PlayType _playType = PlayType.unspecified;
        public bool _scenarioFile;
        public bool unsaved;
        public string SaveGameFileName;
        public string SaveGameFileFullPath;
        public StrategicAI _stratAI;
        public bool ShowRouteLines = true;
        protected sides _playingSide = sides.None;
        protected sides _winner = sides.None;
        private bool _resolutionMode;
        #endregion

        #region scores
        public uint OilScore = 24;
        public uint SeaLanesScore;
        public uint StrategicBombingScore;
        public uint _BombingScoreNeeded = 25;
        public uint _JapaneseSurvivalVictoryTurn = 36;
        /// <summary>First turn on which B-29 bases count.</summary>
        public const uint FirstB29Turn = 24;
        #endregion

        #region per-turn records
        public List<string> _StatusMessages = new List<string>();
        public List<Location> _basesChangedHands = new List<Location>();
        public List<string> reinforcementLocsThisTurn = new List<string>();
        public List<string> netClientReinforcementLocsThisTurn = new List<string>();
        public ReinforcementList[] reinforcementsByTurn = new ReinforcementList[0];
        public uint _lastTurnWithBritishWithdrawls;
        public bool _penaltyForSunkenBritishWithdrawals;
        protected uint _nextElementID;
        #endregion

        #region control regions
        public ControlFan TokyoFan;
        public ControlFan ManchuriaFan;
        public ControlFan ChinaFan;
        public ControlFan SingaporeFan;
        public List<UncontrolFan> UnControlFans = new List<UncontrolFan>();
        public uint IJNControlVectorSequenceNum;
        public Rectangle IJNControlRect;
        /// <summary>Map-space margin of control around each Japanese base.</summary>
        public const float ControlMargin = 28;
        #endregion

        public GameNode()
            : base("game")
        {
        }

        #region sides
        public sides PlayingSide
        {
            get { return _playingSide; }
            set { _playingSide = value; }
        }

        /// <summary>The side the machine plays: Allies when the player is Japan, otherwise Japan.</summary>
        public sides OtherSide
        {
            get { return Enemy(_playingSide); }
        }

        /// <summary>True when one person plays both sides.</summary>
        public bool PlayingBoth()
        {
            return _playingSide == sides.Both;
        }

        public sides Winner
        {
            get { return _winner; }
            set { _winner = value; }
        }

        /// <summary>
        /// True while the turn is being resolved (WPP sets it with its mode); it is saved with the
        /// game, so a game restored mid-resolution goes back to resolving.
        /// </summary>
        public bool ResolutionMode
        {
            get { return _resolutionMode; }
            set { _resolutionMode = value; }
        }
        #endregion

        #region tree
        /// <summary>The scenario's list of bases; null if none.</summary>
        public LocationList GetLocationList()
        {
            foreach (Element e in children)
            {
                if (e is LocationList)
                {
                    return (LocationList)e;
                }
            }

            return null;
        }

        /// <summary>The scenario's list of sea routes; null if none.</summary>
        public RouteList GetRouteList()
        {
            foreach (Element e in children)
            {
                if (e is RouteList)
                {
                    return (RouteList)e;
                }
            }

            return null;
        }

        /// <summary>The OOB of side s, looked up live (an OOB may be swapped over the network); null if none.</summary>
        public OOB GetOOB(sides s)
        {
            foreach (Element e in children)
            {
                if (e is OOB && e.side == s)
                {
                    return (OOB)e;
                }
            }

            return null;
        }

        /// <summary>The OOBs of Japan and then the Allies; a side without one is skipped.</summary>
        private IEnumerable<OOB> BothOOBs()
        {
            foreach (sides s in new sides[] { sides.Japan, sides.Allies })
            {
                OOB oob = GetOOB(s);
                if (oob != null)
                {
                    yield return oob;
                }
            }
        }

        /// <summary>A fresh element ID above every ID in the tree, for elements made during play.</summary>
        public uint NextElementID()
        {
            if (_nextElementID == 0)
            {
                _nextElementID = MaxID(this) + 1;
            }

            return _nextElementID++;
        }

        private static uint MaxID(Element e)
        {
            uint max = e.ID;
            foreach (Element c in e.children)
            {
                max = Math.Max(max, MaxID(c));
            }

            return max;
        }
        #endregion

        #region load and prepare
        /// <summary>
        /// Gets the game ready to play, on every load path (and again on a reloaded copy): ships
        /// not yet in a group go into their port if they have arrived, or into the reinforcement
        /// list of their arrival turn; the computer opponent is created.
        /// </summary>
        public void PrepForPlay()
        {
            if (reinforcementsByTurn.Length < MaxTurnNumber + 2)
            {
                Array.Resize(ref reinforcementsByTurn, (int)MaxTurnNumber + 2);
            }

            LocationList locList = GetLocationList();
            foreach (OOB oob in BothOOBs())
            {
                foreach (Element e in oob.children.ToArray())
                {
                    Ship ship = e as Ship;
                    if (ship == null || ship.currentGroup != null || ship.IsSunk || ship.IsWithdrawn)
                    {
                        continue;
                    }

                    if (ship.Arrives > turn)
                    {
                        AddReinforcement(ship);
                    }
                    else
                    {
                        Location port = locList == null ? null : locList.GetLocationByName(ship.locName);
                        if (port == null || port.side != ship.side)
                        {
                            port = DefaultPort(ship.side);
                        }

                        if (port != null)
                        {
                            ((IList<Ship>)port.ShipsInPort).Add(ship);
                        }
                    }
                }
            }
            _stratAI = new StrategicAI(this, OtherSide);
        }

        /// <summary>Puts a ship in the reinforcement list of its arrival turn (ships arriving after the last turn are dropped).</summary>
        public void AddReinforcement(Ship ship)
        {
            if (ship.Arrives >= reinforcementsByTurn.Length)
            {
                return;
            }

            if (reinforcementsByTurn[ship.Arrives] == null)
            {
                ReinforcementList list = new ReinforcementList();
                list.Turn = ship.Arrives;
                reinforcementsByTurn[ship.Arrives] = list;
            }

            ((IList<Ship>)reinforcementsByTurn[ship.Arrives]).Add(ship);
        }

        /// <summary>Home port of a side: Home Islands for Japan, West Coast for the others.</summary>
        public Location DefaultPort(sides s)
        {
            LocationList ll = GetLocationList();
            if (ll == null)
            {
                return null;
            }

            return ll.GetLocationByName(s == sides.Japan ? "Home Islands" : "West Coast");
        }

        /// <summary>Fills every afloat LST that has no troops to a full load of 100 (host and local loads only).</summary>
        public void IniializeLSTs()
        {
            foreach (OOB oob in BothOOBs())
            {
                foreach (Element e in oob.children)
                {
                    Ship ship = e as Ship;
                    if (ship != null && ship.Type == Ship.type.LST && !ship.IsSunk && ship.TroopStrength == 0)
                    {
                        ship.TroopStrength = 100;
                    }
                }
            }
        }

        /// <summary>Disbands task forces that have no ships and sends those without a base to their side's home port.</summary>
        public void ValidateTFs()
        {
            foreach (OOB oob in BothOOBs())
            {
                foreach (TaskForce tf in oob.taskForces.ToArray())
                {
                    if (tf.NumShips == 0)
                    {
                        tf.Disband();
                    }
                    else if (tf.location == null)
                    {
                        tf.location = DefaultPort(oob.side);
                    }
                }
            }
        }
        #endregion

        #region dice
        /// <summary>Mean of two uniform rolls: 0..1, most often near 0.5.</summary>
        public double BellCurve2Dice()
        {
            return (rand.NextDouble() + rand.NextDouble()) / 2.0;
        }

        /// <summary>Mean of three uniform rolls: 0..1, more peaked at 0.5 than two.</summary>
        public double BellCurve3Dice()
        {
            return (rand.NextDouble() + rand.NextDouble() + rand.NextDouble()) / 3.0;
        }
        #endregion

        #region scores and victory
        private IEnumerable<Location> Locations()
        {
            LocationList ll = GetLocationList();
            if (ll != null)
            {
                foreach (Location l in ll)
                {
                    yield return l;
                }
            }
        }

        /// <summary>The other side: Japan for the Allies, the Allies for Japan.</summary>
        public static sides Enemy(sides s)
        {
            return s == sides.Japan ? sides.Allies : sides.Japan;
        }

        /// <summary>
        /// Who holds loc; with planned set, a base that is the target of an invasion is counted
        /// as already taken by the invader (a planned siege).
        /// </summary>
        private static sides Holder(Location loc, bool planned)
        {
            return planned && loc.InvasionTarget > 0 ? Enemy(loc.side) : loc.side;
        }

        /// <summary>
        /// Change of Japan's oil reserve per month: each functional (port value above 0)
        /// Japanese-held oil base adds its OilSupply, reduced by one for each Allied-held
        /// interdiction base (not below 0), less the month's consumption of 1.
        /// </summary>
        public int OilSupplyChange(bool planned)
        {
            int supply = 0;
            int interdiction = 0;
            foreach (Location l in Locations())
            {
                if (l.OilSupply > 0 && l.PortValue > 0 && Holder(l, planned) == sides.Japan)
                {
                    supply += (int)l.OilSupply;
                }

                if (l.OilInterdiction > 0 && Holder(l, planned) == sides.Allies)
                {
                    interdiction += (int)l.OilInterdiction;
                }
            }
            return Math.Max(0, supply - interdiction) - 1;
        }

        /// <summary>The oil bases, as "A, B".</summary>
        public string OilBaseText()
        {
            List<string> names = new List<string>();
            foreach (Location l in Locations())
            {
                if (l.OilSupply > 0)
                {
                    names.Add(l.name);
                }
            }

            return string.Join(", ", names);
        }

        /// <summary>The bases that interdict oil, as "A, B"; empty when there are none.</summary>
        public string OilInterdictionBaseText()
        {
            List<string> names = new List<string>();
            foreach (Location l in Locations())
            {
                if (l.OilInterdiction > 0)
                {
                    names.Add(l.name);
                }
            }

            return string.Join(", ", names);
        }

        /// <summary>True when some base interdicts oil.</summary>
        public bool OilInterdictionBasesExist()
        {
            return OilInterdictionBaseText().Length > 0;
        }

        /// <summary>Critical below four months, or when the reserve is falling and below a year.</summary>
        public bool IsOilSupplyCritical()
        {
            return OilScore < 4 || (OilSupplyChange(false) < 0 && OilScore < 12);
        }

        /// <summary>0 with two years of oil or more, rising to 1 at an empty reserve.</summary>
        public double OilSupplyCriticallity()
        {
            return OilScore >= 24 ? 0.0 : (24 - OilScore) / 24.0;
        }

        /// <summary>The sea lanes are open while Japan holds no sea-lane base.</summary>
        public bool AreSeaLanesOpen(bool planned)
        {
            foreach (Location l in Locations())
            {
                if (l.SeaLane > 0 && Holder(l, planned) == sides.Japan)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>Critical when the sea lanes are not open.</summary>
        public bool IsSeaLanesCritical()
        {
            return !AreSeaLanesOpen(false);
        }

        /// <summary>Share of the sea-lane bases Japan holds.</summary>
        public double SeaLanesCriticallity()
        {
            int all = 0;
            int held = 0;
            foreach (Location l in Locations())
            {
                if (l.SeaLane == 0)
                {
                    continue;
                }

                all++;
                if (l.side == sides.Japan)
                {
                    held++;
                }
            }
            return all == 0 ? 0.0 : (double)held / all;
        }

        /// <summary>Allied-held B-29 bases, from turn 24 on (with planned set, bases under planned Allied invasion too).</summary>
        public uint CurrentBomberBases(bool planned)
        {
            if (turn < FirstB29Turn)
            {
                return 0;
            }

            uint n = 0;
            foreach (Location l in Locations())
            {
                if (l.B29Base > 0 && Holder(l, planned) == sides.Allies)
                {
                    n++;
                }
            }

            return n;
        }

        /// <summary>Critical for Japan while the Allies hold a bomber base.</summary>
        public bool IsBombingCriticalForJapan()
        {
            return CurrentBomberBases(false) > 0;
        }

        /// <summary>The Allies need B-29 bases once the bombers are available.</summary>
        public bool IsBombingCriticalForAllies()
        {
            return turn >= FirstB29Turn && CurrentBomberBases(false) == 0;
        }

        /// <summary>How near the bombing campaign is to forcing a surrender, counting 2 per base.</summary>
        public double BombingCriticallityForJapan()
        {
            uint bases = CurrentBomberBases(false);
            if (bases == 0 || _BombingScoreNeeded == 0)
            {
                return 0.0;
            }

            return Math.Min(1.0, (StrategicBombingScore + 2.0 * bases) / _BombingScoreNeeded);
        }

        /// <summary>How much the Allies need B-29 bases: 0 until four turns before the bombers, then 0.5 without a base and 0.1 with one.</summary>
        public double BombingCriticallityForAllies()
        {
            if (turn + 4 < FirstB29Turn)
            {
                return 0.0;
            }

            return CurrentBomberBases(false) == 0 ? 0.5 : 0.1;
        }

        /// <summary>Japan's chance (percent) each turn, once its survival turn is reached, that the Allies settle: 3 per month the sea lanes have been cut.</summary>
        public uint AdjustedIJNSurvivalPct
        {
            get { return 3 * SeaLanesScore; }
        }

        /// <summary>
        /// End of month: the oil reserve takes the month's change (not below 0), the sea-lane
        /// count grows while the lanes are cut and resets when they open, and each B-29 base adds
        /// one to the bombing score.
        /// </summary>
        public void UpdateScores()
        {
            int oil = (int)OilScore + OilSupplyChange(false);
            OilScore = (uint)Math.Max(0, oil);
            if (AreSeaLanesOpen(false))
            {
                SeaLanesScore = 0;
            }
            else
            {
                SeaLanesScore++;
            }

            StrategicBombingScore += CurrentBomberBases(false);
        }

        /// <summary>
        /// Allies win when Japan's oil runs out, the bombing score is reached or the Home Islands
        /// fall. Japan wins when it lasts to the last turn, or, from its survival turn on, by a
        /// roll under AdjustedIJNSurvivalPct.
        /// </summary>
        public sides CheckForVictory()
        {
            Location home = DefaultPort(sides.Japan);
            if (OilScore == 0 || (_BombingScoreNeeded > 0 && StrategicBombingScore >= _BombingScoreNeeded)
                || (home != null && home.side != sides.Japan))
            {
                return sides.Allies;
            }

            if (turn >= MaxTurnNumber)
            {
                return sides.Japan;
            }

            if (turn >= _JapaneseSurvivalVictoryTurn && rand.NextDouble() * 100 < AdjustedIJNSurvivalPct)
            {
                return sides.Japan;
            }

            return sides.None;
        }

        public string VictorySummary
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                if (_winner == sides.None)
                {
                    sb.Append("The war goes on. ");
                }
                else
                {
                    sb.Append(_winner == sides.Japan ? "Japan wins the war. " : "The Allies win the war. ");
                }

                Location home = DefaultPort(sides.Japan);
                if (OilScore == 0)
                {
                    sb.Append("Japan's oil reserves ran out. ");
                }
                else
                {
                    sb.Append("Japan has " + OilScore + " months of oil. ");
                }

                if (home != null && home.side != sides.Japan)
                {
                    sb.Append("The Home Islands have fallen. ");
                }

                if (_BombingScoreNeeded > 0 && StrategicBombingScore >= _BombingScoreNeeded)
                {
                    sb.Append("Strategic bombing forced a surrender. ");
                }

                if (_winner == sides.Japan)
                {
                    sb.Append("Japan held out until " + DateDisplay() + ".");
                }

                return sb.ToString().Trim();
            }
        }
        #endregion

        #region turn wrap
        /// <summary>
        /// Net client, after the host's full update of the game at the turn's end: the
        /// locations' battle state of the last turn is cleared and the control regions redrawn.
        /// </summary>
        public void NetUpdateForCombatLastTurn()
        {
            foreach (Location l in Locations())
            {
                l.ClearActionState();
            }

            CalcIJNControlVectors();
        }

        /// <summary>Records a base that changed hands this turn (once).</summary>
        public void AddBaseToChangedHandsList(Location loc)
        {
            if (!_basesChangedHands.Contains(loc))
            {
                _basesChangedHands.Add(loc);
            }
        }

        /// <summary>
        /// Told by the turn wrap of a ship sunk this turn. Nothing more needs keeping: the ship
        /// carries its TurnSunk stamp, and the loss reports find it in its OOB by IsSunk.
        /// </summary>
        public void RecordSunkenShip(Ship s)
        {
        }

        /// <summary>
        /// Told by the turn wrap of a ship withdrawn from the theater. Nothing more needs keeping:
        /// the ship carries its TurnWithdrawnFromTheater stamp, and the loss reports find it in its
        /// OOB by IsWithdrawn.
        /// </summary>
        public void AddWithdrawnShip(Ship s)
        {
        }

        /// <summary>
        /// Carriers in port make up their lost planes: the missing planes up to MaxAircraft are
        /// shared a third each to dive and torpedo bombers, the rest to fighters.
        /// </summary>
        public void TakeReplacements()
        {
            foreach (OOB oob in BothOOBs())
            {
                foreach (Element e in oob.children)
                {
                    Ship ship = e as Ship;
                    if (ship == null || !ship.IsCarrier || !ship.IsInPort || ship.IsSunk || ship.NumAircraft >= ship.MaxAircraft)
                    {
                        continue;
                    }

                    uint missing = ship.MaxAircraft - ship.NumAircraft;
                    ship.NumDiveBombers += missing / 3;
                    ship.NumTorpBombers += missing / 3;
                    ship.NumFighters += missing - 2 * (missing / 3);
                }
            }
        }

        /// <summary>
        /// Task forces with no orders that sit at a base needing patrols are set to patrol it.
        /// </summary>
        public void AutoPatrolTFs()
        {
            foreach (OOB oob in BothOOBs())
            {
                foreach (TaskForce tf in oob.taskForces)
                {
                    Location loc = tf.location;
                    if (loc != null && loc.PatrolRequired > 0 && loc.side == oob.side && tf.destination == null
                        && tf.Mission == ShipGroup.MissionType.None && tf.NumShips > 0)
                    {
                        tf.destination = loc;
                        tf.Mission = ShipGroup.MissionType.Patrol;
                    }
                }
            }
        }

        /// <summary>Month and year of a turn: turn 1 is December 1941.</summary>
        public string DateDisplay(uint t)
        {
            DateTime d = new DateTime(1941, 12, 1).AddMonths((int)Math.Max(1, t) - 1);
            return d.ToString("MMMM yyyy", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>Month and year of the current turn.</summary>
        public string DateDisplay()
        {
            return DateDisplay(turn);
        }
        #endregion

        #region control regions
        /// <summary>Told where the 1024x768 map is drawn on screen; the control regions stay in map units, so nothing is kept.</summary>
        public void InitControlTransforms(int xOff, int width, int height)
        {
        }

        /// <summary>Makes the four control fans (Tokyo, Manchuria, China, Singapore) and an empty list of uncontrol fans.</summary>
        public void CreateControlMeshList()
        {
            LocationList ll = GetLocationList();
            TokyoFan = new ControlFan(this, 600);
            ManchuriaFan = new ControlFan(this, 600);
            ChinaFan = new ControlFan(this, 600);
            SingaporeFan = new ControlFan(this, 600);
            if (ll != null)
            {
                TokyoFan._controlLoc = ll.GetLocationByName("Home Islands");
                SingaporeFan._controlLoc = ll.GetLocationByName("Singapore");
            }
            UnControlFans = new List<UncontrolFan>();
        }

        /// <summary>Grows the rectangle of Japanese control to take in p.</summary>
        public void UpdateControlRect(Point p)
        {
            if (IJNControlRect.Width == 0 && IJNControlRect.Height == 0)
            {
                IJNControlRect = new Rectangle(p.X, p.Y, 1, 1);
            }
            else
            {
                IJNControlRect = Rectangle.Union(IJNControlRect, new Rectangle(p.X, p.Y, 1, 1));
            }
        }

        /// <summary>Origin of each fan on the map: Tokyo and Singapore at their bases, Manchuria and China inland.</summary>
        private Point FanOrigin(ControlFan fan, Point home)
        {
            if (fan._controlLoc != null)
            {
                return fan._controlLoc.MapPoint;
            }

            if (fan == ManchuriaFan)
            {
                return new Point(home.X - 110, home.Y - 70);
            }

            return new Point(home.X - 240, home.Y + 40);
        }

        /// <summary>
        /// Recomputes the Japanese control regions: each Japanese-held base (by its new side
        /// when it has just been taken) joins the fan whose origin is nearest, and the fan's rim
        /// runs round the bases sorted by angle, ControlMargin beyond each; Manchuria and China
        /// keep a fixed circle. Every Allied-held base cuts a hole (an uncontrol fan).
        /// </summary>
        public void CalcIJNControlVectors()
        {
            if (TokyoFan == null)
            {
                CreateControlMeshList();
            }

            IJNControlRect = Rectangle.Empty;
            Location home = DefaultPort(sides.Japan);
            Point homePt = home != null ? home.MapPoint : new Point(680, 220);
            ControlFan[] fans = { TokyoFan, ManchuriaFan, ChinaFan, SingaporeFan };
            List<RadialControl>[] rims = new List<RadialControl>[fans.Length];
            Point[] origins = new Point[fans.Length];
            for (int i = 0; i < fans.Length; i++)
            {
                origins[i] = FanOrigin(fans[i], homePt);
                rims[i] = new List<RadialControl>();
            }
            UnControlFans = new List<UncontrolFan>();
            foreach (Location l in Locations())
            {
                if (l.NewSide != sides.Japan)
                {
                    UncontrolFan ucf = new UncontrolFan(this);
                    ucf.MakeFanForLocation(l.MapPoint, ControlMargin);
                    UnControlFans.Add(ucf);
                    continue;
                }
                int best = 0;
                for (int i = 1; i < fans.Length; i++)
                {
                    if (Dist(origins[i], l.MapPoint) < Dist(origins[best], l.MapPoint)
                        && (fans[i]._controlLoc == null || fans[i]._controlLoc.NewSide == sides.Japan))
                    {
                        best = i;
                    }
                }

                float d = Dist(origins[best], l.MapPoint);
                if (d > 1)
                {
                    rims[best].Add(new RadialControl((float)Math.Atan2(l.MapPoint.Y - origins[best].Y, l.MapPoint.X - origins[best].X), d + ControlMargin));
                }
            }
            for (int i = 0; i < fans.Length; i++)
            {
                BuildFan(fans[i], origins[i], rims[i]);
            }

            IJNControlVectorSequenceNum++;
        }

        /// <summary>Orders rim controls by their angle from the fan origin, smallest first.</summary>
        private class ByAngleFromOrigin : IComparer<RadialControl>
        {
            public int Compare(RadialControl x, RadialControl y)
            {
                return x._angleFromOrigin.CompareTo(y._angleFromOrigin);
            }
        }

        private static float Dist(Point a, Point b)
        {
            return (float)Math.Sqrt((double)(a.X - b.X) * (a.X - b.X) + (double)(a.Y - b.Y) * (a.Y - b.Y));
        }

        /// <summary>
        /// Builds a fan from its rim controls sorted by angle, closing the loop. Gaps wider than
        /// an eighth of a turn, and a fan with fewer than three controls, are filled with points at
        /// twice the margin distance so the region stays round its origin.
        /// </summary>
        private void BuildFan(ControlFan fan, Point origin, List<RadialControl> rim)
        {
            for (int k = 0; k < 16; k++)
            {
                float a = (float)(-Math.PI + k * Math.PI / 8);
                bool covered = false;
                foreach (RadialControl rc in rim)
                {
                    if (Math.Abs(Math.IEEERemainder(rc._angleFromOrigin - a, 2 * Math.PI)) < Math.PI / 16)
                    {
                        covered = true;
                    }
                }

                if (!covered)
                {
                    rim.Add(new RadialControl(a, ControlMargin * 2));
                }
            }
            rim.Sort(new ByAngleFromOrigin());
            fan.AddOrigin(origin.X, origin.Y);
            for (int j = 0; j < rim.Count; j++)
            {
                RadialControl a = rim[j];
                RadialControl b = rim[(j + 1) % rim.Count];
                if (j == rim.Count - 1)
                {
                    b._angleFromOrigin += (float)(2 * Math.PI);
                }

                fan.VPTFromRCL(ref a, ref b);
            }
            fan.MakeIndices();
        }
        #endregion

        #region XML and binary
        /// <summary>Reads the scenario and saved-game attributes of the game node.</summary>
        public override void SetAttribute(string AttrName, string AttrValue)
        {
            base.SetAttribute(AttrName, AttrValue);
            if (ciCompare.Compare(AttrName, "turn") == 0)
            {
                turn = UInt32.Parse(AttrValue);
            }
            else if (ciCompare.Compare(AttrName, "MaxTurnNumber") == 0)
            {
                MaxTurnNumber = UInt32.Parse(AttrValue);
            }
            else if (ciCompare.Compare(AttrName, "PlayingSide") == 0)
            {
                _playingSide = (sides)Enum.Parse(typeof(sides), AttrValue, true);
            }
            else if (ciCompare.Compare(AttrName, "Winner") == 0)
            {
                _winner = (sides)Enum.Parse(typeof(sides), AttrValue, true);
            }
            else if (ciCompare.Compare(AttrName, "_playType") == 0)
            {
                _playType = (PlayType)Enum.Parse(typeof(PlayType), AttrValue, true);
            }
            else if (ciCompare.Compare(AttrName, "scenario") == 0)
            {
                _scenarioFile = Boolean.Parse(AttrValue);
            }
            else if (ciCompare.Compare(AttrName, "seed") == 0)
            {
                rand = new Random(Int32.Parse(AttrValue));
            }
            else if (ciCompare.Compare(AttrName, "OilScore") == 0)
            {
                OilScore = UInt32.Parse(AttrValue);
            }
            else if (ciCompare.Compare(AttrName, "SeaLanesScore") == 0)
            {
                SeaLanesScore = UInt32.Parse(AttrValue);
            }
            else if (ciCompare.Compare(AttrName, "StrategicBombingScore") == 0)
            {
                StrategicBombingScore = UInt32.Parse(AttrValue);
            }
            else if (ciCompare.Compare(AttrName, "_BombingScoreNeeded") == 0)
            {
                _BombingScoreNeeded = UInt32.Parse(AttrValue);
            }
            else if (ciCompare.Compare(AttrName, "_JapaneseSurvivalVictoryTurn") == 0)
            {
                _JapaneseSurvivalVictoryTurn = UInt32.Parse(AttrValue);
            }
            else if (ciCompare.Compare(AttrName, "_lastTurnWithBritishWithdrawls") == 0)
            {
                _lastTurnWithBritishWithdrawls = UInt32.Parse(AttrValue);
            }
            else if (ciCompare.Compare(AttrName, "_penaltyForSunkenBritishWithdrawals") == 0)
            {
                _penaltyForSunkenBritishWithdrawals = Boolean.Parse(AttrValue);
            }
            else if (ciCompare.Compare(AttrName, "ShowRouteLines") == 0)
            {
                ShowRouteLines = Boolean.Parse(AttrValue);
            }
            else if (ciCompare.Compare(AttrName, "ResolutionMode") == 0)
            {
                ResolutionMode = Boolean.Parse(AttrValue);
            }
        }

        protected override void WriteAttributes(XmlWriter writer)
        {
            base.WriteAttributes(writer);
            WriteAttributeNameValue(writer, "turn", turn.ToString());
            WriteAttributeNameValue(writer, "MaxTurnNumber", MaxTurnNumber.ToString());
            WriteAttributeNameValue(writer, "PlayingSide", _playingSide.ToString());
            WriteAttributeNameValue(writer, "Winner", _winner.ToString());
            WriteAttributeNameValue(writer, "_playType", _playType.ToString());
            WriteAttributeNameValue(writer, "scenario", _scenarioFile.ToString());
            WriteAttributeNameValue(writer, "OilScore", OilScore.ToString());
            WriteAttributeNameValue(writer, "SeaLanesScore", SeaLanesScore.ToString());
            WriteAttributeNameValue(writer, "StrategicBombingScore", StrategicBombingScore.ToString());
            WriteAttributeNameValue(writer, "_BombingScoreNeeded", _BombingScoreNeeded.ToString());
            WriteAttributeNameValue(writer, "_JapaneseSurvivalVictoryTurn", _JapaneseSurvivalVictoryTurn.ToString());
            WriteAttributeNameValue(writer, "_lastTurnWithBritishWithdrawls", _lastTurnWithBritishWithdrawls.ToString());
            WriteAttributeNameValue(writer, "_penaltyForSunkenBritishWithdrawals", _penaltyForSunkenBritishWithdrawals.ToString());
            WriteAttributeNameValue(writer, "ShowRouteLines", ShowRouteLines.ToString());
            WriteAttributeNameValue(writer, "ResolutionMode", ResolutionMode.ToString());
        }

        protected override void WriteAttributes(BinaryWriter writer)
        {
            base.WriteAttributes(writer);
            writer.Write(turn);
            writer.Write(MaxTurnNumber);
            writer.Write((int)_playingSide);
            writer.Write((int)_winner);
            writer.Write((int)_playType);
            writer.Write(_scenarioFile);
            writer.Write(OilScore);
            writer.Write(SeaLanesScore);
            writer.Write(StrategicBombingScore);
            writer.Write(_BombingScoreNeeded);
            writer.Write(_JapaneseSurvivalVictoryTurn);
            writer.Write(_lastTurnWithBritishWithdrawls);
            writer.Write(_penaltyForSunkenBritishWithdrawals);
            writer.Write(ShowRouteLines);
            writer.Write(ResolutionMode);
        }

        protected override void ReadAttributes(BinaryReader reader)
        {
            base.ReadAttributes(reader);
            turn = reader.ReadUInt32();
            MaxTurnNumber = reader.ReadUInt32();
            _playingSide = (sides)reader.ReadInt32();
            _winner = (sides)reader.ReadInt32();
            _playType = (PlayType)reader.ReadInt32();
            _scenarioFile = reader.ReadBoolean();
            OilScore = reader.ReadUInt32();
            SeaLanesScore = reader.ReadUInt32();
            StrategicBombingScore = reader.ReadUInt32();
            _BombingScoreNeeded = reader.ReadUInt32();
            _JapaneseSurvivalVictoryTurn = reader.ReadUInt32();
            _lastTurnWithBritishWithdrawls = reader.ReadUInt32();
            _penaltyForSunkenBritishWithdrawals = reader.ReadBoolean();
            ShowRouteLines = reader.ReadBoolean();
            ResolutionMode = reader.ReadBoolean();
        }
        #endregion
    }
}
