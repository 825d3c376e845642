using System.IO;
using System.Xml;

namespace WPPXNA.Elements
{
    /// <summary>
    /// One ship's tally in a battle report: the hits it took, by kind. The ship is kept by name
    /// and side (Element name and side) and found again in its OOB by PostProcess.
    /// </summary>
    public class BattleParticipant : Element
    {
        public int _numBombHits;
        public int _numTorpHits;
        public int _HeavyShellHits;
        public int _MediumShellHits;
        /// <summary>The ship, or null when it is no longer in its OOB.</summary>
        public Ship _ship;

        public BattleParticipant()
            : base("BattleParticipant")
        {
        }

        public BattleParticipant(Ship ship)
            : this()
        {
            _ship = ship;
            name = ship.name;
            _side = ship.side;
            _nationality = ship._nationality;
        }

        /// <summary>Reads name, side (Element), bombhits, torphits, heavyshellhits, mediumshellhits.</summary>
        public override void SetAttribute(string AttrName, string AttrValue)
        {
            base.SetAttribute(AttrName, AttrValue);
            switch (AttrName.ToLowerInvariant())
            {
                case "bombhits":
                    _numBombHits = int.Parse(AttrValue);
                    break;
                case "torphits":
                    _numTorpHits = int.Parse(AttrValue);
                    break;
                case "heavyshellhits":
                    _HeavyShellHits = int.Parse(AttrValue);
                    break;
                case "mediumshellhits":
                    _MediumShellHits = int.Parse(AttrValue);
                    break;
            }
        }

        protected override void WriteAttributes(XmlWriter writer)
        {
            base.WriteAttributes(writer);
            WriteAttributeNameValue(writer, "bombhits", _numBombHits.ToString());
            WriteAttributeNameValue(writer, "torphits", _numTorpHits.ToString());
            WriteAttributeNameValue(writer, "heavyshellhits", _HeavyShellHits.ToString());
            WriteAttributeNameValue(writer, "mediumshellhits", _MediumShellHits.ToString());
        }

        protected override void WriteAttributes(BinaryWriter writer)
        {
            base.WriteAttributes(writer);
            writer.Write(_numBombHits);
            writer.Write(_numTorpHits);
            writer.Write(_HeavyShellHits);
            writer.Write(_MediumShellHits);
        }

        protected override void ReadAttributes(BinaryReader reader)
        {
            base.ReadAttributes(reader);
            _numBombHits = reader.ReadInt32();
            _numTorpHits = reader.ReadInt32();
            _HeavyShellHits = reader.ReadInt32();
            _MediumShellHits = reader.ReadInt32();
        }

        /// <summary>Finds the ship by name in the OOB of its side.</summary>
        public override void PostProcess()
        {
            base.PostProcess();
            GameNode game = GetRootAsGameNode();
            OOB oob = game != null ? game.GetOOB(_side) : null;
            if (oob != null)
            {
                _ship = FindShipByName(oob);
            }
        }

        /// <summary>The first ship among the OOB's children with this participant's name, or null.</summary>
        private Ship FindShipByName(OOB oob)
        {
            foreach (Element e in oob.children)
            {
                if (e is Ship && e.name == name)
                {
                    return (Ship)e;
                }
            }
            return null;
        }
    }
}
