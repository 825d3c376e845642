/*
 * Shows a message using the victory-condition panel layout. The overrides pass _MsgBoxTitle to the
 * base as its summary and _Message as its overview text, with a fixed title, a height of 350 and
 * the resume button at y 300.
 */
namespace WPPXNA.Engine
{
    public class MessageBoxPanel : VictoryConditionPanel
    {
        public string _MsgBoxTitle;
        public string _Message;

        public MessageBoxPanel(WPP app)
            : base(app)
        {
            _resumeButtonYPos = 300;
        }//ctor

        protected override string Summary()
        {
            return _MsgBoxTitle;
        }

        protected override string OverviewText()
        {
            return _Message;
        }

        public override void Initialize()
        {
            Title = "War Plan Pacific";
            Height = 350;
            base.Initialize();
        }//Initialize
    }//MessageBoxPanel
}
