using WPPXNA.Elements;

namespace WPPXNA.Engine
{
    /// <summary>
    /// Row of the active ships list: the ship with the group it sails in and where that group is.
    /// </summary>
    public class ActiveShipReportEntry : ShipReportEntry
    {
        public ActiveShipReportEntry(WPP app)
            : base(app)
        {
        }

        protected override string StatusText()
        {
            string text = base.StatusText();
            ShipGroup group = _ship.currentGroup;
            if (group != null)
            {
                if (group.IsInPortList())
                {
                    text += group.location != null ? "  in port at " + group.location.name : "  in port";
                }
                else
                {
                    text += "  " + group.name + (group.location != null ? " at " + group.location.name : "");
                }
            }
            return text;
        }
    }
}
