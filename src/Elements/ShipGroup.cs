/*
 * Keeps an ordered linked list of ships and exposes it as an IList<Ship>, so adding, removing or
 * clearing through that interface also recounts ship classes, nationality and AI value. The group
 * also holds a location, where it registers itself in that location's group list, and a
 * destination, where it keeps invasion, raid and patrol claims in step with its mission. A pending
 * reaction destination overrides the reported destination and mission until DoReactionMove turns
 * it into a real patrol destination. InPortList and ReinforcementList are groups with no mission;
 * InPortList reports its side from its location.
 */
using System;
using System.Collections.Generic;

namespace WPPXNA.Elements
{
    public class ShipGroup : 
        Element,
        IList<Ship>
    {
        public enum MissionType { None, Raid, Invade, Patrol };
        /// <summary>
        /// Set true only when the Mission setter accepts the requested mission, and false when it
        /// falls back to None.
        /// </summary>
        public bool _playerAssignedMissionThisTurn = false;

        protected double _dArrivingFromBearing = 0;
        /// <summary>
        /// Lets callers tell a bearing that was set to 0 apart from one that was never set, since
        /// the setter raises this flag.
        /// </summary>
        protected bool _bArrivalBearingSet = false;
        public bool IsInvasionForce = false;

        /// <summary>
        /// Counts of unsunk ships per class, rebuilt from scratch by CalcNumShipTypes. BB also
        /// counts BC, and CA also counts CL.
        /// </summary>
        private ushort _numCV = 0;
        private ushort _numCVL = 0;
        private ushort _numBB = 0;
        private ushort _numCA = 0;
        private ushort _numLST = 0;
        private ushort _numAK = 0;
        /// <summary>
        /// Last result of AIShipValue, cached there. CalcNumShipTypes uses it to find how much a
        /// patrol claim must change, and AIShipValueAsShipEquivalent reads it.
        /// </summary>
        protected double oldAIShipValue = 0;

        public WPPXNA.Engine.ShipGrid Grid;

        public ShipGroup(string tag)
            : base(tag)
        {
            ships = new LinkedList<Ship>();
        }

        public ShipGroup()
            : base("shipgroup")
        {
            ships = new LinkedList<Ship>();
        }

        public virtual bool IsTaskForce()
        {
            return false;
        }

        public virtual bool IsInPortList()
        {
            return false;
        }

        public virtual bool IsMissionCritical()
        {
            return false;
        }

        public virtual string MissionText(bool bAbbreviate)
        {
            return "";
        }

        public double ArrivalBearing
        {
            get { return _dArrivingFromBearing;  }
            set
            {
                _dArrivingFromBearing = value;
                _bArrivalBearingSet = true;
            }
        }

        /// <summary>
        /// Rebuilds the class counters, the invasion flag and the nationality from the unsunk
        /// ships. Nationality is that of the first unsunk ship, or MIXED as soon as one differs; an
        /// empty or fully sunk group ends at None. A group that is patrolling then has its
        /// destination's patrol claim shifted by the change in AI value.
        /// </summary>
        public void CalcNumShipTypes()
        {
            // reset the nationality to none, we'll be setting it based on the ships
            _nationality = nationality.None;
            // reset the counters
            _numCV = 0;
            _numCVL = 0;
            _numBB = 0;
            _numCA = 0;
            _numLST = 0;
            _numAK = 0;
            IsInvasionForce = false ;
            foreach(Ship s in ships)
            {
                if( !s.IsSunk )
                {
                    if (s.Type == Ship.type.CV)
                        _numCV++;
                    else if (s.Type == Ship.type.CVL)
                        _numCVL++;
                    else if (s.Type == Ship.type.BB || s.Type == Ship.type.BC)
                        _numBB++;
                    else if (s.Type == Ship.type.CA || s.Type  == Ship.type.CL )
                        _numCA++;
                    else if (s.Type == Ship.type.LST)
                    {
                        IsInvasionForce = true;
                        _numLST++;
                    }
                    else if (s.Type == Ship.type.AK)
                        _numAK++;

                    // set the nationality based on this ship
                    if (_nationality == nationality.None)
                        _nationality = s._nationality;
                    else if (_nationality != s._nationality)
                        _nationality = nationality.MIXED;
                }
            }
            // Example: cached value 10 and new value 14 raise the patrol claim by 4. Calling
            // AIShipValue replaces the cache, so the next recount measures from 14.
            double aiShipValueChange = -oldAIShipValue;
            aiShipValueChange += AIShipValue();
            // Math.Max keeps the result from going below zero before the cast to ushort.
            if (mission == MissionType.Patrol && _dest != null)
                _dest.PatrolTarget = (ushort)Math.Max(0, _dest.PatrolTarget + aiShipValueChange);
        }

        /// <summary>
        /// Sums only the six counters, so it covers just unsunk ships of the listed classes as of
        /// the last recount, unlike Count, which counts every node in the list.
        /// </summary>
        public uint NumShips
        {
            get { 
                return (uint)_numCV + (uint) _numCVL + _numBB 
                    + _numCA  + _numLST + _numAK ;
            }
        }

        public ushort NumCV { get { return _numCV; } }
        public ushort NumCVL { get { return _numCVL; } }
        public ushort NumCarriers { get { return (ushort)(_numCV +_numCVL); } }
        public ushort NumBB { get { return _numBB; } }
        public ushort NumCA { get { return _numCA; } }
        public ushort NumLST { get { return _numLST; } }
        public ushort NumAK { get { return _numAK; } }

        /// <summary>
        /// Leaves out ships that are in port or sunk.
        /// </summary>
        public double SurfaceCombatValue
        {
            get
            {
                double retVal = 0;
                foreach (Ship s in ships)
                {
                    if (!s.IsInPort && !s.IsSunk) retVal += s.SurfaceCombatValue;
                }
                return retVal;
            }
        }
        /// <summary>
        /// Leaves out only ships in port; sunk ships still add their value.
        /// </summary>
        public double AirCombatValue
        {
            get
            {
                double retVal = 0;
                foreach (Ship s in ships)
                {
                    if (!s.IsInPort) retVal += s.AirCombatValue;
                }
                return retVal;
            }
        }

        /// <summary>
        /// Adds FunctionalAircraft for each CV and CVL in the list, with no filter on port or sunk
        /// state.
        /// </summary>
        public uint NumAircraft
        {
            get
            {
                uint retVal = 0;
                foreach (Ship s in ships)
                {
                    if (s.Type == Ship.type.CV || s.Type == Ship.type.CVL)
                        retVal += s.FunctionalAircraft;
                }
                return retVal;
            }
        }

        /// <summary>
        /// Sums AIValue over ships with damage below 0.61, so a ship at 0.60 counts and one at 0.61
        /// does not. It also stores the sum in oldAIShipValue as a side effect.
        /// </summary>
        public double AIShipValue()
        {
            double retVal = 0;
            foreach (Ship s in ships)
            {
                if (s.DamagePct < 0.61)     // only ships that are 60% or less damages
                    retVal += s.AIValue;
            }
            oldAIShipValue = retVal;
            return oldAIShipValue;
        }

        /// <summary>
        /// Appends the ship-equivalent value only when it rounds above zero.
        /// </summary>
        public string NameWithValue() { 
            if (AIShipValueAsShipEquivalent > 0)
                return name + " (pv = " + AIShipValueAsShipEquivalent.ToString() + ")";
            return name;
        }
        /// <summary>
        /// Half the cached AI value, rounded with Math.Round's default to-even rule: a cached 5
        /// gives 2.5, which rounds to 2, and 7 gives 4.
        /// </summary>
        public int AIShipValueAsShipEquivalent
        {
            get { return (int)Math.Round(oldAIShipValue / 2, 0); }
        }

        /// <summary>
        /// Averages over every ship in the list, sunk ones included, and returns 0 for an empty
        /// group so it never divides by zero.
        /// </summary>
        public double AvgCombatEfficiency()
        {
            double total = 0;
            foreach (Ship s in ships)
            {
                total += s.CombatEfficiency;
            }
            if (ships.Count > 0)
                return total / ships.Count;
            return 0;
        }

        /// <summary>
        /// True as soon as one ship is below 100% damage.
        /// </summary>
        public bool HasSurvivingShips()
        {
            foreach (Ship s in ships)
            {
                if (s.DamagePct < 1) return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike ICollection&lt;Ship&gt;.Clear below, this one only resets nationality. It leaves
        /// the counters, the cached AI value and each ship's currentGroup as they were.
        /// </summary>
        public virtual void Clear()
        {
            ships.Clear();
            Nationality = nationality.None;
        }

        int IList<Ship>.IndexOf(Ship xShip)
        {
            throw new NotImplementedException("ShipGroup doesnt implement IndexOf");
        }

        /// <summary>
        /// Walks to the node at the index and inserts before it. An index past the end, or a
        /// negative one, never matches, so the ship is appended. This path skips the type ordering,
        /// currentGroup and the recount that Add performs.
        /// </summary>
        void IList<Ship>.Insert(int index, Ship xShip)
        {
            int count = 0;
            LinkedListNode<Ship> node = ships.First;
            while (node != null)
            {
                if (count == index) break;
                node = node.Next;
                count++;
            }
            if (node != null)
            {
                LinkedListNode<Ship> newNode = new LinkedListNode<Ship>(xShip);
                ships.AddBefore(node, newNode);
            }
            else
                ships.AddLast(xShip);
        }

        void IList<Ship>.RemoveAt(int index)
        {
            throw new NotImplementedException("ShipGroup doesnt implement RemoveAt");
        }

        /// <summary>
        /// Linear walk from the head, returning null for an index out of range. The setter ignores
        /// the index and appends.
        /// </summary>
        Ship IList<Ship>.this[int index]
        {
            get
            {
                Ship retVal = null;
                int count = 0;
                LinkedListNode<Ship> node = ships.First;
                while (node != null)
                {
                    if (count == index)
                    {
                        retVal = node.Value;
                        break;
                    }
                    node = node.Next;
                    count++;
                }
                return retVal;
            }
            set
            {
                ships.AddLast(value);
            }
        }

        /// <summary>
        /// A null item is ignored. Moving a ship that is already in this group removes it and puts
        /// it back, so its position is sorted again.
        /// </summary>
        void ICollection<Ship>.Add(Ship item)
        {
            if (item != null)
            {
                // remove it from where it was, if it is in a group
                if( item.currentGroup != null )
                {
                    // The cast is needed because Remove is implemented explicitly and can only be
                    // reached through the interface. That Remove also recounts the old group.
                    IList<Ship> oldShipList = (IList<Ship>)item.currentGroup;
                    oldShipList.Remove(item);
                }
                item.currentGroup = this;   // point this ship back to us
                bool bInserted = false;
                LinkedListNode<Ship> node = ships.First;
                // Inserts before the first ship with a greater Type, so the list stays ascending
                // by Type and a new ship goes after others of its own type. Example: types 1, 3,
                // 3, 5 plus a 3 gives 1, 3, 3, 3, 5.
                while (node != null)
                {
                    if (node.Value != null && node.Value.Type > item.Type)
                    {
                        ships.AddBefore(node, item);
                        bInserted = true;
                        break;
                    }
                    node = node.Next;
                }
                if (!bInserted)
                    ships.AddLast(item);

                CalcNumShipTypes(); // recalc number of ship types in this group
            }
        }

        /// <summary>
        /// Recounts after clearing, so the counters drop to zero and nationality becomes None. The
        /// removed ships keep their currentGroup.
        /// </summary>
        void ICollection<Ship>.Clear()
        {
            ships.Clear();
            CalcNumShipTypes(); // recalc number of ship types in this group
        }

        bool ICollection<Ship>.Contains(Ship item)
        {
            return ships.Contains(item);
        }

        void ICollection<Ship>.CopyTo(Ship[] array, int arrayIndex)
        {
            throw new NotImplementedException("ShipGroup doesnt implement CopyTo");
        }

        /// <summary>
        /// Clears the ship's back pointer even if it was not in this list, then recounts whether or
        /// not anything was removed.
        /// </summary>
        bool ICollection<Ship>.Remove(Ship item)
        {
            if (item != null)
            {
                // remove it from where it was, if it is in a group
                item.currentGroup = null;
            }
            bool retVal = ships.Remove(item);
            CalcNumShipTypes(); // recalc number of ship types in this group
            return retVal;
        }

        /// <summary>
        /// Counts every node, sunk ships included.
        /// </summary>
        int ICollection<Ship>.Count
        {
            get { return ships.Count; }
        }

        bool ICollection<Ship>.IsReadOnly
        {
            get { return false; }
        }

        IEnumerator<Ship> IEnumerable<Ship>.GetEnumerator()
        {
            return ((ICollection<Ship>)ships).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((System.Collections.ICollection)ships).GetEnumerator();
        }

        /// <summary>
        /// Kept ordered by ascending ship Type when ships come in through
        /// ICollection&lt;Ship&gt;.Add.
        /// </summary>
        protected LinkedList<Ship> ships;
        protected string locName;

        protected Location TFloc;
        /// <summary>
        /// Assigning the current location again does nothing. Otherwise the group leaves the old
        /// location's list and joins the new one, and an in-port list is renamed from the
        /// location's name.
        /// </summary>
        public Location location
        {
            get { return TFloc; }
            set
            {
                // When the location is set to null, the group is removed from its old location's
                // list and keeps only the old location's name.
                if (value != TFloc)
                {
                    if (TFloc != null)
                        TFloc.shipGroupsForces.Remove(this);
                    TFloc = value;
                    if (value != null)
                    {
                        TFloc.shipGroupsForces.Add(this);
                        locName = TFloc.name;
                        if (IsInPortList())
                            name = locName + "In Port";
                    }
                }
            }
        }
        /// <summary>
        /// When true, the Mission setter refuses Invade and Raid.
        /// </summary>
        public bool DissallowOffensiveMissions = false;
        protected string destName;
        protected Location _dest;
        /// <summary>
        /// The getter returns the pending reaction destination ahead of the real one. The setter
        /// works only on the real one: it first releases the claim the current mission holds at the
        /// old destination, then adds the same kind of claim at the new one. Example: a patrolling
        /// group worth 12 moving from A to B takes 12 off A's patrol claim and adds 12 to B's. Task
        /// forces are also moved between the two destinations' lists of incoming forces.
        /// </summary>
        public Location destination
        {
            get 
            {
                if (_reactionDestination != null)
                    return _reactionDestination;
                return _dest;
            }
            set
            {
                if (_dest != null)
                {
                    if (mission == MissionType.Invade) _dest.DecrementInvasionTarget();
                    else if (mission == MissionType.Raid) _dest.DecrementRaidTarget();
                    else if (mission == MissionType.Patrol) _dest.PatrolTarget -= (ushort)AIShipValue();
                    if (IsTaskForce())
                        _dest.RemoveTFFromListComingHere(this as TaskForce);
                }

                _dest = value;

                if (_dest != null)
                {
                    if (mission == MissionType.Invade) _dest.InvasionTarget++;
                    else if (mission == MissionType.Raid) _dest.RaidTarget ++;
                    else if (mission == MissionType.Patrol) _dest.PatrolTarget += (ushort)AIShipValue();
                    if( IsTaskForce() )
                        _dest.AddTFToListComingHere(this as TaskForce);
                }
            }
        }
        protected MissionType mission;

        /// <summary>
        /// The getter reports Patrol whenever a reaction destination is pending. The setter needs a
        /// real destination: Invade also needs an enemy destination, a group with LSTs and
        /// offensive missions allowed; Raid needs an enemy destination and offensive missions
        /// allowed; Patrol needs nothing more. Any other case, including None or a missing
        /// destination, leaves the mission at None.
        /// </summary>
        public MissionType Mission
        {
            get {
                if (_reactionDestination != null)
                    return MissionType.Patrol;
                return mission;
            }
            set 
            {
                bool bEnabled = false;
                if (_dest != null)
                {
                    switch (value)
                    {
                        case MissionType.Invade:
                            if (_dest.side != side && IsInvasionForce && DissallowOffensiveMissions == false)
                                bEnabled = true;
                            break;
                        case MissionType.Raid:
                            if (_dest.side != side && DissallowOffensiveMissions == false)
                                bEnabled = true;
                            break;
                        case MissionType.Patrol:
                            bEnabled = true;
                            break;
                    }
                    // The old mission's claim is released before the new one is added, so the
                    // destination is never counted twice. Example: a raiding group asked to invade
                    // without LSTs loses its raid claim and ends with no mission.
                    if (mission == MissionType.Invade)
                        _dest.DecrementInvasionTarget();
                    else if (mission == MissionType.Raid) 
                        _dest.DecrementRaidTarget();
                    else if (mission == MissionType.Patrol) 
                        _dest.PatrolTarget -= (ushort)AIShipValue();
                }
                if (bEnabled) {
                    mission = value;
                    _playerAssignedMissionThisTurn = true;
                } else
                {
                    mission = MissionType.None;
                    _playerAssignedMissionThisTurn = false;
                }
                // Adds the claim for whatever mission was finally kept; None adds nothing.
                if (mission == MissionType.Invade)
                    _dest.InvasionTarget++;
                else if (mission == MissionType.Raid)
                    _dest.RaidTarget ++;
                else if (mission == MissionType.Patrol)
                    _dest.PatrolTarget += (ushort)AIShipValue();
            }
        }
        protected Location _reactionDestination = null;
        /// <summary>
        /// Accepts null or a location on this group's own side; an enemy location clears any
        /// pending reaction instead.
        /// </summary>
        public Location ReactionDestination
        {
            get { return _reactionDestination; }
            set {
                if (value == null || value.side == this.side)
                    _reactionDestination = value;
                else
                    _reactionDestination = null;
            }
        }
        /// <summary>
        /// Does nothing unless the group is a TaskForce with a pending reaction. Example: reacting
        /// on day 2 of the action at that location schedules arrival for day 3. Every ship then
        /// loses 10% combat efficiency, so 0.8 becomes 0.72.
        /// </summary>
        public void DoReactionMove()
        {
            TaskForce reactingTF = this as TaskForce;
            if (_reactionDestination != null && reactingTF != null)
            {
                uint arrivalDay = _reactionDestination.CurrentDayOfAction + 1;
                if (_dest != null)
                {
                    _dest.RemoveTFFromArrivals(reactingTF);
                }
                _reactionDestination.AddTFToArrivalsForDay(reactingTF, arrivalDay);
                // The old destination's claim is released under the old mission, and the
                // reaction base takes a patrol claim, as the destination setter does.
                destination = null;
                mission = MissionType.Patrol;
                destination = _reactionDestination;
                // Cleared last so the destination and Mission getters report the new patrol and no
                // longer the override.
                _reactionDestination = null;
                foreach (Ship cs in ships)
                {
                    cs.CombatEfficiency *= 0.9;
                }
            }
        }

    }
    /******************************************************************/
    public class InPortList :
        ShipGroup
    {
        /// <summary>
        /// With no destination set yet, the destination assignment below releases and adds no
        /// claim.
        /// </summary>
        public InPortList()
            : base("inportlist")
        {
            mission = MissionType.None;
            destination = null;
        }

        public override bool IsInPortList()
        {
            return true;
        }

        /// <summary>
        /// The getter never reads the stored side: it reports the location's side, or None when
        /// there is no location.
        /// </summary>
        public override sides side
        {
            get
            {
                if (location != null)
                    return location.side;
                return sides.None;
            }
            set
            {
                base.side = value;
            }
        }
        /// <summary>
        /// Also answers to the tag "shipgroup", on top of whatever the base class matches.
        /// </summary>
        public override bool IsTagType(string _tag)
        {
            if (ciCompare.Compare(_tag, "shipgroup") == 0)
                return true;
            return base.IsTagType(_tag);
        }
    }

    /******************************************************************/
    public class ReinforcementList :
        ShipGroup
    {
        public uint Turn;
        public ReinforcementList()
            : base("reinforcementlist")
        {
            mission = MissionType.None;
            location = null;
            destination = null;
        }

        /// <summary>
        /// Also answers to the tag "shipgroup", on top of whatever the base class matches.
        /// </summary>
        public override bool IsTagType(string _tag)
        {
            if (ciCompare.Compare(_tag, "shipgroup") == 0)
                return true;
            return base.IsTagType(_tag);
        }
    }
}
