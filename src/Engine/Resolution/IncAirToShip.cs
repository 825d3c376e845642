/*
 * Animates one air squadron's attack on a single ship. Init skips the step if the target is gone.
 * With animation it scrolls the ship into view, aims at its position, plays a hit or miss cue and
 * hands over to the base animation. Without animation it applies the damage at once and exits.
 * DropBombs overlays hit text and explosions, or miss splashes, before the base drop logic runs.
 * ApplyDamageToDefender is guarded by a flag so the battle damage is applied once per step.
 */
using Microsoft.Xna.Framework;
using WPPXNA.Disp;
using WPPXNA.Elements;

namespace WPPXNA.Engine.Resolution
{
    public class IncAirToShip : IncAirToSurface
    {
        public IncAirToShip(AtSBattle battle, ResolutionStep parentResStep, GameNode gameNode) : base(battle, parentResStep, gameNode)
        {
        }

        /// <summary>
        /// Scrolls only when animating and the target ship has no display button. The grid is
        /// chosen from the defender's side: a defender on top uses the top grid. A null grid is
        /// skipped.
        /// </summary>
        protected void ScrollTargetShipIntoView()
        {
            if (AnimationOn && _battle.TargetShip.DisplayButton == null)
            {
                ShipGrid grid;
                if (_battle.DefenderTop)
                    grid = this._ASP._topShipGrid;
                else 
                    grid = this._ASP._bottomShipGrid;
                if (grid != null)
                    grid.ScrollShipIntoView(_battle.TargetShip);
            }
        }

        protected void PlayAudioCue()
        {
            if (_battle == null || _battle.Attacker == null)
                return;
            // A "hit" here means any nonzero defender damage, not a nonzero hit count.
            bool bHit = (_battle.DefenderDamage != 0);
            switch (_battle.Attacker._type)
            {
                case AirSquadron.type.DiveBomber:
                    if (bHit) _gameNode.theApp.PlayCue(WPP.AudioCues.DiveBomberHit);
                    else _gameNode.theApp.PlayCue(WPP.AudioCues.DiveBomberMiss);
                    break;
                case AirSquadron.type.TorpedoBomber:
                    if (bHit) _gameNode.theApp.PlayCue(WPP.AudioCues.TorpBomberHit);
                    else _gameNode.theApp.PlayCue(WPP.AudioCues.TorpBomberMiss);
                    break;
                case AirSquadron.type.LevelBomber:
                    if (bHit) _gameNode.theApp.PlayCue(WPP.AudioCues.LBABomberHit);
                    else _gameNode.theApp.PlayCue(WPP.AudioCues.LBABomberMiss);
                    break;
                case AirSquadron.type.LandFighter:
                // Fighters and any other types play no cue.
                default:
                    break;
            }
        }
        protected override void Init(GameTime gameTime)
        {
            // Both checks must pass. Otherwise the step ends without applying damage.
            if ( _battle.TargetStillExists() && _battle.TargetShip != null )
            {
                if (AnimationOn)
                {
                    ScrollTargetShipIntoView();
                    // The aim point is taken from the ship's screen position, which is expected to
                    // be current after the scroll just above.
                    _ptAimPoint = _battle.TargetShip._ScreenPos;
                    // aim for first position of the target ship
                    _ptAimPoint.X += 40;
                    _ptTo = _ptAimPoint;
                    PlayAudioCue();
                    // base.Init runs last, so it sees the aim and destination points set here.
                    base.Init(gameTime);
                }
                else
                {
                    // The non-animated path applies damage directly and exits without any visuals.
                    ApplyDamageToDefender();
                    ExitStep();
                }
            }
            else
                ExitStep();
        }
        protected void SplashMisses()
        {
            if (_battle.Attacker._type == AirSquadron.type.DiveBomber ||
                _battle.Attacker._type == AirSquadron.type.LevelBomber)
            {
                // Bombs splash at one per two missing planes, clamped to between 1 and 9. For
                // example, 7 attacking with 2 hits gives 5 / 2 = 2 splashes.
                int numSplash = (int)(_battle.Attacker._numAttacking - _battle.BombHits) / 2;
                if (numSplash == 0)
                    numSplash = 1;
                else if (numSplash > 9)
                    numSplash = 9;
                // This is reached only through DropBombs, which has already checked that
                // DisplayButton is not null.
                _battle.TargetShip.DisplayButton.SplashBombs(numSplash);
            }
            else if ( _battle.Attacker._type == AirSquadron.type.TorpedoBomber)
            {
                // Torpedoes miss at one per four missing planes, clamped to between 1 and 4. For
                // example, 10 attacking with 1 hit gives 9 / 4 = 2.
                int numSplash = (int)(_battle.Attacker._numAttacking - _battle.TorpedoHits) / 4;
                if ( numSplash == 0)
                    numSplash = 1;
                else if ( numSplash > 4 )
                    numSplash = 4;
                _battle.TargetShip.DisplayButton.MissTorpedo(numSplash);
            }
        }
        protected void ExplodeHits()
        {
            if (_battle.Attacker._type == AirSquadron.type.DiveBomber ||
                _battle.Attacker._type == AirSquadron.type.LevelBomber)
            {
                // Explosions are capped at 9 to match the "9 bomb hits" cap in the hit text.
                if (_battle.BombHits < 10)
                    _battle.TargetShip.DisplayButton.ExplodeHits((int)_battle.BombHits);
                else
                    _battle.TargetShip.DisplayButton.ExplodeHits(9);
            }
            else if (_battle.Attacker._type == AirSquadron.type.TorpedoBomber)
            {
                if (_battle.TorpedoHits < 10)
                    _battle.TargetShip.DisplayButton.HitTorpedo((int)_battle.TorpedoHits);
                else
                    _battle.TargetShip.DisplayButton.HitTorpedo(9);
            }
        }
        protected override void DropBombs(GameTime gameTime)
        {
            if (AnimationOn && _battle != null && _battle.TargetShip != null &&
                    _battle.TargetShip.DisplayButton != null)
            {
                // Bomb counts are checked before torpedo counts, so if both are nonzero only the
                // bomb hits are shown.
                if (_battle.BombHits > 0 || _battle.TorpedoHits > 0)
                {
                    // The text is offset 100 right and 25 down from the ship's button.
                    Point ptHitLoc = _battle.TargetShip.DisplayButton.ScreenPos;
                    ptHitLoc.X += 100;
                    ptHitLoc.Y += 25;
                    string strHits;
                    if (_battle.BombHits > 9)
                        strHits = "9 bomb hits";
                    else if (_battle.BombHits > 1)
                        strHits = _battle.BombHits.ToString() + " bomb hits";
                    else if (_battle.BombHits == 1)
                        strHits = _battle.BombHits.ToString() + " bomb hit";
                    else if (_battle.TorpedoHits > 9)
                        strHits = "9 torpedo hits";
                    else if (_battle.TorpedoHits > 1)
                        strHits = _battle.TorpedoHits.ToString() + " torpedo hits";
                    else if (_battle.TorpedoHits == 1)
                        strHits = _battle.TorpedoHits.ToString() + " torpedo hit";
                    else
                        strHits = "";
                    if (strHits.Length > 0)
                    {
                        SelfDeletingTextEffect hitTextEffect =
                            new SelfDeletingTextEffect(strHits,
                                _gameNode.theApp.NormalFont,
                                _gameNode.theApp.BlueGradient1Texture, ptHitLoc, _battle.DefenderTop, 0);
                        _ASP.AddDispEffect(hitTextEffect);

                        ExplodeHits();
                    }
                }
                else if (_battle.Attacker._numAttacking > 0)
                { // must be a miss
                    SplashMisses();
                }
            }
            // The base drop logic runs in every case, even when no visuals were added.
            base.DropBombs(gameTime);
        }

        #region Damage to Ships
        protected override void ApplyDamageToDefender()
        {
            // The flag stops a second call from applying damage again. A sunk target also flags
            // the parent location for this round.
            if (!_bDamageAppliedToDefender)
            {
                _battle.ApplyDamageToTarget();
                if (_battle.TargetShip != null && _battle.TargetShip.IsSunk && _parentStep != null)
                    _parentStep._location.ShipsSunkThisRound = true;
                _bDamageAppliedToDefender = true;
            }
        }
        #endregion
    }
}
