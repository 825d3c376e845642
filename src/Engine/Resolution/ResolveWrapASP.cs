using System.Collections.Generic;
using Microsoft.Xna.Framework;
using WPPXNA.Elements;

namespace WPPXNA.Engine.Resolution
{
    /// <summary>
    /// Closes one air strike battle: removes sunk ships, returns the squadrons, and either goes on
    /// or, when the location's action ends with this battle, waits for Continue on the panel.
    /// </summary>
    public class ResolveWrapASP : ResolutionStep
    {
        public ResolveWrapASP() : base("ResolveWrapASP")
        {
        }

        public ResolveWrapASP(GameNode gameNode, Location loc, uint dayOfAction)
            : base("ResolveWrapASP", gameNode, loc, dayOfAction)
        {
        }

        /// <summary>
        /// False only when the next step is the day's WrapDay and the action ends with it.
        /// </summary>
        private bool MoreCombat()
        {
            WrapDay wrap = _gameNode.PeekNextStep() as WrapDay;
            return wrap == null || wrap.MoreCombatTomorrow();
        }

        /// <summary>
        /// Once: the damage and sinkings, then either completes or shows Continue on the panel
        /// when the action ends here.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            TimerUpdate();
            if (!bFirstUpdate)
            {
                return;
            }

            bFirstUpdate = false;
            if (_location._battleBoard == null)
            {
                IsComplete = true;
                return;
            }
            ApplyPendingDamageAndRemoveSunk();
            if (MoreCombat())
            {
                MarkComplete();
                return;
            }
            _location.EnsureASP(_gameNode.theApp);
            ShowBattleBoard(false);
            ASP.UpdateLocationInfoBox();
            _battleBoard.InvokingStep = this;
            _battleBoard.SetGoButtonDisplay("Continue", true);
        }

        /// <summary>
        /// Returns the squadrons (ASP wrap-up) once, clears the ships' hit recaps, and lets the
        /// board go, so the next phase sets up its own board.
        /// </summary>
        public override void MarkComplete()
        {
            if (IsComplete)
            {
                return;
            }

            BattleBoard board = _location._battleBoard;
            if (board != null)
            {
                board.WrapUp();
                board.SetGoButtonDisplay("", false);
                _location._battleBoard = null;
            }
            foreach (IList<Ship> list in new IList<Ship>[] { _location.AlliedShipsPresent, _location.JapaneseShipsPresent })
            {
                foreach (Ship s in list)
                {
                    s.ResetHits();
                    s.ShowDamageRecap = false;
                }
            }

            base.MarkComplete();
        }
    }
}
