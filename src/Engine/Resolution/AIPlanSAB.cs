/*
 * Runs the computer side's planning for a surface action at one location as a single resolution
 * step. On its first Update it readies the location's surface action board and freezes board
 * input. Outside network games it also picks the AI's action and makes reaction moves into the
 * location. It then recomputes the distance of action and, when that is zero, queues ship-to-ship
 * resolution steps for both sides before it unfreezes input and marks itself complete. The
 * decisions weigh force odds, location criticality and a per-location option value against random
 * draws from the game node's generator.
 */
using System;
using Microsoft.Xna.Framework;

using WPPXNA.Elements;

namespace WPPXNA.Engine.Resolution
{
    public class AIPlanSAB : ResolutionStep
    {
        /// <summary>
        /// Taken from the location after EnsureSAB; it may be null, so each use is guarded.
        /// </summary>
        public SurfaceActionBoard _SAB;

        public AIPlanSAB() : 
            base("AIPlanSAB")
        {
        }
        public AIPlanSAB(GameNode gameNode, Location loc, uint dayOfAction) : 
            base("AIPlanSAB", gameNode, loc, dayOfAction)
        {
        }

        /// <summary>
        /// All the work happens on the first call. bFirstUpdate is cleared and the step is marked
        /// complete in the same pass, so later calls only tick the timer.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            TimerUpdate();
            if (bFirstUpdate)
            {
                // Must run before _location.SAB is read below.
                _location.EnsureSAB(_gameNode.theApp);
                ShowBattleBoard(false);
                _SAB = _location.SAB;
                // Input stays frozen while the AI decides and steps are queued, and is released
                // just before completion.
                FreezeBattleBoardInput();
                if (!IsNetGame)
                {
                    AIMakeActionDecision();
                    AIMakeReactionDecision();
                }
                _location.UpdateDistanceOfAction();
                if (_SAB != null)
                {
                    _SAB.UpdateLocationInfoBox();
                }
                // Ships engage only when the distance of action has closed to zero; otherwise no
                // ship-to-ship steps are queued.
                if (_location.DistanceOfAction == 0)
                {
                    ValidateScreenedShips();
                    // push resolution steps
                    ResolveShipToShip shipToShipForAI = new ResolveShipToShip(_gameNode, _location, _dayOfAction, true);
                    // The AI's step is pushed first, so if the resolution steps run as a
                    // stack, the player's step runs first.
                    _gameNode.PushResolutionStep(shipToShipForAI);
                    ResolveShipToShip shipToShipForPlayer = new ResolveShipToShip(_gameNode, _location, _dayOfAction, false);
                    _gameNode.PushResolutionStep(shipToShipForPlayer);
                }
                UnfreezeBattleBoardInput();
                bFirstUpdate = false;
                MarkComplete();
            }
        }

        /// <summary>
        /// A line more than twice the size of the other forces a screened ship into action. Top 7
        /// against bottom 3 exceeds 6 and calls EngageScreenedShip(false), while 6 against 3 does
        /// nothing.
        /// </summary>
        private void ValidateScreenedShips()
        {
            if (_SAB != null)
            {
                if (_SAB.TopLineGroup.NumShips > 2 * _SAB.BottomLineGroup.NumShips)
                {
                    _SAB.EngageScreenedShip(false);
                }
                else if (_SAB.BottomLineGroup.NumShips > 2 * _SAB.TopLineGroup.NumShips)
                {
                    _SAB.EngageScreenedShip(true);
                }
            }
        }
        /// <summary>
        /// Sums AIValue over the force and halves any ship with a DamagePct of 0.6 or more. Values
        /// 10 and 8, with the second at 0.7 damage, give 14. A null force scores zero.
        /// </summary>
        protected double ForceValue(SortedShipList force)
        {
            double ret = 0.0d;
            if (force !=null)
            {
                foreach (Ship s in force)
                {
                    if (s.DamagePct < 0.6)
                    {
                        ret += s.AIValue;
                    }
                    else
                    {
                        ret += s.AIValue / 2.0d;
                    }
                }
            }
            return ret;
        }
        protected double Odds()
        {
            SortedShipList myForce = _location.ShipsPresentForSide(_gameNode.PlayingSide);
            SortedShipList enemyForce = _location.ShipsPresentForSide(_gameNode.OtherSide);
            double myTotalDefense = ForceValue(myForce);
            double myEnemyTotalDefense = ForceValue(enemyForce);
            return myEnemyTotalDefense / myTotalDefense;
        }
        /// <summary>
        /// A mission-critical group among the AI's ships makes the location critical at once.
        /// Otherwise a criticality c above 0.5 gives a chance of (c - 0.3) * 2: c = 0.6 gives 0.6,
        /// and c of 0.8 or more always succeeds. At 0.5 or below, no random number is drawn.
        /// </summary>
        protected bool IsCriticalForAI()
        {
            SortedShipList aiForce = _location.ShipsPresentForSide(_gameNode.OtherSide);
            foreach (Ship s in aiForce)
            {
                if (s.currentGroup != null
                         && s.currentGroup.IsMissionCritical())
                {
                    return true;
                }
            }
            if (_location.dCriticallityForAI > 0.5 && 
                _gameNode.rand.NextDouble() < ((_location.dCriticallityForAI-0.3)*2))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Starts from the allowed option, then withdraws when outgunned and the location is not
        /// critical. With _AIOptionValue2 at 0.4 the tolerance is 0.7, so odds of 0.5 mean
        /// withdrawal unless IsCriticalForAI returns true.
        /// </summary>
        private Location.ActionDecision MakeAttackerActionDecision()
        {
            if (_location.AttackerActionOptions == Location.ActionOptions.mustWithdraw)
            {
                return Location.ActionDecision.withdraw;
            }
            Location.ActionDecision decision;
            if (_location.AttackerActionOptions == Location.ActionOptions.hold)
            {
                decision = Location.ActionDecision.hold;
                // if there is an invading TF with close order, then ENGAGE!
                if (_location.InvadingTFPresent() && _location._AIOptionValue2 > 0.7)
                {
                    decision = Location.ActionDecision.close;
                }
            }
            else
            {
                decision = Location.ActionDecision.close;
            }
            // now that we've decided that close, or hold is the best course of action, 
            // lets see if we are outgunned and the location isn't
            // mission critical according to the AI
            double dOdds = _location.Odds(_gameNode.OtherSide);
            double dWithdrawoddsTolerance = 0.3 + _location._AIOptionValue2;
            // IsCriticalForAI is evaluated first, so it may draw a random number even when the
            // odds are good.
            if (!IsCriticalForAI() && dOdds < dWithdrawoddsTolerance)
            {
                decision = Location.ActionDecision.withdraw;
            }
            return decision;
        }
        /// <summary>
        /// Makes the same choice as the attacker, except that criticality is never consulted: odds
        /// below 0.3 + _AIOptionValue2 always mean withdrawal.
        /// </summary>
        private Location.ActionDecision MakeDefenderActionDecision()
        {
            if (_location.DefenderActionOptions == Location.ActionOptions.mustWithdraw)
            {
                return Location.ActionDecision.withdraw;
            }
            Location.ActionDecision decision;
            if (_location.DefenderActionOptions == Location.ActionOptions.hold)
            {
                decision = Location.ActionDecision.hold;
                // if there is an invading TF with close order, then ENGAGE!
                if (_location.InvadingTFPresent() && _location._AIOptionValue2 > 0.7)
                {
                    decision = Location.ActionDecision.close;
                }
            }
            else
            {
                decision = Location.ActionDecision.close;
            }
            // now that we've decided that close, or hold is the best course of action, 
            // lets see if we are outgunned
            double dOdds = _location.Odds(_gameNode.OtherSide);
            double dWithdrawoddsTolerance = 0.3 + _location._AIOptionValue2;
            if ( dOdds < dWithdrawoddsTolerance )
            {
                decision = Location.ActionDecision.withdraw;
            }
            return decision;
        }
        /// <summary>
        /// Whether the attacker or the defender decision is filled depends on whether the
        /// location's side is the playing side.
        /// </summary>
        private void AIMakeActionDecision()
        {
            if (_location.side == _gameNode.PlayingSide)
            {
                _location.AttackerActionDecision = MakeAttackerActionDecision();
            }
            else
            {
                _location.DefenderActionDecision = MakeDefenderActionDecision();
            }
            _battleBoard.UpdateShipGrids();
        }
        /// <summary>
        /// Each group moves in when a random draw exceeds the chance, so a higher dStayChance
        /// makes a move less likely.
        /// </summary>
        private void AIMakeReactionDecision()
        {
            // Runs only for a location whose side is not the one the human plays and where a
            // reaction is possible.
            if (_location.side != _gameNode.theApp.PlayAs && _location.ReactionPossible())
            {
                double dAIOdds = _location.Odds(_gameNode.OtherSide);
                if (dAIOdds == 0.0d)
                {
                    dAIOdds = 0.1; // dont divide by 0.
                }
                double dAIScore = _location.AIScoreForSide(_gameNode.theApp.OtherSide);
                // Example: odds of 1, a location score of 2 and a destination score of 4 give a
                // stay chance of 0.25, so the group moves in with probability 0.75. A stay chance
                // of 1 or more never moves a group. Odds of zero become 0.1, which makes the first
                // factor 5.
                foreach (ShipGroup shg in _location._reactionChioces)
                {
                    // Groups without a destination are left alone.
                    if (shg.destination != null)
                    {
                        // The destination score is floored at 1, so a zero or negative score
                        // cannot inflate or flip the ratio.
                        double dDestScore = Math.Max(1.0, shg.destination.AIScoreForSide(_gameNode.theApp.OtherSide));
                        double dStayChance = ( 0.5 / dAIOdds) * (dAIScore / dDestScore);
                        if (_gameNode.rand.NextDouble() > dStayChance)
                        {
                            shg.ReactionDestination = _location;
                            shg.DoReactionMove();
                        }
                    }
                }
            }
        }
    }
}
