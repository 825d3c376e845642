using System.Collections.Generic;
using Microsoft.Xna.Framework;
using WPPXNA.Elements;

namespace WPPXNA.Engine.Resolution
{
    /// <summary>
    /// Ends one day of action at a location. With more combat tomorrow it queues the next day's
    /// PrepDay; otherwise the location's action ends and play goes back to the map. The rest of the
    /// action state is cleared when the turn wraps (Location.AddAllRemainingArrivals).
    /// </summary>
    public class WrapDay : ResolutionStep
    {
        public WrapDay() : base("WrapDay")
        {
        }

        public WrapDay(GameNode gameNode, Location loc, uint dayOfAction)
            : base("WrapDay", gameNode, loc, dayOfAction)
        {
        }

        /// <summary>
        /// Once: the day's damage and sinkings, the day's sailing, then the next day's PrepDay
        /// or the end of the action.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            TimerUpdate();
            if (!bFirstUpdate)
            {
                return;
            }

            bFirstUpdate = false;
            ApplyPendingDamageAndRemoveSunk();
            // Forces that fought no battle today still sail on; attackers without orders close in.
            if (!_location._bUpdatedDistanceThisDay && _location.AttackerActionDecision == Location.ActionDecision.none)
            {
                _location.AttackerActionDecision = Location.ActionDecision.close;
            }

            _location.UpdateDistanceOfAction();
            bool bMore = MoreCombatTomorrow();
            _location.DaysOfAction++;
            if (bMore)
            {
                _gameNode.PushResolutionStep(new PrepDay(_gameNode, _location, _dayOfAction + 1));
            }
            else
            {
                EndAction();
            }

            MarkComplete();
        }

        /// <summary>
        /// The location's action is over: the raid record, the battle report finished (a capture
        /// makes one even without a battle) with a star for each of its ships still afloat, the
        /// board released, the day counters reset, and the map shown again.
        /// </summary>
        private void EndAction()
        {
            if (_location.DaysOfRaiding > 0 || _location.RaidComplete)
            {
                _location.RaidedThisTurn = true;
            }

            BattleReport report = _location.Captured ? _gameNode.JoinBattleReport(_location) : _gameNode.BattleReportFor(_location);
            if (report != null)
            {
                foreach (sides side in new sides[] { sides.Allies, sides.Japan })
                {
                    foreach (Ship s in report.ShipsForSide(side))
                    {
                        if (!s.IsSunk)
                        {
                            s._battleStarAwardedThisTurn = true;
                        }
                    }
                }

                report.Finish(Victor(report), _location.Captured);
            }
            _location._battleBoard = null;
            _location.CurrentDayOfAction = 0;
            _location.DaysOfAction = 0;
            if (_gameNode.theApp != null)
            {
                _gameNode.theApp.ShowMainMap(false);
            }
        }

        /// <summary>
        /// The invader wins a captured base; otherwise the side that lost the smaller value of
        /// sunk ships, and nobody on equal losses.
        /// </summary>
        private sides Victor(BattleReport report)
        {
            if (_location.Captured)
            {
                return _location.NewSide;
            }

            double allied = SunkValue(report.ShipsForSide(sides.Allies));
            double ijn = SunkValue(report.ShipsForSide(sides.Japan));
            return allied < ijn ? sides.Allies : ijn < allied ? sides.Japan : sides.None;
        }

        /// <summary>The summed AI value of the sunk ships in the list.</summary>
        private static double SunkValue(IList<Ship> ships)
        {
            double total = 0;
            foreach (Ship s in ships)
            {
                if (s.IsSunk)
                {
                    total += s.AIValue;
                }
            }

            return total;
        }
    }
}
