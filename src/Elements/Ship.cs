using System;
using System.IO;
using System.Xml;
using Microsoft.Xna.Framework;

namespace WPPXNA.Elements
{
    /// <summary>
    /// One warship, transport or cargo ship. Ships are children of their side's OOB; their group
    /// (port, task force or reinforcement list) is only tracked through currentGroup. Damage is
    /// counted in points against a capacity (by default tonnage / 60); speed and guns fall off
    /// with damage, and the ship sinks when the damage reaches the capacity.
    /// </summary>
    public class Ship : Element
    {
        /// <summary>
        /// Ship types, heaviest first: ShipGroup and SortedShipList keep ships in this order.
        /// </summary>
        public enum type { CV, CVL, BB, BC, CA, CL, LST, AK };

        // tonnage, knots, belt armor (inches), carrier aircraft capacity; used when the scenario gives none
        private static readonly uint[] _defTonnage = { 25000, 12000, 35000, 30000, 11000, 8000, 4000, 7000 };
        private static readonly uint[] _defSpeed = { 32, 30, 25, 30, 33, 33, 12, 12 };
        private static readonly double[] _defArmor = { 4, 2, 13, 8, 4, 3, 0, 0 };
        private static readonly uint[] _defMaxAircraft = { 80, 30, 0, 0, 0, 0, 0, 0 };
        private static readonly double[] _aiValue = { 6, 3, 4, 3, 2, 1, 0.5, 0.25 };

        private type _type;
        private uint _tonnage;
        private uint _maxSpeed;
        private uint _capacity;
        private uint _maxAircraft;
        private double _armor = -1;
        private uint _damage;
        private uint _pendingDamage;
        private string _mainGunName;
        private string _secGunName;
        private NavalGun _mainGun;
        private NavalGun _secGun;

        /// <summary>Name of the port the ship arrives at (reinforcements) or sits in.</summary>
        public string locName;
        /// <summary>Turn the ship enters play.</summary>
        public uint Arrives;
        /// <summary>The port list, task force or reinforcement list holding the ship; kept by ShipGroup.</summary>
        public ShipGroup currentGroup;
        public uint NumMainGuns;
        public uint NumSecGuns;
        public uint NumFighters;
        public uint NumDiveBombers;
        public uint NumTorpBombers;
        /// <summary>Troops carried by an LST; a full LST carries 100.</summary>
        public uint TroopStrength;
        /// <summary>0..1; scales hit chance and troops landed.</summary>
        public double CombatEfficiency = 1.0;
        public uint ShellHits;
        public uint TorpedoHits;
        public uint BombHits;
        public bool ShowDamageRecap;
        /// <summary>The button showing this ship, or null while it is off screen; set by the ship grids.</summary>
        public WPPXNA.Engine.ShipButton DisplayButton;
        /// <summary>The ship's tally in the battle being fought, or null.</summary>
        public BattleParticipant _battleLink;
        public uint _battleStars;
        public bool _battleStarAwardedThisTurn;
        /// <summary>0 until the sinking is recorded.</summary>
        public uint TurnSunk;
        /// <summary>0 while the ship is in the theater.</summary>
        public uint TurnWithdrawnFromTheater;

        public Ship()
            : base("ship")
        {
        }

        #region type, values

        public type Type
        {
            get { return _type; }
            set
            {
                _type = value;
                if (_type == type.LST && TroopStrength == 0)
                {
                    TroopStrength = 100;
                }
            }
        }

        public bool IsCarrier { get { return _type == type.CV || _type == type.CVL; } }

        /// <summary>Battleships, battlecruisers and cruisers form the line of battle.</summary>
        public bool IsLineOfBattleType { get { return _type >= type.BB && _type <= type.CL; } }

        /// <summary>Tonnage; the type's default when the scenario gives none.</summary>
        public uint Tonnage { get { return _tonnage > 0 ? _tonnage : _defTonnage[(int)_type]; } }
        /// <summary>Top speed in knots; the type's default when the scenario gives none.</summary>
        public uint MaxSpeed { get { return _maxSpeed > 0 ? _maxSpeed : _defSpeed[(int)_type]; } }
        public double BeltArmor { get { return _armor >= 0 ? _armor : _defArmor[(int)_type]; } }
        /// <summary>Aircraft capacity; the type's default when the scenario gives none.</summary>
        public uint MaxAircraft { get { return _maxAircraft > 0 ? _maxAircraft : _defMaxAircraft[(int)_type]; } }

        /// <summary>Damage points that sink the ship.</summary>
        public uint DamageCapacity { get { return _capacity > 0 ? _capacity : Math.Max(10, Tonnage / 60); } }

        /// <summary>Applied damage points.</summary>
        public uint Damage { get { return _damage; } }

        /// <summary>The main gun, or the no-gun placeholder so that ships without guns fire nothing.</summary>
        public NavalGun MainGunType
        {
            get
            {
                if (null != _mainGun)
                {
                    return _mainGun;
                }
                return NavalGun.NoGun;
            }
        }

        /// <summary>The secondary gun, or the no-gun placeholder.</summary>
        public NavalGun SecGunType
        {
            get
            {
                if (null != _secGun)
                {
                    return _secGun;
                }
                return NavalGun.NoGun;
            }
        }

        /// <summary>Main guns still working: damage knocks them out in proportion.</summary>
        public uint FunctionalMainGuns { get { return (uint)Math.Round(NumMainGuns * (1 - DamagePct)); } }
        /// <summary>Secondary guns still working after damage.</summary>
        public uint FunctionalSecGuns { get { return (uint)Math.Round(NumSecGuns * (1 - DamagePct)); } }

        /// <summary>Top speed after damage: it falls to half at full damage.</summary>
        public uint FunctionalSpeed { get { return IsSunk ? 0 : (uint)Math.Round(MaxSpeed * (1 - DamagePct / 2)); } }

        /// <summary>Weight in the random surface target pick: one per thousand tons, plus one; 0 once sunk.</summary>
        public uint SurfaceTargetWeight { get { return IsSunk ? 0 : Tonnage / 1000 + 1; } }

        /// <summary>Undamaged gun power: shells per round times damage per shell.</summary>
        public double SurfaceCombatValue
        {
            get
            {
                return NumMainGuns * MainGunType.ROF * MainGunType.Damage + NumSecGuns * SecGunType.ROF * SecGunType.Damage;
            }
        }

        /// <summary>Launchable aircraft scaled by combat efficiency.</summary>
        public double AirCombatValue { get { return FunctionalAircraft * CombatEfficiency; } }

        /// <summary>Strength for the AI by type (CV 6 … AK 0.25); two points make one ship equivalent.</summary>
        public double AIValue { get { return _aiValue[(int)_type]; } }

        #endregion

        #region place

        /// <summary>The mission of the group holding the ship.</summary>
        public ShipGroup.MissionType Mission
        {
            get { return currentGroup != null ? currentGroup.Mission : ShipGroup.MissionType.None; }
        }

        public bool IsInPort { get { return currentGroup != null && currentGroup.IsInPortList(); } }

        public bool IsWithdrawn { get { return TurnWithdrawnFromTheater != 0; } }

        /// <summary>Arrived, afloat and not withdrawn.</summary>
        public bool IsInPlay(uint turn)
        {
            return Arrives <= turn && !IsSunk && !IsWithdrawn;
        }

        /// <summary>Where bombers aim: the button's position, or the origin while off screen.</summary>
        public Point _ScreenPos { get { return DisplayButton != null ? DisplayButton.ScreenPos : Point.Zero; } }

        /// <summary>
        /// Gives an unnamed ship (new AKs and emergency LSTs) the name "type n", with n the lowest
        /// number no other ship of its OOB uses.
        /// </summary>
        public void FinalizeName()
        {
            if (!string.IsNullOrEmpty(name))
            {
                return;
            }

            for (int n = 1; ; n++)
            {
                string candidate = _type + " " + n;
                if (Parent == null || !IsShipNameTaken(candidate))
                {
                    name = candidate;
                    return;
                }
            }
        }

        /// <summary>True when a ship among the parent's children has the name.</summary>
        private bool IsShipNameTaken(string shipName)
        {
            foreach (Element e in Parent.children)
            {
                if (e is Ship && e.name == shipName)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region damage

        /// <summary>Applied damage as a fraction of the capacity, 0..1.</summary>
        public double DamagePct { get { return Math.Min(1.0, (double)_damage / DamageCapacity); } }

        public bool IsSunk { get { return _damage >= DamageCapacity; } }

        /// <summary>Sunk, or doomed by damage still pending.</summary>
        public bool WillBeSunk { get { return _damage + _pendingDamage >= DamageCapacity; } }

        /// <summary>Afloat but damaged by half or more: such ships leave their task force for port.</summary>
        public bool IsCrippled { get { return !IsSunk && DamagePct >= 0.5; } }

        /// <summary>Damage taken at once (air attacks); it stops at the capacity.</summary>
        public void ApplyDamage(uint damage)
        {
            _damage = (uint)Math.Min((ulong)DamageCapacity, (ulong)_damage + damage);
            if (IsSunk)
            {
                SinkAircraft();
                // A sunk ship counts toward nothing, so the counts of its group follow.
                if (null != currentGroup)
                {
                    currentGroup.CalcNumShipTypes();
                }
            }
        }

        /// <summary>Surface damage, held until ApplyAllPendingDamage at the end of the round.</summary>
        public void AddPendingDamage(uint damage)
        {
            _pendingDamage += damage;
        }

        /// <summary>Applies the damage held back during the round.</summary>
        public void ApplyAllPendingDamage()
        {
            uint pending = _pendingDamage;
            _pendingDamage = 0;
            ApplyDamage(pending);
        }

        /// <summary>Clears the hit counts of a battle.</summary>
        public void ResetHits()
        {
            ShellHits = 0;
            TorpedoHits = 0;
            BombHits = 0;
        }

        /// <summary>
        /// A month in a port of the given size (0..100): repairs up to half the capacity at a
        /// size of 100, sets combat efficiency to 0.5 + size / 200 (bigger bases, higher CE) and
        /// reloads an LST's troops.
        /// </summary>
        public void Repair(uint portValue)
        {
            if (IsSunk)
            {
                return;
            }

            _damage -= Math.Min(_damage, DamageCapacity * portValue / 200);
            CombatEfficiency = Math.Min(1.0, 0.5 + portValue / 200.0);
            if (_type == type.LST)
            {
                TroopStrength = 100;
            }
        }

        private void SinkAircraft()
        {
            NumFighters = 0;
            NumDiveBombers = 0;
            NumTorpBombers = 0;
        }

        #endregion

        #region aircraft

        /// <summary>A carrier afloat and damaged less than half can operate aircraft.</summary>
        public bool IsFunctionalCarrier { get { return IsCarrier && !IsSunk && DamagePct < 0.5; } }

        public uint NumAircraft { get { return NumFighters + NumDiveBombers + NumTorpBombers; } }
        public uint NumFunctionalFighters { get { return IsFunctionalCarrier ? NumFighters : 0; } }
        public uint NumFunctionalDiveBombers { get { return IsFunctionalCarrier ? NumDiveBombers : 0; } }
        public uint NumFunctionalTorpBombers { get { return IsFunctionalCarrier ? NumTorpBombers : 0; } }
        public uint FunctionalAircraft { get { return NumFunctionalFighters + NumFunctionalDiveBombers + NumFunctionalTorpBombers; } }

        #endregion

        #region persistence

        /// <summary>
        /// Reads name, side, nationality (Element), type, arrives, port, tonnage, speed, armor,
        /// capacity, maingun, mainguns, secgun, secguns, fighters, divebombers, torpbombers,
        /// maxaircraft, troops, ce, and the saved state damage, turnsunk, withdrawn, stars, starawarded.
        /// </summary>
        public override void SetAttribute(string AttrName, string AttrValue)
        {
            base.SetAttribute(AttrName, AttrValue);
            string n = AttrName.ToLowerInvariant();
            switch (n)
            {
                case "type":
                    Type = (type)Enum.Parse(typeof(type), AttrValue, true);
                    break;
                case "port":
                    locName = AttrValue;
                    break;
                case "maingun":
                    _mainGunName = AttrValue;
                    break;
                case "secgun":
                    _secGunName = AttrValue;
                    break;
                case "armor":
                    _armor = double.Parse(AttrValue, System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case "ce":
                    CombatEfficiency = double.Parse(AttrValue, System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case "starawarded":
                    _battleStarAwardedThisTurn = bool.Parse(AttrValue);
                    break;
                case "arrives":
                case "tonnage":
                case "speed":
                case "capacity":
                case "mainguns":
                case "secguns":
                case "fighters":
                case "divebombers":
                case "torpbombers":
                case "maxaircraft":
                case "troops":
                case "damage":
                case "turnsunk":
                case "withdrawn":
                case "stars":
                    SetNumber(n, uint.Parse(AttrValue));
                    break;
            }
        }

        private void SetNumber(string n, uint v)
        {
            switch (n)
            {
                case "arrives":
                    Arrives = v;
                    break;
                case "tonnage":
                    _tonnage = v;
                    break;
                case "speed":
                    _maxSpeed = v;
                    break;
                case "capacity":
                    _capacity = v;
                    break;
                case "mainguns":
                    NumMainGuns = v;
                    break;
                case "secguns":
                    NumSecGuns = v;
                    break;
                case "fighters":
                    NumFighters = v;
                    break;
                case "divebombers":
                    NumDiveBombers = v;
                    break;
                case "torpbombers":
                    NumTorpBombers = v;
                    break;
                case "maxaircraft":
                    _maxAircraft = v;
                    break;
                case "troops":
                    TroopStrength = v;
                    break;
                case "damage":
                    _damage = v;
                    break;
                case "turnsunk":
                    TurnSunk = v;
                    break;
                case "withdrawn":
                    TurnWithdrawnFromTheater = v;
                    break;
                case "stars":
                    _battleStars = v;
                    break;
            }
        }

        /// <summary>The port the ship is in now, else the one it was given.</summary>
        private string CurrentPortName
        {
            get { return currentGroup != null && currentGroup.location != null ? currentGroup.location.name : locName; }
        }

        protected override void WriteAttributes(XmlWriter writer)
        {
            base.WriteAttributes(writer);
            WriteAttributeNameValue(writer, "type", _type.ToString());
            WriteAttributeNameValue(writer, "port", CurrentPortName);
            WriteAttributeNameValue(writer, "maingun", _mainGunName);
            WriteAttributeNameValue(writer, "secgun", _secGunName);
            WriteAttributeNameValue(writer, "armor", _armor.ToString(System.Globalization.CultureInfo.InvariantCulture));
            WriteAttributeNameValue(writer, "ce", CombatEfficiency.ToString(System.Globalization.CultureInfo.InvariantCulture));
            WriteAttributeNameValue(writer, "starawarded", _battleStarAwardedThisTurn.ToString());
            uint[] v = Numbers();
            for (int i = 0; i < _numberNames.Length; i++)
            {
                WriteAttributeNameValue(writer, _numberNames[i], v[i].ToString());
            }
        }

        private static readonly string[] _numberNames = { "arrives", "tonnage", "speed", "capacity", "mainguns", "secguns",
            "fighters", "divebombers", "torpbombers", "maxaircraft", "troops", "damage", "turnsunk", "withdrawn", "stars" };

        private uint[] Numbers()
        {
            return new uint[] { Arrives, _tonnage, _maxSpeed, _capacity, NumMainGuns, NumSecGuns, NumFighters, NumDiveBombers,
                NumTorpBombers, _maxAircraft, TroopStrength, _damage, TurnSunk, TurnWithdrawnFromTheater, _battleStars };
        }

        protected override void WriteAttributes(BinaryWriter writer)
        {
            base.WriteAttributes(writer);
            writer.Write((byte)_type);
            string portName = CurrentPortName;
            writer.Write(null != portName ? portName : "");
            writer.Write(null != _mainGunName ? _mainGunName : "");
            writer.Write(null != _secGunName ? _secGunName : "");
            writer.Write(_armor);
            writer.Write(CombatEfficiency);
            writer.Write(_battleStarAwardedThisTurn);
            writer.Write(_pendingDamage);
            foreach (uint v in Numbers())
            {
                writer.Write(v);
            }
        }

        protected override void ReadAttributes(BinaryReader reader)
        {
            base.ReadAttributes(reader);
            _type = (type)reader.ReadByte();
            locName = NullIfEmpty(reader.ReadString());
            _mainGunName = NullIfEmpty(reader.ReadString());
            _secGunName = NullIfEmpty(reader.ReadString());
            _armor = reader.ReadDouble();
            CombatEfficiency = reader.ReadDouble();
            _battleStarAwardedThisTurn = reader.ReadBoolean();
            _pendingDamage = reader.ReadUInt32();
            foreach (string n in _numberNames)
            {
                SetNumber(n, reader.ReadUInt32());
            }
        }

        private static string NullIfEmpty(string s)
        {
            return s.Length > 0 ? s : null;
        }

        /// <summary>
        /// Finds the guns by name among the NavalGun elements of the game, and takes the side
        /// from the OOB (or from the nationality) when none was given.
        /// </summary>
        public override void PostProcess()
        {
            base.PostProcess();
            GameNode root = GetRootAsGameNode();
            _mainGun = NavalGun.Find(root, _mainGunName);
            _secGun = NavalGun.Find(root, _secGunName);
            if (_side == sides.None)
            {
                _side = Parent != null && Parent._side != sides.None ? Parent._side
                    : (_nationality == nationality.IJN ? sides.Japan : sides.Allies);
            }
        }

        /// <summary>Leaves the group the ship is in.</summary>
        public override void DisconnectFromTree()
        {
            base.DisconnectFromTree();
            if (currentGroup != null)
            {
                ((System.Collections.Generic.IList<Ship>)currentGroup).Remove(this);
            }
        }

        #endregion
    }
}
