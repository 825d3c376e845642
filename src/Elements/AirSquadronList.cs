using System.Collections.Generic;

namespace WPPXNA.Elements
{
    /// <summary>
    /// The squadrons of a strike sent from host to client in binary. The squadrons read back are
    /// held in their own list, not as children.
    /// </summary>
    public class AirSquadronList : Element
    {
        private List<AirSquadron> _squadrons = new List<AirSquadron>();

        public AirSquadronList()
            : base("AirSquadronList")
        {
        }

        /// <summary>Read-back children go into the list; anything but a squadron is dropped.</summary>
        public override void AddChild(Element child)
        {
            AirSquadron sq = child as AirSquadron;
            if (sq != null)
            {
                _squadrons.Add(sq);
            }
        }
    }
}
