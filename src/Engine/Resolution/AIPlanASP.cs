#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using WPPXNA.Elements;

#endregion

namespace WPPXNA.Engine.Resolution
{
    /// <summary>
    /// A one-time step in which the AI decides how to act at a location and sets up air-to-air
    /// resolution for its day of action.
    /// </summary>
    public class AIPlanASP :
        ResolutionStep
    {
        protected uint _uPlayerStrikeAC = 0;
        protected uint _uAIStrikeAC = 0;
        protected uint _uPlayerGunnery = 0;
        protected uint _uAIGunnery = 0;
        private double _SurfaceOdds = 0;
        private double _ScreenFactor = 0;
        private bool _AIHasShipsToScreen;
        private bool _PlayerHasShipsToScreen;

        public AIPlanASP()
            : base("AIPlanASP")
        {
        }

        public AIPlanASP(GameNode gameNode, Location loc, uint dayOfAction)
            : base( "AIPlanASP", gameNode, loc, dayOfAction )
        {
        }

        /// <summary>
        /// Runs once, on the first update: outside a net game the AI decides and allocates its
        /// planes; then the two air-to-air steps are queued and the step completes.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            TimerUpdate();
            if (bFirstUpdate)
            {
                // the ASP naval/air combat display is constant (no changes from location to location)
                // so I made it a single object on the location, so the AI can plan air allocation
                // no code for this at present, but we need to do it before we start spawning any child
                // resolution steps which will depend on this ASP to do their own jobs
                _location.EnsureASP(_gameNode.theApp);
                ShowBattleBoard(false);
                FreezeBattleBoardInput();
                if (!IsNetGame)
                {
                    // Both decisions must happen before UpdateDistanceOfAction and air planning,
                    // because they can change which forces are present.
                    AIMakeActionDecision();      // make sure AI is in control
                    AIMakeReactionDecision();
                }
                _location.UpdateDistanceOfAction();
                if (!IsNetGame)
                    PlanAirAllocation();
                // The step pushed last probably runs first if the step list is a stack, so the
                // player's air-to-air step would resolve before the AI's.
                ResolveAirtoAir ra2aAI = new ResolveAirtoAir(_gameNode, _location, _dayOfAction, true);
                _gameNode.PushResolutionStep(ra2aAI);
                ResolveAirtoAir ra2aPlayer = new ResolveAirtoAir(_gameNode, _location, _dayOfAction, false);
                _gameNode.PushResolutionStep(ra2aPlayer);
                ASP.ValidateStrikeRanges();
                ASP.UpdateLocationInfoBox();    // help the player see tactical info (not counted in CPU savings)
                UnfreezeBattleBoardInput();
                bFirstUpdate = false;
                MarkComplete();
            }
        }

        /// <summary>
        /// Gives the probability that the AI keeps a fighter home. This is used in
        /// PlanAirAllocation.
        /// </summary>
        private double CapOdds(bool bDefending, bool bPlayerCarriersPresent)
        {
            double retVal;
            if (bDefending)
            {
                if (bPlayerCarriersPresent)
                    retVal = 0.5;   // AI default actions are limited since AI is at a disadvantage with limited aircraft range
                else
                    retVal = 1;   // allow bigger withdraw/hold range
            }
            else
            {
                if (bPlayerCarriersPresent)
                    retVal = 0.75;
                else
                    retVal = 0.5;
            }
            return retVal;
        }

        private void SortExistingSquadrons(List<AirSquadron> fighters, List<AirSquadron> bombers, IList<AirSquadron> toSort)
        {
            foreach (AirSquadron sq in toSort)
            {
                if (sq.IsFighter)
                    fighters.Add(sq);
                else
                    bombers.Add(sq);
            }
            // The source list is emptied, because every squadron is added back to either the base
            // list or the strike list.
            toSort.Clear();
        }

        protected virtual void PlanAirAllocation( )
        {
            bool bIsDefenderStep = (_location.side == _gameNode.PlayingSide) ? false : true;
            SortedShipList playerShips = _location.ShipsPresentForSide(_gameNode.PlayingSide);
            bool bPlayerCarriersPresent = playerShips.NumCarriers > 0;
            double capAt = CapOdds(bIsDefenderStep, bPlayerCarriersPresent);
            List<AirSquadron> aiFighters = new List<AirSquadron>();
            List<AirSquadron> aiBombers = new List<AirSquadron>();
            SortExistingSquadrons(aiFighters, aiBombers, ASP.UpperBase.SquadronList);
            SortExistingSquadrons(aiFighters, aiBombers, ASP.UpperStrike.SquadronList);
            bool bAnyBomberStriking = false;
            foreach (AirSquadron sq in aiBombers)
            {
                // Bombers that can reach the attackers strike; the rest stay at base.
                if (sq._maxRange >= _location.CurrentDistanceOfAttackers) // we add it if we have safe strike ranges, otherwise send it for home defense.
                {
                    bAnyBomberStriking = true;
                    ASP.UpperStrike.AddSquadron(sq);
                }
                else
                    ASP.UpperBase.AddSquadron(sq);
            }
            foreach (AirSquadron sq in aiFighters)
            {
                // Fighters escort only when some bomber strikes and they can reach the attackers.
                // Even then, with probability capAt they stay home.
                if (!bAnyBomberStriking || sq._maxRange < _location.CurrentDistanceOfAttackers || _gameNode.rand.NextDouble() < capAt)
                    ASP.UpperBase.AddSquadron(sq);
                else 
                    ASP.UpperStrike.AddSquadron(sq);
            }
            ASP.UpperBase.RecalcList();
            ASP.UpperStrike.RecalcList();
        }

        protected bool IsCriticalForAI()
        {
            SortedShipList aiShips = _location.ShipsPresentForSide(_gameNode.OtherSide);

            foreach (Ship s in aiShips)
            {
                if (s.currentGroup != null && s.currentGroup.IsMissionCritical())
                    return true;
            }
            // Above 0.5 criticality, the chance is 2*(c-0.3). For example, c=0.6 gives 0.6, and
            // c≥0.8 always counts as critical.
            if (_location.dCriticallityForAI > 0.5 && _gameNode.rand.NextDouble() < 2 * (_location.dCriticallityForAI - 0.3))
                return true;
            return false;
        }

        /// <summary>
        /// CalcFactors wants to look at the ships that are present at this location by side,
        /// count their surface combat value, # aircraft, find out the way they can withdraw,
        /// gather screen values and other factors so that we can later determine odds and thresholds.
        /// </summary>
        protected void CalcFactors()
        {
            // we're gonna need to calculate a bunch of stuff, load all this APS stuff into member variables
            _uPlayerStrikeAC = 0;
            _uAIStrikeAC = 0;
            _uPlayerGunnery = 0;
            _uAIGunnery = 0;
            uint uPlayerLOBsCount = 0;
            uint uAILOBsCount = 0;
            _PlayerHasShipsToScreen = false;
            _AIHasShipsToScreen = false;

            SortedShipList playerShips = _location.ShipsPresentForSide(_gameNode.PlayingSide);
            SortedShipList aiShips = _location.ShipsPresentForSide(_gameNode.OtherSide);
            foreach (Ship s in playerShips)
            {
                if (s.IsCarrier && !s.IsSunk)
                    _uPlayerStrikeAC += s.NumDiveBombers + s.NumTorpBombers;     // AI should be able to figure out VERYCLOSE air odds and AC Ready
                if (s.IsLineOfBattleType && !s.IsSunk)
                {
                    uPlayerLOBsCount++;
                    // Gunnery is scaled by the ship's remaining health. For example, a value of 40
                    // at 25% damage gives 30.
                    _uPlayerGunnery += (uint)(s.SurfaceCombatValue * (1 - s.DamagePct));
                }
                else
                    if (!s.IsSunk)
                        _PlayerHasShipsToScreen = true;
            }
            foreach (Ship s in aiShips)
            {
                if (s.IsCarrier && !s.IsSunk)
                    _uAIStrikeAC += s.NumDiveBombers + s.NumTorpBombers;      // AI should be able to figure out VERYCLOSE air odds and AC Ready
                if (s.IsLineOfBattleType && !s.IsSunk)
                {
                    uAILOBsCount++;
                    _uAIGunnery += (uint)(s.SurfaceCombatValue * (1 - s.DamagePct));
                }
                else
                    if (!s.IsSunk)
                        _AIHasShipsToScreen = true;
            }
            if (_location.side == _gameNode.PlayingSide)
                _uPlayerStrikeAC += _location.Airplanes / 2;
            else
                _uAIStrikeAC += _location.Airplanes / 2;

            // The ratio of AI to player line-of-battle ships. 99 stands in for a player side with
            // none.
            if (uPlayerLOBsCount > 0)
                _ScreenFactor = uAILOBsCount / (double)uPlayerLOBsCount;
            else
                _ScreenFactor = 99;
        }

        protected double AirOdds()
        {
            double retVal = 1;
            // 9999 stands in for infinite odds when the player has no strike aircraft.
            if (_uPlayerStrikeAC != 0)
                retVal = _uAIStrikeAC / (double)_uPlayerStrikeAC;
            else
                retVal = 9999;
            return retVal;
        }

        protected double AirThreat()
        {
            double retVal = 0;
            // Strike aircraft divided by twelve times the defending gunnery. With no AI gunnery
            // the threat is 0.
            if (_uAIGunnery >0)
                retVal = _uPlayerStrikeAC / ((double)_uAIGunnery * 12 );
            return retVal;
        }

        protected double SurfaceOdds()
        {
            double retVal = 1;
            if (_uPlayerGunnery != 0)
                retVal = _uAIGunnery / (double)_uPlayerGunnery;
            else
                retVal = 9999;
            _SurfaceOdds = retVal;
            return retVal;
        }

        private Location.ActionDecision MakeActionDecision(Location.ActionOptions options, bool bAttacking)
        {
            if (options == Location.ActionOptions.mustWithdraw)
                return Location.ActionDecision.withdraw;

            Location.ForcesPresent fp = _location.DefenderForcesPresent();
            if (fp == Location.ForcesPresent.noShips)
                return Location.ActionDecision.close;

            bool bCritical = IsCriticalForAI();
            if (_location.InvasionFailedThisTurn && _location.side == _gameNode.PlayingSide)
                return Location.ActionDecision.withdraw;

            // The strategy bias is never below 0.5, and it scales both sets of odds.
            double stratBias = Math.Max(0.5, Math.Sqrt(_gameNode._stratAI.OffenseDefenseBalance));
            CalcFactors();
            Location.ActionDecision retVal;
            double airOdds = AirOdds() * stratBias;
            double surfaceOdds = SurfaceOdds() * stratBias;

            double higherOdds = 1;  // start out at failing thresholds
            if (options == Location.ActionOptions.hold)
            {
                double airToSurfaceOdds = 0 ;
                if (surfaceOdds > 5 && airOdds > 0.8)
                    retVal = Location.ActionDecision.close;
                else if (surfaceOdds < 0.5)
                {
                    if (bCritical || _location._AIOptionValue1 + 0.6 < airOdds)
                        retVal = Location.ActionDecision.hold;
                    else
                        retVal = Location.ActionDecision.withdraw;
                }
                else
                {
                    if (surfaceOdds > 0)
                        airToSurfaceOdds = airOdds / surfaceOdds;
                    else
                        airToSurfaceOdds = 9.9;
                    double mult = 1;
                    if (_location.InvadingTFPresent()) mult = 2;
                    // When the AI is outnumbered in line ships but has screens, the multiplier
                    // drops and even goes negative below a factor of 0.3, which makes a hold or
                    // withdraw through air odds more likely.
                    if (_ScreenFactor < 1 && _AIHasShipsToScreen) // AI needs to consider screening
                        mult *= _ScreenFactor - 0.3;
                    else if (_ScreenFactor > 1 && _PlayerHasShipsToScreen)
                        mult *= _ScreenFactor;

                    if (bCritical)
                    {
                        if (bAttacking && _location.InvadingTFPresent())
                        {
                            if (_location.DaysOfAction > 2)
                            {
                                airToSurfaceOdds = 0;
                                mult = 1000;
                            }
                            else
                                mult *= 10;
                        }
                    }
                    if (_location._AIOptionValue1 * mult < airToSurfaceOdds)
                    {
                        // surface odds are poor, but air odds are very good
                        // this is a calculated risk!
                        if ((_location._AIOptionValue2 +0.4>airOdds) && !bCritical)		// poor air odds
                            retVal = Location.ActionDecision.withdraw;
                        else
                            retVal = Location.ActionDecision.hold;
                    }
                    else if (airOdds < 0.5)
                    {
                        // air odds are very poor, but surface combat is at least 50%...
                        double threat = AirThreat();
                        if (_location._AIOptionValue2 < threat && !bCritical)
                            retVal = Location.ActionDecision.withdraw;
                        else
                            retVal = Location.ActionDecision.close;
                    }
                    else if (_location._AIOptionValue2 + 0.4 > surfaceOdds && !bCritical)
                        retVal = Location.ActionDecision.withdraw;
                    else
                        retVal = Location.ActionDecision.close;
                }
            }
            else if (airOdds < 0.5)
            {   // no match, air odds are below 50% and we can't get away
                double threat = AirThreat();
                if (_location._AIOptionValue2 < threat && !bCritical)
                    retVal = Location.ActionDecision.withdraw;
                else
                    retVal = Location.ActionDecision.close;
            }
            else
            {   // so fight it out!
                // When the AI cannot withdraw freely, it fights if its better set of odds clears
                // the threshold.
                higherOdds = Math.Max(airOdds, surfaceOdds);
                if (bCritical || _location._AIOptionValue2 + 0.4 < higherOdds)
                    retVal = Location.ActionDecision.close;
                else
                    retVal = Location.ActionDecision.withdraw;
            }
            return retVal;
        }

        private Location.ActionDecision MakeAttackerActionDecision()
        {
            return MakeActionDecision(_location.AttackerActionOptions, true);
        }

        private Location.ActionDecision MakeDefenderActionDecision()
        {
            return MakeActionDecision(_location.DefenderActionOptions, false);
        }

        private void AIMakeActionDecision()
        {
            if (!IsNetGame)
            {
                if (_location.side == _gameNode.PlayingSide)
                    _location.AttackerActionDecision = MakeAttackerActionDecision();
                else
                    _location.DefenderActionDecision = MakeDefenderActionDecision();
                _battleBoard.UpdateShipGrids();
            }
        }

        private void AIMakeReactionDecision()
        {
            if (_location.side != _gameNode.theApp.PlayAs && _location.ReactionPossible())
            {
                CalcFactors();
                double AirToAirOddsAIHomePlayerIntruding = AirOdds();
                double surfaceOdds = SurfaceOdds();
                double higherOdds = AirToAirOddsAIHomePlayerIntruding > surfaceOdds ?
                    AirToAirOddsAIHomePlayerIntruding : surfaceOdds;
                // A floor of 0.1 avoids dividing by zero in dBias.
                if (higherOdds == 0) higherOdds = 0.1;
                double myScore = _location.AIScoreForSide(_gameNode.theApp.OtherSide);
                foreach( ShipGroup sg in _location._reactionChioces )
                {
                    if(sg.destination != null )
                    {
                        // The other score is at least 1, which avoids division by zero.
                        double otherScore = Math.Max(1, sg.destination.AIScoreForSide(_gameNode.theApp.OtherSide));
                        double dBias = 0.5 / higherOdds * (myScore / otherScore);
                        // Better local odds and a stronger score at the destination make a
                        // reaction more likely. The chance is 1 - dBias, and it is 0 when dBias is
                        // 1 or more.
                        if (_gameNode.rand.NextDouble() > dBias)
                        {
                            sg.ReactionDestination = _location;     // arriving TF reacts to us by coming here
                            sg.DoReactionMove();
                        }
                    }
                }
            }
        }
    }
}
