using WPPXNA.Elements;

namespace WPPXNA.Engine.Resolution
{
    /// <summary>
    /// Opens the air strike panel for one day of action at a location: after the base-name flash
    /// the player assigns squadrons to strike and CAP and launches (or picks close/hold/withdraw);
    /// the panel then completes this step (InvokingStep), which queues the AI's air plan and the
    /// air wrap-up.
    /// </summary>
    public class ResolveASPBattle : ResolveWithStateChange
    {
        /// <summary>The host's squadrons for this battle (net client only).</summary>
        public AirSquadronList _clientASL;

        public ResolveASPBattle() : base("ResolveASPBattle")
        {
        }

        public ResolveASPBattle(GameNode gameNode, Location loc, uint dayOfAction)
            : base("ResolveASPBattle", gameNode, loc, dayOfAction)
        {
        }

        /// <summary>Sets up the air strike panel, which this step waits on, and its odds.</summary>
        public override void OnFirstUpdate()
        {
            base.OnFirstUpdate();
            _location.EnsureASP(_gameNode.theApp);
            _battleBoard.InvokingStep = this;
            SetOddsMessage();
        }

        /// <summary>
        /// Queues the air wrap-up beneath the AI's air plan, so the plan and the strikes it
        /// spawns run first.
        /// </summary>
        public override void MarkComplete()
        {
            if (!IsComplete)
            {
                _gameNode.PushResolutionStep(new ResolveWrapASP(_gameNode, _location, _dayOfAction));
                _gameNode.PushResolutionStep(new AIPlanASP(_gameNode, _location, _dayOfAction));
                base.MarkComplete();
            }
        }

        /// <summary>The board is up: the ships present enter the battle and its report.</summary>
        public override void ChangeState()
        {
            base.ChangeState();
            _gameNode.JoinBattleReport(_location);
        }
    }
}
