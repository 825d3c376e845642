using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using WPPXNA.AI.AStar;
using WPPXNA.Engine;

namespace WPPXNA.Elements
{
    /// <summary>
    /// A group of ships at sea with a mission. A task force can sail Range route nm; beyond half
    /// of that it cannot come back (NoReturn), and it may not pass through enemy bases on the way
    /// to its destination unless that was allowed for a friendly destination. It moves at the
    /// speed of its slowest ship; its combat efficiency comes from the size of the base it sails
    /// from, less up to a quarter at full range. At the end of a turn it returns to its base, or
    /// stays at the friendly base it went to.
    /// </summary>
    public class TaskForce : ShipGroup, IPathChecker
    {
        /// <summary>Route nm a task force can sail in a turn.</summary>
        public const uint Range = 4600;

        public bool IsWithdrawing;
        private List<IPathable> _missionPath;
        private bool _allowThroughEnemyBase;
        private PathChecker _pathCheck;
        // ship references read from XML (names) or binary (IDs), linked in PostProcess
        private List<string> _shipNames = new List<string>();
        private List<uint> _shipIDs = new List<uint>();
        private MissionType _loadedMission;
        private bool _loadedAssigned;

        public TaskForce()
            : base("taskforce")
        {
        }

        public override bool IsTaskForce()
        {
            return true;
        }

        public override bool IsTagType(string _tag)
        {
            return ciCompare.Compare(_tag, "shipgroup") == 0 || base.IsTagType(_tag);
        }

        /// <summary>An invasion force is the one the AI must not give up.</summary>
        public override bool IsMissionCritical()
        {
            return Mission == MissionType.Invade;
        }

        /// <summary>"Raid on Truk" or, abbreviated, "Raid Truk"; "No mission" without one.</summary>
        public override string MissionText(bool bAbbreviate)
        {
            Location dest = destination;
            if (Mission == MissionType.None || dest == null)
            {
                return bAbbreviate ? "None" : "No mission";
            }

            switch (Mission)
            {
                case MissionType.Raid:
                    return (bAbbreviate ? "Raid " : "Raid on ") + dest.name;
                case MissionType.Invade:
                    return (bAbbreviate ? "Invade " : "Invasion of ") + dest.name;
                default:
                    return (bAbbreviate ? "Patrol " : "Patrol at ") + dest.name;
            }
        }

        /// <summary>
        /// Route to the destination, or null. Setting a path gives the afloat ships the combat
        /// efficiency of the voyage and withdraws any leave to pass enemy bases.
        /// </summary>
        public List<IPathable> MissionPath
        {
            get { return _missionPath; }
            set
            {
                _missionPath = value;
                _allowThroughEnemyBase = false;
                if (value != null && value.Count > 0)
                {
                    double ce = CalcCombatEfficiency(0, value);
                    foreach (Ship s in ships)
                    {
                        if (!s.IsSunk)
                        {
                            s.CombatEfficiency = ce;
                        }
                    }
                }
            }
        }

        #region speed, range, efficiency

        /// <summary>Speed of the slowest afloat ship; UInt32.MaxValue when there is none.</summary>
        public uint CruiseSpeed()
        {
            uint speed = UInt32.MaxValue;
            foreach (Ship s in ships)
            {
                if (!s.IsSunk)
                {
                    speed = Math.Min(speed, s.FunctionalSpeed);
                }
            }

            return speed;
        }

        /// <summary>Whole days (rounded up) at cruise speed; UInt32.MaxValue when the force cannot move.</summary>
        public uint DaysToTravelDistance(uint nm)
        {
            uint speed = CruiseSpeed();
            if (speed == UInt32.MaxValue || speed == 0)
            {
                return UInt32.MaxValue;
            }

            uint perDay = speed * 24;
            return (nm + perDay - 1) / perDay;
        }

        /// <summary>Combat efficiency of ships based at a base of this size: 0.5 + size / 200.</summary>
        public static double BaseEfficiency(Location loc)
        {
            return loc == null ? 0.5 : Math.Min(1.0, 0.5 + loc.PortValue / 200.0);
        }

        /// <summary>Route miles along the path, base to base.</summary>
        public static uint PathDistance(IList<IPathable> path)
        {
            uint nm = 0;
            for (int i = 1; i < path.Count; i++)
            {
                nm += ((Location)path[i - 1]).GetRouteDistanceTo((Location)path[i]);
            }

            return nm;
        }

        /// <summary>
        /// Efficiency on arrival: that of the base the path starts from, less a quarter of it at
        /// the full Range (and proportionally less for shorter voyages).
        /// </summary>
        public double CalcCombatEfficiency(uint turn, List<IPathable> path)
        {
            Location from = path != null && path.Count > 0 ? (Location)path[0] : location;
            double rangeUsed = path != null ? Math.Min(1.0, (double)PathDistance(path) / Range) : 0;
            return BaseEfficiency(from) * (1 - 0.25 * rangeUsed);
        }

        #endregion

        #region path check

        /// <summary>Friendly bases and the destination may be entered; enemy bases only on the way to a friendly destination, when allowed.</summary>
        public bool CanEnter(IPathable loc, IPathable dest)
        {
            return loc == dest || ((Location)loc).side == side
                || (_allowThroughEnemyBase && dest != null && ((Location)dest).side == side);
        }

        /// <summary>Lets the force pass enemy bases on its way to a friendly destination.</summary>
        public void SetAllowTravelThroughEnemyBase(bool bAllow)
        {
            _allowThroughEnemyBase = bAllow;
        }

        /// <summary>Starts a segment-by-segment check of path from this force's base, within its Range.</summary>
        public void StartPathCheck(IList<IPathable> path)
        {
            _pathCheck = new PathChecker(this, location, Range);
            _pathCheck.StartPathCheck(path);
        }

        /// <summary>Checks the next segment: Blocked, BeyondRange, NoReturn past half the range, else Ok; Null when none is left.</summary>
        public PathStepType NextStep()
        {
            return _pathCheck == null ? PathStepType.Null : _pathCheck.NextStep();
        }

        /// <summary>The worst step; Null for an empty path or one not from this force's base to dest.</summary>
        public PathStepType CheckEntirePath(List<IPathable> path, Location dest)
        {
            return new PathChecker(this, location, Range).CheckEntirePath(path, dest);
        }

        #endregion

        #region end of turn

        /// <summary>
        /// End of the turn: a force that reached a friendly base (a patrol, or a base taken) stays
        /// there unless it withdrew, any other returns to its base. Its ships take on that base's efficiency, and the
        /// path is dropped (it is found again from the new base).
        /// </summary>
        public void ReturnToBase()
        {
            if (_dest != null && _dest.side == side && !IsWithdrawing)
            {
                location = _dest;
            }

            _missionPath = null;
            _allowThroughEnemyBase = false;
            double ce = BaseEfficiency(location);
            foreach (Ship s in ships)
            {
                if (!s.IsSunk)
                {
                    s.CombatEfficiency = ce;
                }
            }
        }

        /// <summary>
        /// Puts the afloat ships into port at the nearest friendly base (by route nm) where each
        /// may base, so that they are repaired; the emptied force is disbanded at the turn's end.
        /// </summary>
        public void ReturnToNearestFriendlyPort()
        {
            List<Location> ports = FriendlyBasesByDistance();
            foreach (Ship s in new List<Ship>(ships))
            {
                if (s.IsSunk)
                {
                    continue;
                }

                Location port = FirstPortFor(ports, s);
                if (port != null)
                {
                    ((IList<Ship>)port.ShipsInPort).Add(s);
                }
            }
        }

        /// <summary>The first of the ports where the ship may base, or null.</summary>
        private static Location FirstPortFor(List<Location> ports, Ship s)
        {
            foreach (Location l in ports)
            {
                if (LocationPanel.CanBaseShip(l, s))
                {
                    return l;
                }
            }
            return null;
        }

        /// <summary>Friendly bases reachable by sea from the force's base, nearest first.</summary>
        private List<Location> FriendlyBasesByDistance()
        {
            Dictionary<Location, uint> dist = new Dictionary<Location, uint>();
            List<Location> done = new List<Location>();
            if (location != null)
            {
                dist[location] = 0;
            }

            while (true)
            {
                Location next = null;
                foreach (KeyValuePair<Location, uint> kv in dist)
                {
                    if (!done.Contains(kv.Key) && (next == null || kv.Value < dist[next]))
                    {
                        next = kv.Key;
                    }
                }

                if (next == null)
                {
                    break;
                }

                done.Add(next);
                foreach (Location.SeaRouteConnection con in next.ConnectedBases)
                {
                    uint d = dist[next] + con.distance;
                    uint old;
                    if (!dist.TryGetValue(con._locTo, out old) || d < old)
                    {
                        dist[con._locTo] = d;
                    }
                }
            }
            List<Location> friendly = new List<Location>();
            foreach (Location l in done)
            {
                if (l.side == side)
                {
                    friendly.Add(l);
                }
            }
            return friendly;
        }

        /// <summary>
        /// Ends the force: afloat ships go into port at its base, sunk ones leave it; its target
        /// claims are released, it leaves its base and its OOB.
        /// </summary>
        public void Disband()
        {
            foreach (Ship s in new List<Ship>(ships))
            {
                if (!s.IsSunk && location != null)
                {
                    ((IList<Ship>)location.ShipsInPort).Add(s);
                }
                else
                {
                    ((IList<Ship>)this).Remove(s);
                }
            }
            destination = null;
            mission = MissionType.None;
            _missionPath = null;
            location = null;
            if (Parent != null)
            {
                Parent.RemoveChild(this);
            }
        }

        #endregion

        #region persistence

        /// <summary>
        /// Reads name, side (Element), location, destination (base names), mission (None, Raid,
        /// Invade, Patrol), ships (ship names separated by ';'), DissallowOffensiveMissions, assigned.
        /// </summary>
        public override void SetAttribute(string AttrName, string AttrValue)
        {
            base.SetAttribute(AttrName, AttrValue);
            switch (AttrName.ToLowerInvariant())
            {
                case "location":
                    locName = AttrValue;
                    break;
                case "destination":
                    destName = AttrValue;
                    break;
                case "mission":
                    _loadedMission = (MissionType)Enum.Parse(typeof(MissionType), AttrValue, true);
                    break;
                case "ships":
                    _shipNames.AddRange(AttrValue.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                    break;
                case "dissallowoffensivemissions":
                    DissallowOffensiveMissions = bool.Parse(AttrValue);
                    break;
                case "assigned":
                    _loadedAssigned = bool.Parse(AttrValue);
                    break;
            }
        }

        private string DestName { get { return _dest != null ? _dest.name : destName; } }

        protected override void WriteAttributes(XmlWriter writer)
        {
            base.WriteAttributes(writer);
            WriteAttributeNameValue(writer, "location", locName);
            WriteAttributeNameValue(writer, "destination", DestName);
            WriteAttributeNameValue(writer, "mission", mission.ToString());
            List<string> names = new List<string>();
            foreach (Ship s in ships)
            {
                names.Add(s.name);
            }

            WriteAttributeNameValue(writer, "ships", string.Join(";", names.ToArray()));
            WriteAttributeNameValue(writer, "DissallowOffensiveMissions", DissallowOffensiveMissions.ToString());
            WriteAttributeNameValue(writer, "assigned", _playerAssignedMissionThisTurn.ToString());
        }

        protected override void WriteAttributes(BinaryWriter writer)
        {
            base.WriteAttributes(writer);
            writer.Write(null != locName ? locName : "");
            string destinationName = DestName;
            writer.Write(null != destinationName ? destinationName : "");
            writer.Write((byte)mission);
            writer.Write(DissallowOffensiveMissions);
            writer.Write(_playerAssignedMissionThisTurn);
            writer.Write(IsWithdrawing);
            writer.Write((ushort)ships.Count);
            foreach (Ship s in ships)
            {
                writer.Write(s.ID);
            }
        }

        protected override void ReadAttributes(BinaryReader reader)
        {
            base.ReadAttributes(reader);
            locName = reader.ReadString();
            destName = reader.ReadString();
            _loadedMission = (MissionType)reader.ReadByte();
            DissallowOffensiveMissions = reader.ReadBoolean();
            _loadedAssigned = reader.ReadBoolean();
            IsWithdrawing = reader.ReadBoolean();
            int n = reader.ReadUInt16();
            for (int i = 0; i < n; i++)
            {
                _shipIDs.Add(reader.ReadUInt32());
            }
        }

        /// <summary>
        /// Takes its ships from the OOB it belongs to (by ID after a binary read, else by name),
        /// then finds its base, destination and mission.
        /// </summary>
        public override void PostProcess()
        {
            base.PostProcess();
            if (Parent != null)
            {
                foreach (Element e in Parent.children.ToArray())
                {
                    Ship s = e as Ship;
                    if (s != null && (_shipIDs.Contains(s.ID) || (_shipIDs.Count == 0 && _shipNames.Contains(s.name))))
                    {
                        ((IList<Ship>)this).Add(s);
                    }
                }
            }
            _shipIDs.Clear();
            _shipNames.Clear();
            GameNode game = GetRootAsGameNode();
            LocationList ll = game != null ? game.GetLocationList() : null;
            if (ll == null)
            {
                return;
            }

            Location loc = ll.GetLocationByName(locName);
            if (loc != null)
            {
                location = loc;
            }

            Location dest = ll.GetLocationByName(destName);
            if (dest != null && _dest == null)
            {
                destination = dest;
                Mission = _loadedMission;
                _playerAssignedMissionThisTurn = _loadedAssigned;
            }
        }

        /// <summary>
        /// Builds a task force the host created: reads it in binary, adds it to its side's OOB and
        /// takes its ships (by ID) from their groups. False if the stream holds no task force.
        /// </summary>
        public bool ReadContainedFromStream(Stream stream, GameNode game)
        {
            BinaryReader reader = new BinaryReader(stream);
            if ((binaryTag)reader.ReadUInt16() != binaryTag.taskforce)
            {
                return false;
            }

            ReadNode(reader, new WPPXNA.Parser.TagFactory());
            OOB oob = game.GetOOB(side);
            if (oob == null)
            {
                return false;
            }

            oob.AddChild(this);
            PostProcess();
            return true;
        }

        /// <summary>Leaves the lists of its base and destination.</summary>
        public override void DisconnectFromTree()
        {
            base.DisconnectFromTree();
            if (_dest != null)
            {
                _dest.RemoveTFFromArrivals(this);
            }

            destination = null;
            location = null;
        }

        #endregion
    }
}
