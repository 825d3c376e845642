/*
 * Animates one ship firing on another as a small state machine. Each animated Update call runs one
 * state, moving from Init to FireShells, SplashShells, ShowResult and finally Complete. Init
 * scrolls both ships into view. FireShells shows the muzzle effect. SplashShells shows splashes,
 * hit text and explosions and sets a deadline in _milliEnd. ShowResult waits for game time to pass
 * that deadline. With animation off, or on early exit, ExitStep applies damage and marks the step
 * complete.
 */
using Microsoft.Xna.Framework;
using WPPXNA.Disp;
using WPPXNA.Elements;

namespace WPPXNA.Engine.Resolution
{
    public class IncShipToShip : Incremental
    {
        protected StSBattle _battle;
        protected GameNode _gameNode;
        protected UpdateState _curState;
        /// <summary>
        /// This holds the game-time milliseconds at which ShowResult ends. It is set only when
        /// there are hits. Otherwise it stays 0, so ShowResult exits on its first call.
        /// </summary>
        protected double _milliEnd;

        public IncShipToShip(StSBattle battle, ResolutionStep parentResStep, GameNode gameNode)
            : base(parentResStep)
        {
            _curState = UpdateState.Init;
            _battle = battle;
            _gameNode = gameNode;
        }
        protected SurfaceActionBoard _SAB { get { return _parentStep.SAB; } }

        public override string CurState()
        {
            return _curState.ToString();
        }
        public override void EarlyExit()
        {
            // Skipping the animation still applies damage and completes the step through ExitStep.
            ExitStep();
        }
        protected void ExitStep()
        {
            _battle.ApplyDamageToShip();
            // A sunk target flags the parent location as having lost ships this round.
            if (_battle.TargetShip != null && _battle.TargetShip.IsSunk && _parentStep != null)
                _parentStep._location.ShipsSunkThisRound = true;
            _curState = UpdateState.Complete;
            IsComplete = true;           
        }

        public override void Update(GameTime gameTime)
        {
            // This runs on every Update, before the state dispatch.
            EnsureCompleteion(gameTime); 
            // With animation off, each Update goes straight to ExitStep.
            if (AnimationOn)
            {
                switch (_curState)
                {
                    case UpdateState.Init:
                        Init(gameTime);
                        break;

                    case UpdateState.FireShells:
                        FireShells(gameTime);
                        break;

                    case UpdateState.SplashShells:
                        SplashShells(gameTime);
                        break;

                    case UpdateState.ShowResult:
                        ShowResult(gameTime);
                        break;

                    case UpdateState.Complete:
                        break;
                }
            }
            else
                ExitStep();
        }

        protected virtual void Init(GameTime gameTime)
        {
            if (_battle.TargetShip != null)
            {
                if (_battle.FiringShip != null && _battle.FiringShip.DisplayButton == null)
                {
                    ShipGrid grid;
                    // The firing ship is on the side opposite the target. A defender on top means
                    // the firer is in the bottom line grid.
                    if (_battle.DefenderTop)
                        grid = _SAB._bottomLineGrid;
                    else
                        grid = _SAB._topLineGrid;
                    grid.ScrollShipIntoView(_battle.FiringShip);
                }
                if (_battle.TargetShip != null && _battle.TargetShip.DisplayButton == null)
                {
                    ShipGrid grid;
                    if (_battle.DefenderTop)
                        grid = _SAB._topLineGrid;
                    else
                        grid = _SAB._bottomLineGrid;
                    grid.ScrollShipIntoView(_battle.TargetShip);
                }
                // The step moves on to FireShells only when a target exists. Otherwise it ends
                // immediately.
                _curState = UpdateState.FireShells;
            }
            else
            {
                ExitStep();
            }
        }

        protected virtual void FireShells(GameTime gameTime)
        {
            if (_battle != null && _battle.FiringShip != null && _battle.FiringShip.DisplayButton != null)
                _battle.FiringShip.DisplayButton.FireShells(3);
            // The cue plays even when the firing ship has no visible button.
            _gameNode.theApp.PlayCue(WPP.AudioCues.ShellFire);
            _curState = UpdateState.SplashShells;
        }

        protected void SplashMisses()
        {
            if (_battle.TargetShip.DisplayButton != null)
            {
                // One splash is drawn per main gun, whether or not any shells hit.
                _battle.TargetShip.DisplayButton.SplashShells((int)_battle.FiringShip.NumMainGuns);
            }
        }
        protected void ExplodeHits()
        {
            // Explosions are hits / 4 + 1, capped at 5. For example, 6 hits gives 1 + 1 = 2, and
            // 16 or more hits gives 5.
            int numExplosions = (int)(_battle.numMainGunHits / 4) + 1;
            if (numExplosions < 5)
            {
                _battle.TargetShip.DisplayButton.ExplodeHits(numExplosions);
            }
            else
            {
                _battle.TargetShip.DisplayButton.ExplodeHits(5);
            }
        }

        protected virtual void SplashShells(GameTime gameTime)
        {
            if (_battle != null && _battle.TargetShip != null && _battle.TargetShip.DisplayButton != null)
            {
                SplashMisses();
                if (_battle.numMainGunHits > 0)
                {
                    Point gunHitPosition = _battle.TargetShip.DisplayButton.ScreenPos;
                    gunHitPosition.X += 100;
                    gunHitPosition.Y += 25;
                    string hitText;
                    if (_battle.numMainGunHits > 1)
                        hitText = " hits from " + _battle.FiringShip.name;
                    else
                        hitText = " hit from " + _battle.FiringShip.name;
                    SelfDeletingTextEffect hitTextEffect =
                        new SelfDeletingTextEffect(_battle.numMainGunHits.ToString() + hitText, 
                            _gameNode.theApp.NormalFont,
                            _gameNode.theApp.BlueGradient1Texture, gunHitPosition, _battle.DefenderTop, 500);
                    // The result stays on screen for 1000 ms from this update before ShowResult
                    // lets the step exit.
                    _milliEnd = gameTime.TotalGameTime.TotalMilliseconds + 1000.0;
                    _SAB.AddDispEffect(hitTextEffect);
                    _battle.ApplyDamageToShip();
                    if (_battle.TargetShip != null && _battle.TargetShip.IsSunk && _parentStep != null)
                        _parentStep._location.ShipsSunkThisRound = true;
                    ExplodeHits();
                    _gameNode.theApp.PlayCue(WPP.AudioCues.ShellHit);
                }
                else
                {
                    _gameNode.theApp.PlayCue(WPP.AudioCues.ShellSplash);
                }
            }
            // The state moves to ShowResult even when nothing could be drawn.
            _curState = UpdateState.ShowResult;
        }

        protected void ShowResult(GameTime gameTime)
        {
            // Strictly greater: the step exits on the first update after the deadline.
            if (gameTime.TotalGameTime.TotalMilliseconds > _milliEnd)
                ExitStep();
        }
        protected enum UpdateState
        {
            Init,
            FireShells,
            SplashShells,
            ShowResult,
            Complete
        };
    }
}
