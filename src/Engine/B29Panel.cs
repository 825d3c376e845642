using System.Collections.Generic;
using WPPXNA.Elements;

namespace WPPXNA.Engine
{
    /// <summary>
    /// Victory panel for the strategic bombing of Japan: the bombing score against the score
    /// needed, and the bomber bases the Allies hold.
    /// </summary>
    public class B29Panel : VictoryConditionPanel
    {
        public B29Panel(WPP app)
            : base(app)
        {
            _resumeButtonYPos = 300;
        }

        protected override string Summary()
        {
            if (gameNode.turn < GameNode.FirstB29Turn)
            {
                return "B-29s are not available until " + gameNode.DateDisplay(GameNode.FirstB29Turn);
            }
            return string.Format("Bombing score {0} of {1}, {2} bomber bases held", gameNode.StrategicBombingScore,
                gameNode._BombingScoreNeeded, gameNode.CurrentBomberBases(false));
        }

        protected override string OverviewText()
        {
            string overview = "From " + gameNode.DateDisplay(GameNode.FirstB29Turn) + " B-29s can bomb Japan from "
                + ReportsMenu.JoinNames(B29BaseNames()) + ". \n ";
            overview += "\nEach bomber base the Allies hold adds one to the bombing score every month.  Japan surrenders when the score reaches " + gameNode._BombingScoreNeeded + ".";
            return overview;
        }

        /// <summary>Names of the bases B-29s can bomb Japan from, in the order of the location list.</summary>
        private List<string> B29BaseNames()
        {
            List<string> names = new List<string>();
            LocationList ll = gameNode.GetLocationList();
            if (null != ll)
            {
                foreach (Location l in ll)
                {
                    if (l.B29Base > 0)
                    {
                        names.Add(l.name);
                    }
                }
            }

            return names;
        }

        public override void Initialize()
        {
            Title = "Strategic Bombing";
            Height = 350;
            base.Initialize();
        }
    }
}
