namespace WPPXNA.Engine
{
    /// <summary>
    /// Victory panel for the strategic bombing of Japan: the bombing score against the score
    /// needed, and the bomber bases the Allies hold.
    /// </summary>
    public class B29Panel : VictoryConditionPanel
    {
        /// <summary>B-29s are available from this turn on (the map button says "unavailable" before).</summary>
        const uint FirstB29Turn = 24;

        public B29Panel(WPP app)
            : base(app)
        {
            _resumeButtonYPos = 300;
        }

        protected override string Summary()
        {
            if (gameNode.turn < FirstB29Turn)
            {
                return "B-29s are not available until " + gameNode.DateDisplay(FirstB29Turn);
            }
            return string.Format("Bombing score {0} of {1}, {2} bomber bases held", gameNode.StrategicBombingScore,
                gameNode._BombingScoreNeeded, gameNode.CurrentBomberBases(false));
        }

        protected override string OverviewText()
        {
            string overview = "From " + gameNode.DateDisplay(FirstB29Turn) + " B-29s can bomb Japan from "
                + ReportsMenu.JoinNames(gameNode.LocationNames(l => l.B29Base > 0)) + ". \n ";
            overview += "\nEach bomber base the Allies hold adds one to the bombing score every month.  Japan surrenders when the score reaches " + gameNode._BombingScoreNeeded + ".";
            return overview;
        }

        public override void Initialize()
        {
            Title = "Strategic Bombing";
            Height = 350;
            base.Initialize();
        }
    }
}
