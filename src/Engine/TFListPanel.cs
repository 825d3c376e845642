using System.Collections.Generic;
using System.Text;
using WPPXNA.Disp;
using WPPXNA.Elements;

namespace WPPXNA.Engine
{
    /// <summary>
    /// Pop-up list of ship groups: those at one friendly base, or every task force of the player.
    /// A row sends SelectShipGroup with the group as subject; the list passes it on to its owner.
    /// </summary>
    public class TFListPanel : ListPanel
    {
        /// <summary>The base whose groups are listed, or null when all task forces are listed.</summary>
        public Location _loc;

        protected IList<ShipGroup> _tfList;

        public TFListPanel(WPP app)
            : base(app)
        {
            ButtonWidth = 240;
            ButtonHeight = 56;
            ButtonXMargin = 5;
            // 40 for the title plus 10 rows gives a 600-pixel list.
            MaxVisibleEntries = 10;
            _isStandalone = true;
        }

        /// <summary>The groups to list; setting it rebuilds the rows.</summary>
        public IList<ShipGroup> TFList
        {
            get { return _tfList; }
            set
            {
                _tfList = value;
                RecalcList();
            }
        }

        protected override int NumListItems()
        {
            return (_tfList != null) ? _tfList.Count : 0;
        }

        /// <summary>
        /// Shows the group's name and ship types over its mission. Example: "TF 3  2 CV 1 BB 4 CA"
        /// over "Raid Truk".
        /// </summary>
        protected override void AttachItem(DispButton db, int listIdx)
        {
            ShipGroup sg = _tfList[listIdx];
            db.SubjectElement = sg;
            db.ObjectElement = null;
            db.cmdID = WPP.CommandID.SelectShipGroup;
            db.Font = theApp.SmallFont;
            db.Text = sg.name + "  " + ShipTypeText(sg) + "\n" + (sg.IsInPortList() ? "In port" : sg.MissionText(true));
        }

        /// <summary>Counts by type, for example "2 CV 1 BB 3 CA 1 LST"; "no ships" when empty.</summary>
        public static string ShipTypeText(ShipGroup sg)
        {
            StringBuilder sb = new StringBuilder();
            AppendCount(sb, sg.NumCarriers, "CV");
            AppendCount(sb, sg.NumBB, "BB");
            AppendCount(sb, sg.NumCA, "CA");
            AppendCount(sb, sg.NumLST, "LST");
            AppendCount(sb, sg.NumAK, "AK");
            return (sb.Length > 0) ? sb.ToString() : "no ships";
        }

        static void AppendCount(StringBuilder sb, ushort count, string type)
        {
            if (count > 0)
            {
                if (sb.Length > 0)
                {
                    sb.Append(' ');
                }
                sb.Append(count).Append(' ').Append(type);
            }
        }
    }
}
