using Microsoft.Xna.Framework;
using WPPXNA.Disp;
using WPPXNA.Elements;

namespace WPPXNA.Engine.Resolution
{
    /// <summary>
    /// Animates one bomber squadron attacking the base itself; the hits and damage go to the
    /// location and its damage display on the air strike panel.
    /// </summary>
    public class IncAirToBase : IncAirToSurface
    {
        public IncAirToBase(AtSBattle battle, ResolutionStep parentResStep, GameNode gameNode)
            : base(battle, parentResStep, gameNode)
        {
        }

        protected override void Init(GameTime gameTime)
        {
            if (AnimationOn)
            {
                _ptTo = _ASP.GetCenterOfBase();
            }

            base.Init(gameTime);
        }

        protected override void DropBombs(GameTime gameTime)
        {
            bool bHit = _battle.BombHits > 0;
            _gameNode.theApp.PlayCue(bHit ? WPP.AudioCues.LBABomberHit : WPP.AudioCues.LBABomberMiss);
            _ASP.AddDispEffect(new SelfDeletingTextEffect(bHit ? _battle.BombHits + (_battle.BombHits == 1 ? " bomb hit" : " bomb hits") : "missed",
                _gameNode.theApp.NormalFont, _gameNode.theApp.BlueGradient1Texture, _ptTo, _battle.DefenderTop, 0));
            base.DropBombs(gameTime);
        }

        /// <summary>Adds the squadron's hits and damage to the base, once.</summary>
        protected override void ApplyDamageToDefender()
        {
            if (_bDamageAppliedToDefender)
            {
                return;
            }

            _bDamageAppliedToDefender = true;
            Location loc = _parentStep._location;
            loc.BombHits += _battle.BombHits;
            loc.BaseDamage += _battle.DefenderDamage;
            if (_ASP != null)
            {
                _ASP.UpdateBaseDamageDisplay();
                _ASP.ShowBaseDamageDisplay();
            }
        }
    }
}
