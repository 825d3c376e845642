/*
 * Describes a naval gun type by rate of fire, damage per shell and penetration at three ranges,
 * and finds guns by name anywhere in the element tree. Ship.PostProcess resolves its main and
 * secondary gun names through Find. When Find returns null, Ship's gun properties fall back to
 * NoGun. The gun's stats are loaded from XML attributes through SetAttribute and saved back as
 * text with the same keys. A binary form stores the same fields in a fixed order that
 * ReadAttributes reads back.
 */
using System.IO;
using System.Xml;
using System.Globalization;

namespace WPPXNA.Elements
{
    /// <summary>
    /// A naval gun type, found by name by the ships that mount it. Each gun fires 10 × ROF shells
    /// a round; Damage of 5 or more counts as a heavy shell. Penetration (inches, like
    /// Ship.BeltArmor) is given for 5000, 15000 and 25000 yards.
    /// </summary>
    public class NavalGun : Element
    {
        /// <summary>Stands in for a missing gun: it fires nothing.</summary>
        public static readonly NavalGun NoGun = new NavalGun();

        public uint ROF;
        public uint Damage;
        public double PenAt5k;
        public double PenAt15k;
        public double PenAt25k;

        public NavalGun()
            : base("navalgun")
        {
        }

        /// <summary>The NavalGun called gunName anywhere under root, or null.</summary>
        public static NavalGun Find(Element root, string gunName)
        {
            // A null root or an empty name gives null without walking the tree, which is the case
            // for a ship with no gun name.
            if (root == null || string.IsNullOrEmpty(gunName))
            {
                return null;
            }

            // Depth-first: each child is tested before its own subtree, so with repeated names the
            // first match in document order wins.
            foreach (Element e in root.children)
            {
                NavalGun g = e as NavalGun;
                if (g != null && ciCompare.Compare(g.name, gunName) == 0)
                {
                    return g;
                }

                g = Find(e, gunName);
                if (g != null)
                {
                    return g;
                }
            }
            return null;
        }

        /// <summary>Reads name (Element), rof, damage, penat5k, penat15k, penat25k.</summary>
        public override void SetAttribute(string AttrName, string AttrValue)
        {
            // The base class handles the shared attributes, and lowercasing the key makes "ROF"
            // and "rof" equivalent.
            base.SetAttribute(AttrName, AttrValue);
            switch (AttrName.ToLowerInvariant())
            {
                case "rof":
                    ROF = uint.Parse(AttrValue);
                    break;
                case "damage":
                    Damage = uint.Parse(AttrValue);
                    break;
                case "penat5k":
                    // The invariant culture makes "1.5" parse the same on any locale, matching the
                    // format WriteAttributes uses.
                    PenAt5k = double.Parse(AttrValue, CultureInfo.InvariantCulture);
                    break;
                case "penat15k":
                    PenAt15k = double.Parse(AttrValue, CultureInfo.InvariantCulture);
                    break;
                case "penat25k":
                    PenAt25k = double.Parse(AttrValue, CultureInfo.InvariantCulture);
                    break;
            }
        }

        protected override void WriteAttributes(XmlWriter writer)
        {
            base.WriteAttributes(writer);
            WriteAttributeNameValue(writer, "rof", ROF.ToString());
            WriteAttributeNameValue(writer, "damage", Damage.ToString());
            WriteAttributeNameValue(writer, "penat5k", PenAt5k.ToString(CultureInfo.InvariantCulture));
            WriteAttributeNameValue(writer, "penat15k", PenAt15k.ToString(CultureInfo.InvariantCulture));
            WriteAttributeNameValue(writer, "penat25k", PenAt25k.ToString(CultureInfo.InvariantCulture));
        }

        protected override void WriteAttributes(BinaryWriter writer)
        {
            base.WriteAttributes(writer);
            // The order of the fields (two uints, then three doubles) must match ReadAttributes
            // exactly, or every later field is misread.
            writer.Write(ROF);
            writer.Write(Damage);
            writer.Write(PenAt5k);
            writer.Write(PenAt15k);
            writer.Write(PenAt25k);
        }

        protected override void ReadAttributes(BinaryReader reader)
        {
            base.ReadAttributes(reader);
            ROF = reader.ReadUInt32();
            Damage = reader.ReadUInt32();
            PenAt5k = reader.ReadDouble();
            PenAt15k = reader.ReadDouble();
            PenAt25k = reader.ReadDouble();
        }
    }
}
