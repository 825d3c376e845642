using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WPPXNA.Disp;
using WPPXNA.Engine;
using WPPXNA.AI.AStar;

namespace WPPXNA.Elements
{
    /// <summary>
    /// A base on the map (tag "location"): its scenario data, its sea routes, the forces that
    /// meet there during a turn's resolution, its land-based air and its map display. The owner
    /// (side) is the defender; ships of the other side present here are the attackers.
    /// </summary>
    public class Location : Element, IPathable
    {
        public enum ActionDecision { none, close, hold, withdraw };
        public enum ActionOptions { none, hold, withdraw, mustWithdraw };
        public enum ForcesPresent { none, LBAOnly, CBA, Surface, noShips };

        /// <summary>One end of a sea route: the base it leads to and its length in nm.</summary>
        public class SeaRouteConnection
        {
            public Location _locTo;
            public uint distance;
            public SeaRouteConnection(Location locTo, uint nm)
            {
                _locTo = locTo;
                distance = nm;
            }
        }

        /// <summary>Nautical miles the forces move per day when closing or withdrawing.</summary>
        public const uint DailyMove = 200;
        /// <summary>Distance of attackers from the base on the day they arrive.</summary>
        public const uint ArrivalDistance = 400;

        #region scenario data
        public sides NewSide = sides.None;
        public uint PortValue;
        /// <summary>Port value the base is repaired back up to (its scenario value).</summary>
        public uint MaxPortValue;
        public bool IsMajorBase;
        public bool InvasionAllowed = true;
        public uint OilSupply;
        public uint OilInterdiction;
        public uint SeaLane;
        public uint B29Base;
        public bool FreezeForces;
        public Point MapPoint;
        public Point MapNamePoint;
        public Rectangle MapTFRectangle;
        public Rectangle MapTextRectangle;
        public bool _aiAttempInvasion = true;
        public double _AIOptionValue1;
        public double _AIOptionValue2;
        public uint Airplanes;
        public uint PatrolRequired;
        public double RequiredPatrolSize;
        #endregion

        #region routes
        protected List<SeaRouteConnection> _routes = new List<SeaRouteConnection>();
        #endregion

        #region forces
        public List<ShipGroup> shipGroupsForces = new List<ShipGroup>();
        public InPortList ShipsInPort;
        public List<TaskForce> _tfsComingHere = new List<TaskForce>();
        protected SortedDictionary<uint, List<TaskForce>> _arrivals = new SortedDictionary<uint, List<TaskForce>>();
        protected List<TaskForce> _tfsPresent = new List<TaskForce>();
        public SortedShipList AlliedShipsPresent = new SortedShipList();
        public SortedShipList JapaneseShipsPresent = new SortedShipList();
        public bool ArrivalsContainShipsInPort;
        public IList<AirSquadron> AlliedLBASquadronsPresent = new List<AirSquadron>();
        public IList<AirSquadron> JapaneseLBASquadronsPresent = new List<AirSquadron>();
        public IList<AirSquadron> AlliedCarrierSquadrons = new List<AirSquadron>();
        public IList<AirSquadron> JapaneseCarrierSquadrons = new List<AirSquadron>();
        public bool CBAInAir;
        #endregion

        #region action state
        public uint CurrentDayOfAction;
        public uint DaysOfAction;
        public uint MaxDaysOfAction = 2;
        public uint DaysOfRaiding;
        public uint CurrentDistanceOfAttackers = ArrivalDistance;
        public uint CurrentDistanceOfDefenders;
        public bool _bDeferUpdateDistance;
        public bool _bUpdatedDistanceThisDay;
        public ActionOptions AttackerActionOptions;
        public ActionOptions DefenderActionOptions;
        public ActionDecision AttackerActionDecision;
        public ActionDecision DefenderActionDecision;
        public bool RaidComplete;
        public bool Captured;
        public bool InvasionFailedThisTurn;
        public bool RaidedThisTurn;
        public uint InvasionProgress;
        public uint BombHits;
        public uint BaseDamage;
        public uint InvasionTarget;
        public uint RaidTarget;
        public ushort PatrolTarget;
        public uint SurfaceCombatRange = 15000;
        /// <summary>Set by the incrementals when a ship sinks; the sunk check clears it.</summary>
        public bool ShipsSunkThisRound;
        public IEnumerable<ShipGroup> _reactionChioces = new List<ShipGroup>();
        #endregion

        #region AI
        public double _AttackScore;
        public double _DefendScore;
        public double dCriticallityForAI;
        public double AIWeightedPlayerFactorsAssigned;
        public double _availableShipValue;
        public int _availableLST;
        public Location _StageForcesHereFor;
        public bool _FetchTransports;
        #endregion

        #region display
        public BattleBoard _battleBoard;
        public Texture2D IJNFlag;
        public Texture2D AlliedFlag;
        public Texture2D IJNCTF;
        public Texture2D IJNSTF;
        public Texture2D IJNTT;
        public Texture2D AlliedCTF;
        public Texture2D AlliedSTF;
        public Texture2D AlliedTT;
        public Texture2D AlliedBackground;
        public Texture2D JapaneseBackground;
        public PictureSprite InvasionAnim;
        public PictureSprite RaidAnim;
        public PictureSprite PatrolAnim;
        public PictureSprite PatrolCompleteAnim;
        public PictureSprite PatrolRequiredAnim;
        public DispNode MapTargetUndernode;
        public DispNode MapTargetNode;
        public DispNode MapTextNode;
        public DispNode MapSizeUnderNode;
        public DispNode MapSizeNode;
        public DispNode LSTDisplay;
        public DispNode AnchorIcon;
        public DropTarget TFDisplay;
        protected Texture2D _mapTextTexture;
        #endregion

        /// <summary>The owner; setting it directly also settles NewSide (a capture sets only NewSide, until the turn wraps).</summary>
        public override sides side
        {
            get { return base.side; }
            set
            {
                base.side = value;
                NewSide = value;
            }
        }

        public Location()
            : base("location")
        {
            ShipsInPort = new InPortList();
            ShipsInPort.location = this;
        }

        #region XML and binary
        /// <summary>
        /// Reads the scenario and saved-game attributes; points are "x,y" and rectangles
        /// "x,y,w,h" in 1024x768 map space.
        /// </summary>
        public override void SetAttribute(string AttrName, string AttrValue)
        {
            base.SetAttribute(AttrName, AttrValue);
            if (ciCompare.Compare(AttrName, "side") == 0)
            {
                NewSide = side;
            }
            else if (ciCompare.Compare(AttrName, "NewSide") == 0)
            {
                NewSide = (sides)Enum.Parse(typeof(sides), AttrValue, true);
            }
            else if (ciCompare.Compare(AttrName, "PortValue") == 0)
            {
                PortValue = UInt32.Parse(AttrValue);
                if (MaxPortValue < PortValue)
                {
                    MaxPortValue = PortValue;
                }
            }
            else if (ciCompare.Compare(AttrName, "MaxPortValue") == 0)
            {
                MaxPortValue = UInt32.Parse(AttrValue);
            }
            else if (ciCompare.Compare(AttrName, "IsMajorBase") == 0)
            {
                IsMajorBase = Boolean.Parse(AttrValue);
            }
            else if (ciCompare.Compare(AttrName, "InvasionAllowed") == 0)
            {
                InvasionAllowed = Boolean.Parse(AttrValue);
            }
            else if (ciCompare.Compare(AttrName, "OilSupply") == 0)
            {
                OilSupply = UInt32.Parse(AttrValue);
            }
            else if (ciCompare.Compare(AttrName, "OilInterdiction") == 0)
            {
                OilInterdiction = UInt32.Parse(AttrValue);
            }
            else if (ciCompare.Compare(AttrName, "SeaLane") == 0)
            {
                SeaLane = UInt32.Parse(AttrValue);
            }
            else if (ciCompare.Compare(AttrName, "B29Base") == 0)
            {
                B29Base = UInt32.Parse(AttrValue);
            }
            else if (ciCompare.Compare(AttrName, "FreezeForces") == 0)
            {
                FreezeForces = Boolean.Parse(AttrValue);
            }
            else if (ciCompare.Compare(AttrName, "MapPoint") == 0)
            {
                MapPoint = ParsePoint(AttrValue);
            }
            else if (ciCompare.Compare(AttrName, "MapNamePoint") == 0)
            {
                MapNamePoint = ParsePoint(AttrValue);
            }
            else if (ciCompare.Compare(AttrName, "MapTFRectangle") == 0)
            {
                MapTFRectangle = ParseRect(AttrValue);
            }
            else if (ciCompare.Compare(AttrName, "Airplanes") == 0)
            {
                Airplanes = UInt32.Parse(AttrValue);
            }
            else if (ciCompare.Compare(AttrName, "PatrolRequired") == 0)
            {
                PatrolRequired = UInt32.Parse(AttrValue);
            }
            else if (ciCompare.Compare(AttrName, "RequiredPatrolSize") == 0)
            {
                RequiredPatrolSize = Double.Parse(AttrValue, System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (ciCompare.Compare(AttrName, "_aiAttempInvasion") == 0)
            {
                _aiAttempInvasion = Boolean.Parse(AttrValue);
            }
            else if (ciCompare.Compare(AttrName, "_AIOptionValue1") == 0)
            {
                _AIOptionValue1 = Double.Parse(AttrValue, System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (ciCompare.Compare(AttrName, "_AIOptionValue2") == 0)
            {
                _AIOptionValue2 = Double.Parse(AttrValue, System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (ciCompare.Compare(AttrName, "RaidedThisTurn") == 0)
            {
                RaidedThisTurn = Boolean.Parse(AttrValue);
            }
            else if (ciCompare.Compare(AttrName, "InvasionFailedThisTurn") == 0)
            {
                InvasionFailedThisTurn = Boolean.Parse(AttrValue);
            }
        }

        private static Point ParsePoint(string s)
        {
            string[] p = s.Split(',');
            return new Point(Int32.Parse(p[0].Trim()), Int32.Parse(p[1].Trim()));
        }

        private static Rectangle ParseRect(string s)
        {
            string[] p = s.Split(',');
            return new Rectangle(Int32.Parse(p[0].Trim()), Int32.Parse(p[1].Trim()), Int32.Parse(p[2].Trim()), Int32.Parse(p[3].Trim()));
        }

        private static string Inv(double d)
        {
            return d.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        protected override void WriteAttributes(XmlWriter writer)
        {
            base.WriteAttributes(writer);
            WriteAttributeNameValue(writer, "NewSide", NewSide.ToString());
            WriteAttributeNameValue(writer, "PortValue", PortValue.ToString());
            WriteAttributeNameValue(writer, "MaxPortValue", MaxPortValue.ToString());
            WriteAttributeNameValue(writer, "IsMajorBase", IsMajorBase.ToString());
            WriteAttributeNameValue(writer, "InvasionAllowed", InvasionAllowed.ToString());
            WriteAttributeNameValue(writer, "OilSupply", OilSupply.ToString());
            WriteAttributeNameValue(writer, "OilInterdiction", OilInterdiction.ToString());
            WriteAttributeNameValue(writer, "SeaLane", SeaLane.ToString());
            WriteAttributeNameValue(writer, "B29Base", B29Base.ToString());
            WriteAttributeNameValue(writer, "FreezeForces", FreezeForces.ToString());
            WriteAttributeNameValue(writer, "MapPoint", MapPoint.X + "," + MapPoint.Y);
            WriteAttributeNameValue(writer, "MapNamePoint", MapNamePoint.X + "," + MapNamePoint.Y);
            WriteAttributeNameValue(writer, "MapTFRectangle", MapTFRectangle.X + "," + MapTFRectangle.Y + "," + MapTFRectangle.Width + "," + MapTFRectangle.Height);
            WriteAttributeNameValue(writer, "Airplanes", Airplanes.ToString());
            WriteAttributeNameValue(writer, "PatrolRequired", PatrolRequired.ToString());
            WriteAttributeNameValue(writer, "RequiredPatrolSize", Inv(RequiredPatrolSize));
            WriteAttributeNameValue(writer, "_aiAttempInvasion", _aiAttempInvasion.ToString());
            WriteAttributeNameValue(writer, "_AIOptionValue1", Inv(_AIOptionValue1));
            WriteAttributeNameValue(writer, "_AIOptionValue2", Inv(_AIOptionValue2));
            WriteAttributeNameValue(writer, "RaidedThisTurn", RaidedThisTurn.ToString());
            WriteAttributeNameValue(writer, "InvasionFailedThisTurn", InvasionFailedThisTurn.ToString());
        }

        protected override void WriteAttributes(BinaryWriter writer)
        {
            base.WriteAttributes(writer);
            writer.Write((int)NewSide);
            writer.Write(PortValue);
            writer.Write(MaxPortValue);
            writer.Write(IsMajorBase);
            writer.Write(InvasionAllowed);
            writer.Write(OilSupply);
            writer.Write(OilInterdiction);
            writer.Write(SeaLane);
            writer.Write(B29Base);
            writer.Write(FreezeForces);
            writer.Write(MapPoint.X);
            writer.Write(MapPoint.Y);
            writer.Write(MapNamePoint.X);
            writer.Write(MapNamePoint.Y);
            writer.Write(MapTFRectangle.X);
            writer.Write(MapTFRectangle.Y);
            writer.Write(MapTFRectangle.Width);
            writer.Write(MapTFRectangle.Height);
            writer.Write(Airplanes);
            writer.Write(PatrolRequired);
            writer.Write(RequiredPatrolSize);
            writer.Write(_aiAttempInvasion);
            writer.Write(_AIOptionValue1);
            writer.Write(_AIOptionValue2);
            writer.Write(RaidedThisTurn);
            writer.Write(InvasionFailedThisTurn);
            writer.Write(InvasionTarget);
            writer.Write(RaidTarget);
            writer.Write(PatrolTarget);
        }

        protected override void ReadAttributes(BinaryReader reader)
        {
            base.ReadAttributes(reader);
            NewSide = (sides)reader.ReadInt32();
            PortValue = reader.ReadUInt32();
            MaxPortValue = reader.ReadUInt32();
            IsMajorBase = reader.ReadBoolean();
            InvasionAllowed = reader.ReadBoolean();
            OilSupply = reader.ReadUInt32();
            OilInterdiction = reader.ReadUInt32();
            SeaLane = reader.ReadUInt32();
            B29Base = reader.ReadUInt32();
            FreezeForces = reader.ReadBoolean();
            MapPoint = new Point(reader.ReadInt32(), reader.ReadInt32());
            MapNamePoint = new Point(reader.ReadInt32(), reader.ReadInt32());
            MapTFRectangle = new Rectangle(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
            Airplanes = reader.ReadUInt32();
            PatrolRequired = reader.ReadUInt32();
            RequiredPatrolSize = reader.ReadDouble();
            _aiAttempInvasion = reader.ReadBoolean();
            _AIOptionValue1 = reader.ReadDouble();
            _AIOptionValue2 = reader.ReadDouble();
            RaidedThisTurn = reader.ReadBoolean();
            InvasionFailedThisTurn = reader.ReadBoolean();
            InvasionTarget = reader.ReadUInt32();
            RaidTarget = reader.ReadUInt32();
            PatrolTarget = reader.ReadUInt16();
        }

        /// <summary>
        /// Fills the map rectangles that the scenario left out (the TF icon sits to the right of
        /// the base point, the name starts just below it) and, in a scenario file, takes the
        /// starting plane count from the base's squadrons when none is given.
        /// </summary>
        public override void PostProcess()
        {
            base.PostProcess();
            if (MapTFRectangle.Width == 0)
            {
                MapTFRectangle = new Rectangle(MapPoint.X + 6, MapPoint.Y - 20, 32, 20);
            }

            if (MapNamePoint == Point.Zero)
            {
                MapNamePoint = new Point(MapPoint.X - 20, MapPoint.Y + 6);
            }

            if (MapTextRectangle.Width == 0)
            {
                MapTextRectangle = new Rectangle(MapNamePoint.X, MapNamePoint.Y, 8 * (name == null ? 4 : name.Length), 14);
            }

            if (NewSide == sides.None)
            {
                NewSide = side;
            }

            GameNode gn = GetRootAsGameNode();
            if (Airplanes == 0 && gn != null && gn._scenarioFile)
            {
                foreach (AirSquadron t in LBATemplates())
                {
                    Airplanes += t._numPlanes;
                }
            }

            ShipsInPort.name = name + " In Port";
        }
        #endregion

        #region routes
        /// <summary>Adds a route to another base; a second route to the same base keeps the shorter.</summary>
        public void AddSeaRoute(Location to, uint nm)
        {
            foreach (SeaRouteConnection con in _routes)
            {
                if (con._locTo == to)
                {
                    con.distance = Math.Min(con.distance, nm);
                    return;
                }
            }
            _routes.Add(new SeaRouteConnection(to, nm));
        }

        public System.Collections.ICollection ConnectedBases { get { return _routes; } }

        /// <summary>Length of the direct route to loc in nm; 0 for this base or a base not connected.</summary>
        public uint GetRouteDistanceTo(Location loc)
        {
            foreach (SeaRouteConnection con in _routes)
            {
                if (con._locTo == loc)
                {
                    return con.distance;
                }
            }

            return 0;
        }

        /// <summary>True when every base connected to this one belongs to the same side.</summary>
        public bool SurroundedByFriendlyBases()
        {
            foreach (SeaRouteConnection con in _routes)
            {
                if (con._locTo.side != side)
                {
                    return false;
                }
            }

            return true;
        }
        #endregion

        #region forces and arrivals
        /// <summary>Notes a task force that has this base as its destination.</summary>
        public void AddTFToListComingHere(TaskForce tf)
        {
            if (tf != null && !_tfsComingHere.Contains(tf))
            {
                _tfsComingHere.Add(tf);
            }
        }

        /// <summary>Drops a task force from those coming here.</summary>
        public void RemoveTFFromListComingHere(TaskForce tf)
        {
            _tfsComingHere.Remove(tf);
        }

        /// <summary>Schedules tf to reach this base on day; an earlier schedule here is replaced.</summary>
        public void AddTFToArrivalsForDay(TaskForce tf, uint day)
        {
            if (tf == null)
            {
                return;
            }

            RemoveTFFromArrivals(tf);
            List<TaskForce> list;
            if (!_arrivals.TryGetValue(day, out list))
            {
                list = new List<TaskForce>();
                _arrivals[day] = list;
            }
            list.Add(tf);
        }

        /// <summary>Drops a task force from every day's arrivals.</summary>
        public void RemoveTFFromArrivals(TaskForce tf)
        {
            foreach (List<TaskForce> list in _arrivals.Values)
            {
                list.Remove(tf);
            }
        }

        /// <summary>The first day an enemy task force is scheduled to arrive; 0 when none is.</summary>
        public uint DayOfFirstAction
        {
            get
            {
                foreach (KeyValuePair<uint, List<TaskForce>> kv in _arrivals)
                {
                    foreach (TaskForce tf in kv.Value)
                    {
                        if (tf.side != side)
                        {
                            return kv.Key;
                        }
                    }
                }

                return 0;
            }
        }

        /// <summary>True when enemy forces are here or scheduled to arrive this turn.</summary>
        public bool HasActionThisTurn()
        {
            return DayOfFirstAction > 0 || AttackingShipsPresent().Count > 0;
        }

        /// <summary>Makes a task force present: its ships join the list of their side.</summary>
        protected void AddTFPresent(TaskForce tf)
        {
            if (tf == null || _tfsPresent.Contains(tf))
            {
                return;
            }

            _tfsPresent.Add(tf);
            SortedShipList list = ShipsPresentForSide(tf.side);
            foreach (Ship s in tf)
            {
                if (!list.Contains(s))
                {
                    list.Add(s);
                }
            }
        }

        /// <summary>The owner's task forces based here with no other destination defend the base.</summary>
        protected void AddStationedTFs()
        {
            foreach (ShipGroup sg in shipGroupsForces.ToArray())
            {
                TaskForce tf = sg as TaskForce;
                if (tf != null && tf.side == side && (tf.destination == null || tf.destination == this))
                {
                    AddTFPresent(tf);
                }
            }
        }

        /// <summary>The task forces scheduled for day arrive and join the forces present.</summary>
        public void AddArrivals(uint day)
        {
            AddStationedTFs();
            List<TaskForce> list;
            if (_arrivals.TryGetValue(day, out list))
            {
                _arrivals.Remove(day);
                foreach (TaskForce tf in list)
                {
                    AddTFPresent(tf);
                }
            }
            EnsureLBASquadrons();
        }

        /// <summary>Adds every arrival from the day after the current day up to the first day of action.</summary>
        public void AddAllArrivalsUpToDayOfFirstAction()
        {
            uint last = Math.Max(CurrentDayOfAction, DayOfFirstAction);
            foreach (uint day in new List<uint>(_arrivals.Keys))
            {
                if (day <= last)
                {
                    AddArrivals(day);
                }
            }

            AddStationedTFs();
        }

        /// <summary>
        /// End of the turn: every task force still scheduled arrives, then the action state is
        /// cleared for the next turn.
        /// </summary>
        public void AddAllRemainingArrivals()
        {
            foreach (uint day in new List<uint>(_arrivals.Keys))
            {
                AddArrivals(day);
            }

            ClearActionState();
        }

        /// <summary>Drops the arrivals of days up to day without adding them (a net client gets them from the host).</summary>
        public void ClearArrivalsThroughDay(uint day)
        {
            foreach (uint d in new List<uint>(_arrivals.Keys))
            {
                if (d <= day)
                {
                    _arrivals.Remove(d);
                }
            }
        }

        /// <summary>The owner's ships in port join the defenders (an attack on the harbour).</summary>
        public void AddShipsInPortToArrivals()
        {
            SortedShipList list = ShipsPresentForSide(side);
            foreach (Ship s in ShipsInPort)
            {
                if (!s.IsSunk && !list.Contains(s))
                {
                    list.Add(s);
                }
            }

            ArrivalsContainShipsInPort = true;
        }

        /// <summary>Writes the IDs of the task forces present, per side, for the net client.</summary>
        public void ListTFsPresent(List<uint> allied, List<uint> jap)
        {
            foreach (TaskForce tf in _tfsPresent)
            {
                if (tf.side == sides.Allies)
                {
                    allied.Add(tf.ID);
                }
                else if (tf.side == sides.Japan)
                {
                    jap.Add(tf.ID);
                }
            }
        }

        /// <summary>Makes present the task forces with the given IDs (the host's lists on a net client).</summary>
        public void AddTFsPresentFromList(List<uint> allied, List<uint> jap)
        {
            GameNode gn = GetRootAsGameNode();
            if (gn == null)
            {
                return;
            }

            foreach (sides s in new sides[] { sides.Allies, sides.Japan })
            {
                OOB oob = gn.GetOOB(s);
                List<uint> ids = s == sides.Allies ? allied : jap;
                if (oob == null || ids == null)
                {
                    continue;
                }

                foreach (TaskForce tf in oob.taskForces)
                {
                    if (ids.Contains(tf.ID))
                    {
                        AddTFPresent(tf);
                    }
                }
            }
        }

        /// <summary>Resets forces present, distances, days and decisions (the end of the location's action).</summary>
        public void ClearActionState()
        {
            _arrivals.Clear();
            _tfsPresent.Clear();
            AlliedShipsPresent = new SortedShipList();
            JapaneseShipsPresent = new SortedShipList();
            ArrivalsContainShipsInPort = false;
            ClearAllAirSquadrons();
            CurrentDayOfAction = 0;
            DaysOfAction = 0;
            MaxDaysOfAction = 2;
            DaysOfRaiding = 0;
            CurrentDistanceOfAttackers = ArrivalDistance;
            CurrentDistanceOfDefenders = 0;
            _bDeferUpdateDistance = false;
            _bUpdatedDistanceThisDay = false;
            AttackerActionOptions = ActionOptions.none;
            DefenderActionOptions = ActionOptions.none;
            AttackerActionDecision = ActionDecision.none;
            DefenderActionDecision = ActionDecision.none;
            RaidComplete = false;
            Captured = false;
            _reactionChioces = new List<ShipGroup>();
        }

        public SortedShipList ShipsPresentForSide(sides s)
        {
            if (s == sides.Allies)
            {
                return AlliedShipsPresent;
            }

            if (s == sides.Japan)
            {
                return JapaneseShipsPresent;
            }

            return new SortedShipList();
        }

        public SortedShipList AttackingShipsPresent()
        {
            return ShipsPresentForSide(GameNode.Enemy(side));
        }

        /// <summary>Functional carriers at sea → CBA; other afloat ships → Surface; otherwise none (attackers have no LBA).</summary>
        protected static ForcesPresent ShipForces(IList<Ship> ships)
        {
            ForcesPresent fp = ForcesPresent.none;
            foreach (Ship s in ships)
            {
                if (s.IsSunk)
                {
                    continue;
                }

                if (s.IsFunctionalCarrier && !s.IsInPort)
                {
                    return ForcesPresent.CBA;
                }

                fp = ForcesPresent.Surface;
            }
            return fp;
        }

        /// <summary>The forces of the attacking ships present.</summary>
        public ForcesPresent AttackerForcesPresent()
        {
            return ShipForces(AttackingShipsPresent());
        }

        /// <summary>The owner's ships present, or its land-based planes (LBAOnly) when it has no ships here.</summary>
        public ForcesPresent DefenderForcesPresent()
        {
            ForcesPresent fp = ShipForces(ShipsPresentForSide(side));
            if (fp == ForcesPresent.none && (Airplanes > 0 || LBASquadronsForSide(side).Count > 0))
            {
                fp = ForcesPresent.LBAOnly;
            }

            return fp;
        }

        /// <summary>True when the owner has a functional carrier at sea here.</summary>
        public bool DefendingAircraftPresent()
        {
            return ShipForces(ShipsPresentForSide(side)) == ForcesPresent.CBA;
        }

        /// <summary>True when an attacking task force on an invasion mission has arrived.</summary>
        public bool InvadingTFPresent()
        {
            foreach (TaskForce tf in _tfsPresent)
            {
                if (tf.side != side && tf.Mission == ShipGroup.MissionType.Invade && tf.NumShips > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>The attacking invasion forces give up the landing and raid instead.</summary>
        public void ConvertInvadingTFToRaiding()
        {
            foreach (TaskForce tf in _tfsPresent)
            {
                if (tf.side != side && tf.Mission == ShipGroup.MissionType.Invade)
                {
                    tf.Mission = ShipGroup.MissionType.Raid;
                }
            }
        }

        /// <summary>The AI value of a force; ships at 60% damage or more count half.</summary>
        protected static double ForceValue(IList<Ship> force)
        {
            double ret = 0;
            foreach (Ship s in force)
            {
                if (!s.IsSunk)
                {
                    ret += s.DamagePct < 0.6 ? s.AIValue : s.AIValue / 2.0;
                }
            }

            return ret;
        }

        /// <summary>Strength of s's ships here against the other side's; above 1 s is stronger. 0 when s has nothing here.</summary>
        public double Odds(sides s)
        {
            double mine = ForceValue(ShipsPresentForSide(s));
            double theirs = ForceValue(ShipsPresentForSide(GameNode.Enemy(s)));
            if (theirs <= 0)
            {
                return mine > 0 ? 10.0 : 1.0;
            }

            return mine / theirs;
        }
        #endregion

        #region action
        /// <summary>Distance of the fight from the base: where the attackers stand.</summary>
        public uint ProjectedDistanceOfActionFromBase { get { return CurrentDistanceOfAttackers; } }

        /// <summary>Distance between the two forces.</summary>
        public uint DistanceOfAction
        {
            get { return CurrentDistanceOfAttackers > CurrentDistanceOfDefenders ? CurrentDistanceOfAttackers - CurrentDistanceOfDefenders : 0; }
        }

        /// <summary>
        /// Moves both forces by the day's decisions, once a day: closing attackers come DailyMove
        /// nearer the base, withdrawing ones go DailyMove farther; closing defenders sail out toward
        /// the attackers. A deferred update is skipped once (it takes effect the next day).
        /// </summary>
        public void UpdateDistanceOfAction()
        {
            if (_bDeferUpdateDistance)
            {
                _bDeferUpdateDistance = false;
                return;
            }
            if (_bUpdatedDistanceThisDay)
            {
                return;
            }

            _bUpdatedDistanceThisDay = true;
            if (AttackerActionDecision == ActionDecision.close)
            {
                CurrentDistanceOfAttackers -= Math.Min(DailyMove, CurrentDistanceOfAttackers);
            }
            else if (AttackerActionDecision == ActionDecision.withdraw)
            {
                CurrentDistanceOfAttackers += DailyMove;
            }

            if (DefenderActionDecision == ActionDecision.close)
            {
                CurrentDistanceOfDefenders = Math.Min(CurrentDistanceOfAttackers, CurrentDistanceOfDefenders + DailyMove);
            }
            else if (DefenderActionDecision == ActionDecision.withdraw)
            {
                CurrentDistanceOfDefenders = 0;
            }

            if (CurrentDistanceOfDefenders > CurrentDistanceOfAttackers)
            {
                CurrentDistanceOfDefenders = CurrentDistanceOfAttackers;
            }
        }

        /// <summary>One fewer invasion aimed here (not below 0).</summary>
        public void DecrementInvasionTarget()
        {
            if (InvasionTarget > 0)
            {
                InvasionTarget--;
            }
        }
        /// <summary>One fewer raid aimed here (not below 0).</summary>
        public void DecrementRaidTarget()
        {
            if (RaidTarget > 0)
            {
                RaidTarget--;
            }
        }

        /// <summary>The invaders took the base: it goes to the other side when the turn wraps.</summary>
        public void ChangeSidesAfterRound()
        {
            NewSide = GameNode.Enemy(side);
            Captured = true;
        }

        /// <summary>
        /// Host: the attacking line ships shell the base; each rolls a bell-curve share of 10
        /// damage points. Returns the total, which is also applied.
        /// </summary>
        public uint TakeBombardment()
        {
            GameNode gn = GetRootAsGameNode();
            uint dmg = 0;
            foreach (Ship s in AttackingShipsPresent())
            {
                if (!s.IsSunk && s.IsLineOfBattleType)
                {
                    dmg += (uint)(10 * (gn != null ? gn.BellCurve2Dice() : 0.5) * s.CombatEfficiency);
                }
            }

            TakeBombardment(dmg);
            return dmg;
        }

        /// <summary>Applies bombardment damage: it costs port value (a tenth) and destroys planes on the ground.</summary>
        public void TakeBombardment(uint damage)
        {
            BaseDamage += damage;
            PortValue -= Math.Min(PortValue, damage / 10);
            Airplanes -= Math.Min(Airplanes, damage);
        }

        /// <summary>Removes all land-based aircraft.</summary>
        public void ClearAllLBA()
        {
            Airplanes = 0;
            AlliedLBASquadronsPresent.Clear();
            JapaneseLBASquadronsPresent.Clear();
        }

        /// <summary>Removes every squadron taking part in air action here.</summary>
        public void ClearAllAirSquadrons()
        {
            AlliedLBASquadronsPresent.Clear();
            JapaneseLBASquadronsPresent.Clear();
            AlliedCarrierSquadrons.Clear();
            JapaneseCarrierSquadrons.Clear();
            CBAInAir = false;
        }

        /// <summary>The land-based squadrons of a side present here.</summary>
        public IList<AirSquadron> LBASquadronsForSide(sides s)
        {
            return s == sides.Japan ? JapaneseLBASquadronsPresent : AlliedLBASquadronsPresent;
        }

        /// <summary>
        /// The scenario's land-based squadrons of the base (airsquadron children): they give the
        /// starting plane count and the make-up of the squadrons built for each battle.
        /// </summary>
        public IEnumerable<AirSquadron> LBATemplates()
        {
            foreach (Element e in children)
            {
                if (e is AirSquadron)
                {
                    yield return (AirSquadron)e;
                }
            }
        }

        /// <summary>
        /// Turns the base's plane count into the owner's land-based squadrons for a battle,
        /// shared among the models of the base's scenario squadrons of the owner's side (by their
        /// sizes), or half fighters and half level bombers without any. Does nothing while the
        /// squadrons are out.
        /// </summary>
        public void EnsureLBASquadrons()
        {
            IList<AirSquadron> list = LBASquadronsForSide(side);
            GameNode gn = GetRootAsGameNode();
            if (list.Count > 0 || Airplanes == 0 || gn == null || side == sides.None)
            {
                return;
            }

            nationality nat = side == sides.Japan ? nationality.IJN : nationality.USN;
            List<AirSquadron> templates = new List<AirSquadron>();
            uint total = 0;
            foreach (AirSquadron t in LBATemplates())
            {
                if (t.side == side && t._numPlanes > 0)
                {
                    templates.Add(t);
                    total += t._numPlanes;
                }
            }

            if (templates.Count == 0)
            {
                uint fighters = (Airplanes + 1) / 2;
                list.Add(new AirSquadron(gn, side, nat, gn.turn, AirSquadron.type.LandFighter, fighters));
                if (Airplanes > fighters)
                {
                    list.Add(new AirSquadron(gn, side, nat, gn.turn, AirSquadron.type.LevelBomber, Airplanes - fighters));
                }

                return;
            }
            uint left = Airplanes;
            for (int i = 0; i < templates.Count && left > 0; i++)
            {
                AirSquadron t = templates[i];
                uint share = i == templates.Count - 1 ? left : Math.Min(left, (uint)((ulong)Airplanes * t._numPlanes / total));
                if (share == 0)
                {
                    continue;
                }

                left -= share;
                AirSquadron sq = new AirSquadron(gn, side, t.Nationality == nationality.None ? nat : t.Nationality, gn.turn, t._type, share);
                sq._Name = t._Name;
                sq._Image = t._Image;
                sq._attack = t._attack;
                sq._defense = t._defense;
                sq._maxRange = t._maxRange;
                sq.IsLandBased = true;
                list.Add(sq);
            }
        }

        /// <summary>The longest strike range of the owner's land-based planes (0 without planes).</summary>
        protected double LBARange()
        {
            EnsureLBASquadrons();
            double range = 0;
            foreach (AirSquadron sq in LBASquadronsForSide(side))
            {
                if (!sq.IsFighter && sq._numPlanes > 0)
                {
                    range = Math.Max(range, sq._maxRange);
                }
            }

            return range;
        }

        /// <summary>True when the base's land-based bombers can reach attackers that have arrived by day.</summary>
        public bool LBAStrike(uint day)
        {
            if (AttackingShipsPresent().Count == 0)
            {
                return false;
            }

            return LBARange() >= ProjectedDistanceOfActionFromBase;
        }

        /// <summary>
        /// The owner's task forces at sea elsewhere this turn whose base has a route here: they
        /// may react to the action by sailing here instead.
        /// </summary>
        public void CalcReactionChoices(uint day)
        {
            List<ShipGroup> choices = new List<ShipGroup>();
            GameNode gn = GetRootAsGameNode();
            OOB oob = gn == null ? null : gn.GetOOB(side);
            if (oob != null)
            {
                foreach (TaskForce tf in oob.taskForces)
                {
                    if (tf.NumShips == 0 || _tfsPresent.Contains(tf) || tf.destination == this || tf.destination == null)
                    {
                        continue;
                    }

                    Location from = tf.location;
                    if (from == this || (from != null && from.GetRouteDistanceTo(this) > 0))
                    {
                        choices.Add(tf);
                    }
                }
            }
            _reactionChioces = choices;
        }

        /// <summary>True when some group may make a reaction move here.</summary>
        public bool ReactionPossible()
        {
            foreach (ShipGroup sg in _reactionChioces)
            {
                return true;
            }

            return false;
        }
        #endregion

        #region wrap
        /// <summary>Ships in port are repaired by the port's size (Ship.Repair: bigger base, more repair and higher CE).</summary>
        public void RepairShipsInPort()
        {
            foreach (Ship s in ShipsInPort)
            {
                s.Repair(PortValue);
            }
        }

        /// <summary>The owner rebuilds a tenth of the scenario port value each turn (at least 1).</summary>
        public void RepairPort(GameNode gn)
        {
            if (PortValue < MaxPortValue)
            {
                PortValue = Math.Min(MaxPortValue, PortValue + Math.Max(1, MaxPortValue / 10));
            }
        }

        /// <summary>
        /// The base's air strength grows toward twice its port value: squadrons left out are
        /// folded back into the plane count, and 10 planes (plus a tenth of the port value) arrive.
        /// </summary>
        public void ExpandLBA()
        {
            foreach (AirSquadron sq in LBASquadronsForSide(side))
            {
                Airplanes += sq._numPlanes;
            }

            AlliedLBASquadronsPresent.Clear();
            JapaneseLBASquadronsPresent.Clear();
            uint capacity = 2 * PortValue;
            if (Airplanes < capacity)
            {
                Airplanes = Math.Min(capacity, Airplanes + 10 + PortValue / 10);
            }
        }
        #endregion

        #region AI scores
        /// <summary>The owner's score is its defence score, any other side's its attack score.</summary>
        public void AddAIScore(sides s, double value)
        {
            if (s == side)
            {
                _DefendScore += value;
            }
            else
            {
                _AttackScore += value;
            }
        }

        /// <summary>The AI score of the base for a side: defence for its owner, attack for the other.</summary>
        public double AIScoreForSide(sides s)
        {
            return s == side ? _DefendScore : _AttackScore;
        }

        /// <summary>Zeroes the AI scores.</summary>
        public void ClearAIScores()
        {
            _AttackScore = 0;
            _DefendScore = 0;
            dCriticallityForAI = 0;
        }
        #endregion

        #region boards
        public SurfaceActionBoard SAB { get { return _battleBoard as SurfaceActionBoard; } }

        /// <summary>Makes the base's battle board an air strike panel.</summary>
        public void EnsureASP(WPP app)
        {
            EnsureLBASquadrons();
            if (!(_battleBoard is AirStrikePanel))
            {
                _battleBoard = new AirStrikePanel(app);
                _battleBoard.location = this;
            }
        }

        /// <summary>Makes the base's battle board a surface action board.</summary>
        public void EnsureSAB(WPP app)
        {
            if (!(_battleBoard is SurfaceActionBoard))
            {
                _battleBoard = new SurfaceActionBoard(app);
                _battleBoard.location = this;
            }
        }

        /// <summary>Gives the base a plain battle board if it has none.</summary>
        public void EnsureBattleBoard(WPP app)
        {
            if (_battleBoard == null)
            {
                _battleBoard = new BattleBoard(app);
                _battleBoard.location = this;
            }
        }
        #endregion

        #region display
        /// <summary>
        /// Puts the base name on MapTextNode (yellow when highlighted, white otherwise) over a
        /// transparent picture the size of the text, and sets MapTextRectangle to it.
        /// </summary>
        public void SetMapText(bool highlight)
        {
            GameNode gn = GetRootAsGameNode();
            if (gn == null || gn.theApp == null || MapTextNode == null)
            {
                return;
            }

            WPP app = gn.theApp;
            SpriteFont font = app.SmallFont;
            Vector2 size = font != null && name != null ? font.MeasureString(name) : new Vector2(40, 12);
            int w = Math.Max(1, (int)size.X);
            int h = Math.Max(1, (int)size.Y);
            if (_mapTextTexture == null || _mapTextTexture.Width != w || _mapTextTexture.Height != h)
            {
                _mapTextTexture = new Texture2D(app.GraphicsDevice, w, h);
                _mapTextTexture.SetData(new Color[w * h]);
            }
            MapTextNode.Picture = _mapTextTexture;
            MapTextNode.Font = font;
            MapTextNode.Text = name;
            MapTextNode.TextColor = highlight ? Color.Yellow : Color.White;
            MapTextRectangle = new Rectangle(MapNamePoint.X, MapNamePoint.Y, w, h);
        }

        /// <summary>Sizes the base-size bar to the port value: 100 fills the 50-pixel bar.</summary>
        public void SetMapBaseSizeBar()
        {
            if (MapSizeNode == null)
            {
                return;
            }

            Rectangle r = MapSizeNode.DispRect;
            MapSizeNode.DispRect = new Rectangle(r.X, r.Y, (int)(50 * Math.Min(PortValue, 100u) / 100), r.Height);
        }

        /// <summary>
        /// Shows the TF icon of the side whose task forces are here (carrier, surface or
        /// transport), the troops icon when an invasion force is here, and the anchor when ships
        /// are in port.
        /// </summary>
        public void UpdateShips()
        {
            TaskForce best = null;
            bool lst = false;
            foreach (ShipGroup sg in shipGroupsForces)
            {
                TaskForce tf = sg as TaskForce;
                if (tf == null || tf.NumShips == 0)
                {
                    continue;
                }

                lst |= tf.NumLST > 0;
                if (best == null || tf.NumCarriers > best.NumCarriers || (best.NumCarriers == 0 && tf.NumBB + tf.NumCA > best.NumBB + best.NumCA))
                {
                    best = tf;
                }
            }
            if (TFDisplay != null)
            {
                TFDisplay.IsVisible = best != null;
                if (best != null)
                {
                    bool jap = best.side == sides.Japan;
                    if (best.NumCarriers > 0)
                    {
                        TFDisplay.Picture = jap ? IJNCTF : AlliedCTF;
                    }
                    else if (best.NumBB + best.NumCA > 0)
                    {
                        TFDisplay.Picture = jap ? IJNSTF : AlliedSTF;
                    }
                    else
                    {
                        TFDisplay.Picture = jap ? IJNTT : AlliedTT;
                    }
                }
            }
            if (LSTDisplay != null)
            {
                LSTDisplay.IsVisible = lst;
            }

            if (AnchorIcon != null)
            {
                AnchorIcon.IsVisible = ShipsInPort.NumShips > 0;
            }
        }

        /// <summary>
        /// Shows one target sprite on MapTargetNode: invasion before raid before patrol
        /// required, patrol met, then patrol; the undernode shows the owner's coloured dot.
        /// </summary>
        public void UpdateTargetDisplays()
        {
            if (MapTargetNode == null)
            {
                return;
            }

            PictureSprite sprite = null;
            if (InvasionTarget > 0)
            {
                sprite = InvasionAnim;
            }
            else if (RaidTarget > 0)
            {
                sprite = RaidAnim;
            }
            else if (PatrolRequired > 0)
            {
                sprite = PatrolTarget >= RequiredPatrolSize && PatrolTarget > 0 ? PatrolCompleteAnim : PatrolRequiredAnim;
            }
            else if (PatrolTarget > 0)
            {
                sprite = PatrolAnim;
            }

            MapTargetNode.PictureSprite = sprite;
            MapTargetNode.IsVisible = sprite != null;
            if (MapTargetUndernode != null)
            {
                MapTargetUndernode.Picture = side == sides.Japan ? JapaneseBackground : AlliedBackground;
                MapTargetUndernode.IsVisible = sprite != null;
            }
        }
        #endregion
    }
}
