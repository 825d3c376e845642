namespace WPPXNA.Engine
{
    /// <summary>
    /// Victory panel for the calendar: the current month, the last month of the war and the
    /// month from which Japan may win by surviving.
    /// </summary>
    public class DatePanel : VictoryConditionPanel
    {
        public DatePanel(WPP app)
            : base(app)
        {
            _resumeButtonYPos = 300;
        }

        protected override string Summary()
        {
            return "Date: " + gameNode.DateDisplay() + ", turn " + gameNode.turn + " of " + gameNode.MaxTurnNumber;
        }

        protected override string OverviewText()
        {
            string overview = "Each turn is one month of the war. \n ";
            overview += "\nIf Japan has not surrendered by " + gameNode.DateDisplay(gameNode._JapaneseSurvivalVictoryTurn) + ", Japan may win by surviving. \n ";
            if (gameNode.AdjustedIJNSurvivalPct > 0)
            {
                overview += "\nThe chance of a Japanese survival victory is now " + gameNode.AdjustedIJNSurvivalPct + "% a month. \n ";
            }
            overview += "\nIf Japan still holds out in " + gameNode.DateDisplay(gameNode.MaxTurnNumber) + ", Japan wins.";
            return overview;
        }

        public override void Initialize()
        {
            Title = "Date";
            Height = 350;
            base.Initialize();
        }
    }
}
