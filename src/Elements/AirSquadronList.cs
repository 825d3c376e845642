using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace WPPXNA.Elements
{
    /// <summary>
    /// The squadrons of a strike sent from host to client in binary: a ushort count followed by
    /// each squadron. The squadrons are held in their own list, not as children, so that
    /// building a list on the host does not take them from their bases.
    /// </summary>
    public class AirSquadronList : Element
    {
        private List<AirSquadron> _squadrons = new List<AirSquadron>();

        public AirSquadronList()
            : base("AirSquadronList")
        {
        }

        public AirSquadronList(IEnumerable<AirSquadron> squadrons)
            : this()
        {
            _squadrons.AddRange(squadrons);
        }

        public IList<AirSquadron> Squadrons { get { return _squadrons; } }

        /// <summary>Read-back children go into the list; anything but a squadron is dropped.</summary>
        public override void AddChild(Element child)
        {
            AirSquadron sq = child as AirSquadron;
            if (sq != null)
                _squadrons.Add(sq);
        }

        protected override void WriteChildren(BinaryWriter writer)
        {
            writer.Write((ushort)_squadrons.Count);
            foreach (AirSquadron sq in _squadrons)
                sq.WriteNode(writer);
        }

        protected override void WriteChildren(XmlWriter writer)
        {
            foreach (AirSquadron sq in _squadrons)
                sq.WriteNode(writer);
        }
    }
}
