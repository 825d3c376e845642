using Microsoft.Xna.Framework;
using WPPXNA.Disp;
using WPPXNA.Elements;

namespace WPPXNA.Engine.Resolution
{
    /// <summary>
    /// Animates one bomber squadron attacking a surface target: its icon flies from the strike
    /// box to the target, drops, shows the result for a second, then the step ends.
    /// </summary>
    public class IncAirToSurface : Incremental
    {
        protected const double FlyMS = 1000;
        protected const double HoldMS = 1000;
        protected enum UpdateState { Init, Fly, ShowResult }

        protected AtSBattle _battle;
        protected GameNode _gameNode;
        protected Point _ptAimPoint;
        protected Point _ptTo;
        protected bool _bDamageAppliedToDefender;
        protected UpdateState _curState;
        private Point _ptFrom;
        private double _msStart;
        private double _msEnd;

        public IncAirToSurface(AtSBattle battle, ResolutionStep parentResStep, GameNode gameNode) : base(parentResStep)
        {
            _battle = battle;
            _gameNode = gameNode;
            _curState = UpdateState.Init;
        }

        protected AirStrikePanel _ASP { get { return _parentStep.ASP; } }

        /// <summary>The squadron button the flying icon is attached to while it moves.</summary>
        private AircraftButton HomeButton { get { return _battle.Attacker._parentAirSquadron._display; } }

        /// <summary>
        /// Creates the attacker's icon at its squadron and starts it towards _ptTo, which the
        /// subclass has set. Without animation the result is applied at once.
        /// </summary>
        protected virtual void Init(GameTime gameTime)
        {
            if (!AnimationOn)
            {
                ApplyDamageToDefender();
                ExitStep();
                return;
            }
            AircraftButton icon = new AircraftButton(_gameNode.theApp);
            icon.bTopView = true;
            icon.bRotate = !_battle.DefenderTop;
            icon.Squadron = _battle.Attacker;
            _ptFrom = _battle.Attacker._ScreenPos;
            icon.DispRect = new Rectangle(0, 0, HomeButton.DispRect.Width, HomeButton.DispRect.Height);
            HomeButton.AddChild(icon);
            _battle._attackerButton = icon;
            _msStart = gameTime.TotalGameTime.TotalMilliseconds;
            _curState = UpdateState.Fly;
        }

        private void Fly(GameTime gameTime)
        {
            double t = (gameTime.TotalGameTime.TotalMilliseconds - _msStart) / FlyMS;
            if (t > 1)
            {
                t = 1;
            }

            Point home = HomeButton.ScreenPos;
            Rectangle r = _battle._attackerButton.DispRect;
            r.X = (int)(_ptFrom.X + (_ptTo.X - _ptFrom.X) * t) - home.X;
            r.Y = (int)(_ptFrom.Y + (_ptTo.Y - _ptFrom.Y) * t) - home.Y;
            _battle._attackerButton.DispRect = r;
            if (t >= 1)
            {
                DropBombs(gameTime);
            }
        }

        /// <summary>
        /// Applies the damage, shows the planes lost to flak, and holds the result on screen.
        /// </summary>
        protected virtual void DropBombs(GameTime gameTime)
        {
            ApplyDamageToDefender();
            if (_battle.AttackerLoses > 0 && _ASP != null)
            {
                _ASP.AddDispEffect(new SelfDeletingTextEffect("-" + _battle.AttackerLoses + " lost to AA",
                    _gameNode.theApp.NormalFont, _gameNode.theApp.BlueGradient1Texture, _ptTo, !_battle.DefenderTop, 0));
            }

            _msEnd = gameTime.TotalGameTime.TotalMilliseconds + HoldMS;
            _curState = UpdateState.ShowResult;
        }

        protected virtual void ApplyDamageToDefender()
        {
        }

        /// <summary>Removes the icon and ends the sub-step; damage is applied by the callers.</summary>
        protected void ExitStep()
        {
            if (_battle._attackerButton != null)
            {
                HomeButton.RemoveChild(_battle._attackerButton);
                _battle._attackerButton = null;
            }
            IsComplete = true;
        }

        /// <summary>Applies the damage (once) and removes the icon.</summary>
        public override void EarlyExit()
        {
            ApplyDamageToDefender();
            ExitStep();
        }

        /// <summary>Runs the state: Init, Fly, then ShowResult until the hold is over.</summary>
        public override void Update(GameTime gameTime)
        {
            EnsureCompleteion(gameTime);
            if (IsComplete)
            {
                return;
            }

            if (!AnimationOn && _curState != UpdateState.Init)
            {
                EarlyExit();
                return;
            }
            switch (_curState)
            {
                case UpdateState.Init:
                    Init(gameTime);
                    break;
                case UpdateState.Fly:
                    Fly(gameTime);
                    break;
                case UpdateState.ShowResult:
                    if (gameTime.TotalGameTime.TotalMilliseconds > _msEnd)
                    {
                        ExitStep();
                    }

                    break;
            }
        }
    }
}
