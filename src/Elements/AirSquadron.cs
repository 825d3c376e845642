using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using WPPXNA.Engine;

namespace WPPXNA.Elements
{
    /// <summary>
    /// A squadron of one aircraft model: land-based squadrons come from the scenario, carrier
    /// squadrons are pooled from the carriers for each air strike. Kill chance in a dogfight is
    /// attack ÷ the enemy's defense; base flak divides by defense too. Losses are collected in
    /// PendingLosses and applied by TakeLosses.
    /// </summary>
    public class AirSquadron : Element
    {
        public enum type { LandFighter, CarrierFighter, DiveBomber, TorpedoBomber, LevelBomber };

        /// <summary>Aircraft model: attack, defense, range (nm).</summary>
        private static readonly Dictionary<string, uint[]> _models = MakeModels();

        public type _type;
        public uint _numPlanes;
        /// <summary>Planes that fly the strike after dropouts.</summary>
        public uint _numAttacking;
        public uint PendingLosses;
        public uint _attack;
        public uint _defense;
        public uint _maxRange;
        /// <summary>Distance to the target of the current strike; 0 for squadrons kept at base.</summary>
        public uint _strikeRange;
        public double _CombatEfficiency = 1.0;
        /// <summary>Aircraft model name.</summary>
        public string _Name;
        public string _Image = "Content\\Aircraft\\Zero";
        public bool IsLandBased = true;
        public AircraftButton _display;
        public AircraftGrid _airGrid;
        public AircraftGrid.type _gridAssignment;
        /// <summary>Losses taken by the last TakeLosses.</summary>
        protected uint _lastLosses;

        public AirSquadron()
            : base("airsquadron")
        {
        }

        /// <summary>
        /// A carrier squadron pooled at runtime: the model follows nationality, type and turn
        /// (turn 1 is December 1941), and the ID is taken from the game.
        /// </summary>
        public AirSquadron(GameNode gn, sides side, nationality nat, uint turn, type t, uint numPlanes)
            : this()
        {
            _side = side;
            _nationality = nat;
            _type = t;
            _numPlanes = _numAttacking = numPlanes;
            IsLandBased = t == type.LandFighter || t == type.LevelBomber;
            SetModel(ModelFor(side, t, turn));
            ID = gn.NextElementID();
        }

        /// <summary>The aircraft models by name (case-insensitive): attack, defense, range (nm).</summary>
        private static Dictionary<string, uint[]> MakeModels()
        {
            Dictionary<string, uint[]> models = new Dictionary<string, uint[]>(StringComparer.OrdinalIgnoreCase);
            models.Add("Zero", new uint[] { 16, 45, 300 });
            models.Add("Wildcat", new uint[] { 14, 55, 175 });
            models.Add("Hellcat", new uint[] { 20, 60, 225 });
            models.Add("P-40", new uint[] { 12, 50, 175 });
            models.Add("P-38", new uint[] { 18, 55, 350 });
            models.Add("Val", new uint[] { 3, 45, 225 });
            models.Add("Judy", new uint[] { 3, 45, 300 });
            models.Add("Kate", new uint[] { 2, 40, 250 });
            models.Add("Jill", new uint[] { 3, 45, 300 });
            models.Add("Betty", new uint[] { 4, 45, 600 });
            models.Add("Dauntless", new uint[] { 4, 55, 225 });
            models.Add("Helldiver", new uint[] { 4, 60, 250 });
            models.Add("Devastator", new uint[] { 2, 40, 150 });
            models.Add("Avenger", new uint[] { 4, 60, 250 });
            models.Add("B-17", new uint[] { 8, 90, 800 });
            return models;
        }

        private static string ModelFor(sides side, type t, uint turn)
        {
            if (side == sides.Japan)
            {
                switch (t)
                {
                    case type.DiveBomber:
                        return turn < 30 ? "Val" : "Judy";
                    case type.TorpedoBomber:
                        return turn < 30 ? "Kate" : "Jill";
                    case type.LevelBomber:
                        return "Betty";
                    default:
                        return "Zero";
                }
            }

            switch (t)
            {
                case type.LandFighter:
                    return turn < 13 ? "P-40" : "P-38";
                case type.CarrierFighter:
                    return turn < 22 ? "Wildcat" : "Hellcat";
                case type.DiveBomber:
                    return turn < 24 ? "Dauntless" : "Helldiver";
                case type.TorpedoBomber:
                    return turn < 7 ? "Devastator" : "Avenger";
                default:
                    return "B-17";
            }
        }

        private void SetModel(string model)
        {
            _Name = model;
            uint[] v;
            if (_models.TryGetValue(model, out v))
            {
                _attack = v[0];
                _defense = v[1];
                _maxRange = v[2];
            }
        }

        public bool IsFighter { get { return _type == type.LandFighter || _type == type.CarrierFighter; } }

        /// <summary>Planes that fight: the strike's attackers on a strike, else all planes. Pending losses are not taken off.</summary>
        public uint NumEffectivePlanes { get { return _strikeRange > 0 ? Math.Min(_numAttacking, _numPlanes) : _numPlanes; } }

        /// <summary>Planes shown: those not yet lost.</summary>
        public uint NumDisplayPlanes { get { return _numPlanes - Math.Min(PendingLosses, _numPlanes); } }

        /// <summary>
        /// Planes that fail to reach the target drop out: the share that attacks is the combat
        /// efficiency, less up to a quarter at the squadron's full range.
        /// </summary>
        public void CalcDropOut()
        {
            double rangeFactor = _maxRange > 0 ? Math.Min(1.0, (double)_strikeRange / _maxRange) : 0;
            _numAttacking = (uint)Math.Round(_numPlanes * Math.Min(1.0, _CombatEfficiency) * (1 - 0.25 * rangeFactor));
        }

        /// <summary>Applies PendingLosses, no more than the planes left, and clears them.</summary>
        public void TakeLosses()
        {
            _lastLosses = Math.Min(PendingLosses, _numPlanes);
            _numPlanes -= _lastLosses;
            _numAttacking -= Math.Min(_lastLosses, _numAttacking);
            PendingLosses = 0;
        }

        /// <summary>
        /// Reads name, side, nationality (Element), type, planes, aircraft (model; sets attack,
        /// defense and range), attack, defense, range, image, ce, landbased.
        /// </summary>
        public override void SetAttribute(string AttrName, string AttrValue)
        {
            base.SetAttribute(AttrName, AttrValue);
            switch (AttrName.ToLowerInvariant())
            {
                case "type":
                    _type = (type)Enum.Parse(typeof(type), AttrValue, true);
                    break;
                case "planes":
                    _numPlanes = _numAttacking = uint.Parse(AttrValue);
                    break;
                case "aircraft":
                    SetModel(AttrValue);
                    break;
                case "attack":
                    _attack = uint.Parse(AttrValue);
                    break;
                case "defense":
                    _defense = uint.Parse(AttrValue);
                    break;
                case "range":
                    _maxRange = uint.Parse(AttrValue);
                    break;
                case "image":
                    _Image = AttrValue;
                    break;
                case "ce":
                    _CombatEfficiency = double.Parse(AttrValue, CultureInfo.InvariantCulture);
                    break;
                case "landbased":
                    IsLandBased = bool.Parse(AttrValue);
                    break;
            }
        }

        protected override void WriteAttributes(XmlWriter writer)
        {
            base.WriteAttributes(writer);
            WriteAttributeNameValue(writer, "type", _type.ToString());
            WriteAttributeNameValue(writer, "planes", _numPlanes.ToString());
            WriteAttributeNameValue(writer, "aircraft", _Name);
            WriteAttributeNameValue(writer, "attack", _attack.ToString());
            WriteAttributeNameValue(writer, "defense", _defense.ToString());
            WriteAttributeNameValue(writer, "range", _maxRange.ToString());
            WriteAttributeNameValue(writer, "image", _Image);
            WriteAttributeNameValue(writer, "ce", _CombatEfficiency.ToString(CultureInfo.InvariantCulture));
            WriteAttributeNameValue(writer, "landbased", IsLandBased.ToString());
        }

        protected override void WriteAttributes(BinaryWriter writer)
        {
            base.WriteAttributes(writer);
            writer.Write((byte)_type);
            writer.Write(_numPlanes);
            writer.Write(_numAttacking);
            writer.Write(PendingLosses);
            writer.Write(_attack);
            writer.Write(_defense);
            writer.Write(_maxRange);
            writer.Write(_strikeRange);
            writer.Write(_CombatEfficiency);
            writer.Write(null != _Name ? _Name : "");
            writer.Write(null != _Image ? _Image : "");
            writer.Write(IsLandBased);
            writer.Write((byte)_gridAssignment);
        }

        protected override void ReadAttributes(BinaryReader reader)
        {
            base.ReadAttributes(reader);
            _type = (type)reader.ReadByte();
            _numPlanes = reader.ReadUInt32();
            _numAttacking = reader.ReadUInt32();
            PendingLosses = reader.ReadUInt32();
            _attack = reader.ReadUInt32();
            _defense = reader.ReadUInt32();
            _maxRange = reader.ReadUInt32();
            _strikeRange = reader.ReadUInt32();
            _CombatEfficiency = reader.ReadDouble();
            _Name = reader.ReadString();
            _Image = reader.ReadString();
            IsLandBased = reader.ReadBoolean();
            _gridAssignment = (AircraftGrid.type)reader.ReadByte();
        }
    }
}
