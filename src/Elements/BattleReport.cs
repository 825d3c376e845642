/*
 * Keeps the record of one battle as an Element. A report is built for a location, turn and
 * mission. AddParticipant adds or reuses a BattleParticipant child per ship and raises the side's
 * ship-kind flags. Finish stores the outcome and clears each ship's _battleLink that still points
 * at its tally. The base is held as a Location during play but saved by name, and after a load
 * _locName holds that name until PostProcess resolves it. The eight flags share one index order
 * across _flagNames, Flags and SetFlag, and both writers and the binary reader walk that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace WPPXNA.Elements
{
    /// <summary>
    /// The record of one battle for the "Battles Of The War" list: where and when, the mission,
    /// the victor, which kinds of ships each side brought, and a BattleParticipant child per ship.
    /// </summary>
    public class BattleReport : Element
    {
        /// <summary>
        /// Null after a load until PostProcess finds the base named by _locName; LocName falls back
        /// to that name so a report can still be written before then.
        /// </summary>
        public Location _loc;
        public uint _turn;
        public sides _victor;
        public bool _InvasionSuccessful;
        public ShipGroup.MissionType _mission;
        public bool bIJNCV;
        public bool bIJNBB;
        public bool bIJNCA;
        public bool bAlliedCV;
        public bool bAlliedBB;
        public bool bAlliedCA;
        public bool bIJNInvasion;
        public bool bAlliedInvasion;
        /// <summary>
        /// Base name read from XML or binary; consulted only while _loc is null.
        /// </summary>
        private string _locName;

        /// <summary>
        /// Index i here is element i of Flags and case i of SetFlag (for example 3 is "alliedcv"
        /// and bAlliedCV); changing the order in one place but not the others would load each saved
        /// flag into the wrong field.
        /// </summary>
        private static readonly string[] _flagNames = { "ijncv", "ijnbb", "ijnca", "alliedcv", "alliedbb", "alliedca", "ijninvasion", "alliedinvasion" };

        public BattleReport()
            : base("BattleReport")
        {
        }

        /// <summary>
        /// Victor, invasion result and flags keep their default values until Finish and
        /// AddParticipant set them.
        /// </summary>
        public BattleReport(Location loc, uint turn, ShipGroup.MissionType mission)
            : this()
        {
            _loc = loc;
            _turn = turn;
            _mission = mission;
        }

        /// <summary>
        /// Adds a participant for the ship (a ship already in the report keeps its own, e.g. after a
        /// load), links it through Ship._battleLink and sets the side's CV/BB/CA flag (BC counts as
        /// BB, CL as CA; an LST on an invasion sets the invasion flag).
        /// </summary>
        public BattleParticipant AddParticipant(Ship ship)
        {
            // Matching compares bp._ship by reference, so a participant read from a file matches
            // only after its PostProcess has found the ship again.
            BattleParticipant bp = FindParticipant(ship);
            if (bp == null)
            {
                bp = new BattleParticipant(ship);
                AddChild(bp);
            }
            // Set even when the participant already existed, so the ship always points at this
            // report's tally.
            ship._battleLink = bp;
            // Every side other than Japan, None included, sets the Allied flag of the pair.
            bool ijn = ship.side == sides.Japan;
            switch (ship.Type)
            {
                case Ship.type.CV:
                case Ship.type.CVL:
                    if (ijn)
                    {
                        bIJNCV = true;
                    }
                    else
                    {
                        bAlliedCV = true;
                    }

                    break;
                case Ship.type.BB:
                case Ship.type.BC:
                    if (ijn)
                    {
                        bIJNBB = true;
                    }
                    else
                    {
                        bAlliedBB = true;
                    }

                    break;
                case Ship.type.CA:
                case Ship.type.CL:
                    if (ijn)
                    {
                        bIJNCA = true;
                    }
                    else
                    {
                        bAlliedCA = true;
                    }

                    break;
                case Ship.type.LST:
                    // An LST on any other mission sets no flag.
                    if (ship.Mission == ShipGroup.MissionType.Invade)
                    {
                        if (ijn)
                        {
                            bIJNInvasion = true;
                        }
                        else
                        {
                            bAlliedInvasion = true;
                        }
                    }
                    break;
            }
            return bp;
        }

        /// <summary>The first participant child tallying the ship, or null.</summary>
        private BattleParticipant FindParticipant(Ship ship)
        {
            foreach (Element e in children)
            {
                BattleParticipant bp = e as BattleParticipant;
                if (bp != null && bp._ship == ship)
                {
                    return bp;
                }
            }
            return null;
        }

        /// <summary>The ships of one side that took part.</summary>
        public IList<Ship> ShipsForSide(sides side)
        {
            SortedShipList ships = new SortedShipList();
            foreach (Element e in children)
            {
                BattleParticipant bp = e as BattleParticipant;
                // Participants whose ship was not found in the OOB are skipped; side is the
                // participant's stored side, not the ship's current one.
                if (bp != null && bp._ship != null && bp.side == side)
                {
                    ships.Add(bp._ship);
                }
            }
            return ships;
        }

        /// <summary>Records the outcome and unlinks the ships from their tallies.</summary>
        public void Finish(sides victor, bool invasionSuccessful)
        {
            _victor = victor;
            _InvasionSuccessful = invasionSuccessful;
            foreach (Element e in children)
            {
                BattleParticipant bp = e as BattleParticipant;
                // Only a link that still points at this tally is cleared, so a ship already linked
                // to another report keeps that link.
                if (bp != null && bp._ship != null && bp._ship._battleLink == bp)
                {
                    bp._ship._battleLink = null;
                }
            }
        }

        private bool[] Flags()
        {
            // Same order as _flagNames; the writers rely on it to pair each value with its name.
            return new bool[] { bIJNCV, bIJNBB, bIJNCA, bAlliedCV, bAlliedBB, bAlliedCA, bIJNInvasion, bAlliedInvasion };
        }

        private void SetFlag(int i, bool v)
        {
            switch (i)
            {
                case 0:
                    bIJNCV = v;
                    break;
                case 1:
                    bIJNBB = v;
                    break;
                case 2:
                    bIJNCA = v;
                    break;
                case 3:
                    bAlliedCV = v;
                    break;
                case 4:
                    bAlliedBB = v;
                    break;
                case 5:
                    bAlliedCA = v;
                    break;
                case 6:
                    bIJNInvasion = v;
                    break;
                case 7:
                    bAlliedInvasion = v;
                    break;
            }
        }

        /// <summary>
        /// Reads location (base name), turn, victor, invasionsuccessful, mission, and the flags
        /// ijncv, ijnbb, ijnca, alliedcv, alliedbb, alliedca, ijninvasion, alliedinvasion.
        /// </summary>
        public override void SetAttribute(string AttrName, string AttrValue)
        {
            base.SetAttribute(AttrName, AttrValue);
            string n = AttrName.ToLowerInvariant();
            switch (n)
            {
                case "location":
                    _locName = AttrValue;
                    break;
                case "turn":
                    _turn = uint.Parse(AttrValue);
                    break;
                case "victor":
                    _victor = (sides)Enum.Parse(typeof(sides), AttrValue, true);
                    break;
                case "invasionsuccessful":
                    _InvasionSuccessful = bool.Parse(AttrValue);
                    break;
                case "mission":
                    _mission = (ShipGroup.MissionType)Enum.Parse(typeof(ShipGroup.MissionType), AttrValue, true);
                    break;
                default:
                    // Attribute names are lowercased first, so "IJNBB" gives "ijnbb", index 1, and
                    // sets bIJNBB; a name not in the list is ignored here beyond what
                    // base.SetAttribute stores.
                    int i = Array.IndexOf(_flagNames, n);
                    if (i >= 0)
                    {
                        SetFlag(i, bool.Parse(AttrValue));
                    }

                    break;
            }
        }

        /// <summary>
        /// Prefers the live Location, so a renamed or resolved base writes its current name;
        /// otherwise the loaded name, which may be null.
        /// </summary>
        private string LocName { get { return _loc != null ? _loc.name : _locName; } }

        protected override void WriteAttributes(XmlWriter writer)
        {
            base.WriteAttributes(writer);
            // A null name is skipped by WriteAttributeNameValue, so the attribute is absent rather
            // than empty.
            WriteAttributeNameValue(writer, "location", LocName);
            WriteAttributeNameValue(writer, "turn", _turn.ToString());
            WriteAttributeNameValue(writer, "victor", _victor.ToString());
            WriteAttributeNameValue(writer, "invasionsuccessful", _InvasionSuccessful.ToString());
            WriteAttributeNameValue(writer, "mission", _mission.ToString());
            bool[] flags = Flags();
            for (int i = 0; i < flags.Length; i++)
            {
                WriteAttributeNameValue(writer, _flagNames[i], flags[i].ToString());
            }
        }

        protected override void WriteAttributes(BinaryWriter writer)
        {
            base.WriteAttributes(writer);
            string locName = LocName;
            // BinaryWriter cannot write a null string, so an unknown base is written as "" and
            // comes back as "" in _locName.
            writer.Write(null != locName ? locName : "");
            writer.Write(_turn);
            // Victor and mission take one byte each, matching the ReadByte casts in
            // ReadAttributes.
            writer.Write((byte)_victor);
            writer.Write(_InvasionSuccessful);
            writer.Write((byte)_mission);
            foreach (bool f in Flags())
            {
                writer.Write(f);
            }
        }

        protected override void ReadAttributes(BinaryReader reader)
        {
            base.ReadAttributes(reader);
            // Must read in exactly the write order: name string, u32 turn, victor byte, bool,
            // mission byte, then the eight flag bools; any mismatch shifts every later field and
            // the children.
            _locName = reader.ReadString();
            _turn = reader.ReadUInt32();
            _victor = (sides)reader.ReadByte();
            _InvasionSuccessful = reader.ReadBoolean();
            _mission = (ShipGroup.MissionType)reader.ReadByte();
            for (int i = 0; i < _flagNames.Length; i++)
            {
                SetFlag(i, reader.ReadBoolean());
            }
        }

        /// <summary>Finds the base by name.</summary>
        public override void PostProcess()
        {
            base.PostProcess();
            GameNode game = GetRootAsGameNode();
            // Skipped when _loc is already set, as for a report made with the Location
            // constructor, or when the tree has no GameNode root or no LocationList.
            if (_loc == null && game != null && game.GetLocationList() != null)
            {
                _loc = game.GetLocationList().GetLocationByName(_locName);
            }
        }
    }
}
