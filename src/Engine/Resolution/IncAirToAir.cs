using Microsoft.Xna.Framework;
using WPPXNA.Disp;
using WPPXNA.Elements;

namespace WPPXNA.Engine.Resolution
{
    /// <summary>
    /// Animates one dogfight: the sound, the planes each squadron lost shown beside it, the
    /// losses applied to both squadrons, then a short hold.
    /// </summary>
    public class IncAirToAir : Incremental
    {
        private const double HoldMS = 1000;
        protected AtABattle _battle;
        protected GameNode _gameNode;
        private bool _bStarted;
        private bool _bLossesApplied;
        private double _msEnd;

        public IncAirToAir(AtABattle battle, ResolutionStep parentResStep, GameNode gameNode) : base(parentResStep)
        {
            _battle = battle;
            _gameNode = gameNode;
        }

        /// <summary>
        /// First frame: the sound, the losses shown and applied; then the hold until the step ends.
        /// Without animation the losses are applied at once.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            EnsureCompleteion(gameTime);
            if (IsComplete)
            {
                return;
            }

            if (!AnimationOn)
            {
                EarlyExit();
            }
            else if (!_bStarted)
            {
                _gameNode.theApp.PlayCue(WPP.AudioCues.Dogfight);
                ShowLoss(_battle.Attacker, _battle.AttackersDestroyed);
                ShowLoss(_battle.Defender, _battle.DefendersDestroyed);
                ApplyLosses();
                _msEnd = gameTime.TotalGameTime.TotalMilliseconds + HoldMS;
                _bStarted = true;
            }
            else if (gameTime.TotalGameTime.TotalMilliseconds > _msEnd)
            {
                IsComplete = true;
            }
        }

        /// <summary>Applies the losses (once) and ends the sub-step.</summary>
        public override void EarlyExit()
        {
            ApplyLosses();
            IsComplete = true;
        }

        private void ShowLoss(AirSquadron sq, uint lost)
        {
            AirStrikePanel asp = _parentStep.ASP;
            if (lost == 0 || asp == null || sq._display == null)
            {
                return;
            }

            Point pt = sq._display.ScreenPos;
            bool bTop = sq._airGrid == asp.UpperBase || sq._airGrid == asp.UpperStrike;
            asp.AddDispEffect(new SelfDeletingTextEffect("-" + lost, _gameNode.theApp.NormalFont,
                _gameNode.theApp.BlueGradient1Texture, pt, bTop, 0));
        }

        /// <summary>
        /// Takes each squadron's pending losses off its planes (AirSquadron.TakeLosses), once.
        /// </summary>
        private void ApplyLosses()
        {
            if (_bLossesApplied)
            {
                return;
            }

            _bLossesApplied = true;
            foreach (AirSquadron sq in new AirSquadron[] { _battle.Attacker, _battle.Defender })
            {
                sq.TakeLosses();
                if (sq._display != null)
                {
                    sq._display.UpdateDisplay();
                }
            }
        }
    }
}
