/*
 * Animates one torpedo attack from a ship-to-ship resolution as a small state machine driven by
 * Update. Init makes sure the target is on screen and moves to SplashShells. SplashShells shows a
 * hit label or a miss marker on the target's display button and moves to ShowResult, which is
 * handled by IncShipToShip. FireShells has no animation of its own and passes straight to
 * SplashShells. With animation off, or with no live target, the step exits at once through
 * ExitStep.
 */
using Microsoft.Xna.Framework;
using WPPXNA.Elements;
using WPPXNA.Disp;
namespace WPPXNA.Engine.Resolution
{
    public class IncTorpedoAttack : IncShipToShip
    {
        public IncTorpedoAttack(StSTorpedoAttack battle, ResolutionStep parentResStep, GameNode gameNode) : 
            base(battle, parentResStep, gameNode)
        {
        }

        public override void Update(GameTime gameTime)
        {
            // Runs on every frame before the state switch, whatever the state.
            EnsureCompleteion(gameTime);
            if (AnimationOn)
            {
                switch (_curState)
                {
                    case UpdateState.Init:
                        Init(gameTime);
                        return;

                    case UpdateState.FireShells:
                        _curState = UpdateState.SplashShells;
                        break;

                    case UpdateState.SplashShells:
                        SplashShells(gameTime);
                        break;

                    case UpdateState.ShowResult:
                        ShowResult(gameTime);
                        break;

                    case UpdateState.Complete:
                        return;
                }
            }
            else
            {
                ExitStep();
            }
        }
        protected override void Init(GameTime gameTime)
        {
            // A missing target, or one already marked to be sunk, has nothing to show, so the step
            // exits.
            if (_battle.TargetShip != null && !_battle.TargetShip.WillBeSunk)
            {
                // Only a target without a display button needs scrolling; the grid is the top or
                // bottom line, chosen by DefenderTop.
                if (_battle.TargetShip != null && _battle.TargetShip.DisplayButton == null)
                {
                    ShipGrid sg;
                    if (_battle.DefenderTop)
                    {
                        sg = _SAB._topLineGrid;
                    }
                    else
                    {
                        sg = _SAB._bottomLineGrid;
                    }
                    sg.ScrollShipIntoView(_battle.TargetShip);
                }
                _curState = UpdateState.SplashShells;
            }
            else
            {
                ExitStep();
            }
        }
        protected void ShowMisses()
        {
            _battle.TargetShip.DisplayButton.MissTorpedo(1);
        }

        protected void ShowHits()
        {
            _battle.TargetShip.DisplayButton.HitTorpedo(1);
        }


        protected override void SplashShells(GameTime gameTime)
        {
            if (_battle != null && _battle.TargetShip != null && _battle.TargetShip.DisplayButton != null)
            {
                StSTorpedoAttack sTorp = _battle as StSTorpedoAttack;
                if (sTorp.DoesTorpedoHit)
                {
                    // The label sits 100 pixels to the right of the button's screen position and
                    // 25 pixels below it.
                    Point scrHit = _battle.TargetShip.DisplayButton.ScreenPos;
                    scrHit.X += 100;
                    scrHit.Y += 25;
                    string tHit = "Torpedo Hit ";
                    SelfDeletingTextEffect hitTextEffect = new SelfDeletingTextEffect(tHit,
                        _gameNode.theApp.NormalFont, _gameNode.theApp.BlueGradient1Texture, scrHit, _battle.DefenderTop, 500);
                    // _milliEnd is set one second past the current game time, while the text
                    // effect itself is given 500.
                    _milliEnd = gameTime.TotalGameTime.TotalMilliseconds + 1000;
                    _SAB.AddDispEffect(hitTextEffect);

                    // The damage itself is applied once, by ExitStep (StSTorpedoAttack has no guard).
                    if (_battle.TargetShip != null && _battle.TargetShip.IsSunk && _parentStep != null)
                    {
                        // The flag is set only when a parent step exists and the target is already
                        // sunk.
                        _parentStep._location.ShipsSunkThisRound = true;
                    }
                    ShowHits();
                }
                else
                {
                    ShowMisses();
                }
            }
            // Reached even when the target or its button is missing, so the machine always moves
            // on to ShowResult.
            _curState = UpdateState.ShowResult;
        }
    }
}
