namespace WPPXNA.Elements
{
    /// <summary>
    /// The squadrons of a strike sent from host to client in binary. The squadrons read back are
    /// not kept as children.
    /// </summary>
    public class AirSquadronList : Element
    {
        public AirSquadronList()
            : base("AirSquadronList")
        {
        }

        /// <summary>Read-back children are dropped: the list keeps none.</summary>
        public override void AddChild(Element child)
        {
        }
    }
}
