using System.Collections.Generic;
using WPPXNA.Elements;

namespace WPPXNA.Engine
{
    /// <summary>
    /// Victory panel for the Allied sea lanes: whether they are open or how many months they have
    /// been cut, and which bases cut them.
    /// </summary>
    public class SeaLanesPanel : VictoryConditionPanel
    {
        public SeaLanesPanel(WPP app)
            : base(app)
        {
            _resumeButtonYPos = 300;
        }

        protected override string Summary()
        {
            if (gameNode.AreSeaLanesOpen(false))
            {
                return "The sea lanes are open";
            }
            return string.Format("The sea lanes have been cut for {0} months", gameNode.SeaLanesScore);
        }

        /// <summary>
        /// Names of the locations with a sea lane, joined as "A, B and C".
        /// </summary>
        protected string SeaLaneBaseText()
        {
            List<string> names = new List<string>();
            LocationList ll = gameNode.GetLocationList();
            if (ll != null)
            {
                foreach (Location l in ll)
                {
                    if (l.SeaLane > 0)
                    {
                        names.Add(l.name);
                    }
                }
            }
            return ReportsMenu.JoinNames(names);
        }

        protected override string OverviewText()
        {
            string overview = "The Allied sea lanes run past " + SeaLaneBaseText() + ". \n ";
            overview += "\nWhile Japan holds any of these bases the sea lanes are cut.  Each month they stay cut adds to Japan's chance of a survival victory, and the count starts over when they open. \n ";
            overview += "\nCut sea lanes cost the Allies landing ships: one a month, and three once they have been cut for more than three months.";
            return overview;
        }

        public override void Initialize()
        {
            Title = "Allied Sea Lanes";
            Height = 350;
            base.Initialize();
        }
    }
}
