using WPPXNA.Elements;

namespace WPPXNA.Engine
{
    /// <summary>
    /// End-of-game panel: the winner in the summary slot and the game's victory summary below it.
    /// </summary>
    public class VictoryPanel : VictoryConditionPanel
    {
        /// <summary>The victory text (GameNode.VictorySummary), set before Initialize.</summary>
        public string SummaryMsg;

        public VictoryPanel(WPP app)
            : base(app)
        {
            _resumeButtonYPos = 300;
        }

        protected override string Summary()
        {
            sides winner = (gameNode != null) ? gameNode.Winner : sides.None;
            if (winner == sides.Allies)
            {
                return "Allied Victory";
            }
            if (winner == sides.Japan)
            {
                return "Japanese Victory";
            }
            return "The war goes on";
        }

        protected override string OverviewText()
        {
            return SummaryMsg;
        }

        public override void Initialize()
        {
            Title = "Victory";
            Height = 350;
            base.Initialize();
        }
    }
}
