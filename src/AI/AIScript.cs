/*
 * Base class for strategic AI scripts that plan operations for one side by writing attack and
 * defence scores onto shared Location objects. A subclass's IsAppropriate calls
 * UpdateSituationFlags to refresh crisis flags, patrol needs and the cached location list. Its
 * ScoreLocations then calls ClearLocScores, FindFirstTarget, the forward-base tests and
 * ScoreTargetList in that order, as the raid script does, against the route held in TargetList.
 * The base ScoreLocations and Deactivate keep the turn counters that scripts use to limit their
 * length. By default no script applies, nothing is scored, and aggressiveness is 0.9 for route
 * locations and 0.2 for others.
 */
using System;
using System.Collections.Generic;
using WPPXNA.Elements;
using WPPXNA.AI.AStar;

namespace WPPXNA.AI
{
    public class AIScript
    {
        protected GameNode _gn;
        private sides _sideToPlanFor;
        protected LocationList _locList;
        protected bool _isOilCritical;
        protected bool _isSeaLanesCritical;
        protected bool _isBombingCritcalForJapan;
        protected bool _isBombingCriticalForAllies;
        protected uint _isHomeIslandsPatrolRequired;
        protected uint _isWestCoastPatrolRequired;
        protected uint _isCeylonPatrolRequired;
        protected uint _isBrisbanePatrolRequired;
        /// <summary>
        /// Raised by each ScoreLocations call and reset by Deactivate.
        /// </summary>
        protected uint _turnsActive;
        /// <summary>
        /// ScoreTargetList stages on a low ship value only while this is zero, and sets it back to
        /// zero when it scores the next target.
        /// </summary>
        protected uint _turnsStaging;
        protected double _ourCriticallity;
        protected Location _locForwardBase;
        protected Location _locFirstEnemyBase;
        protected List<Location> TargetList;
        /// <summary>
        /// Force size the plan wants; set by subclasses and raised in ScoreTargetList for invasion
        /// targets.
        /// </summary>
        protected double _dDesiredForces;

        /// <summary>
        /// Scales port value into the base defence score in ClearLocScores.
        /// </summary>
        protected double defendFactor = 0.1;

        protected string ScriptName;

        public AIScript(GameNode gn, sides sideToPlanFor)
        {
            this._gn = gn;
            _sideToPlanFor = sideToPlanFor;
        }

        protected virtual void UpdateSituationFlags()
        {
            // Zeroed here; ScoreTargetList copies it onto route locations whose own criticality is
            // lower.
            _ourCriticallity = 0;
            _isOilCritical = _gn.IsOilSupplyCritical();
            _isSeaLanesCritical = _gn.IsSeaLanesCritical();
            _isBombingCritcalForJapan = _gn.IsBombingCriticalForJapan();
            _isBombingCriticalForAllies = _gn.IsBombingCriticalForAllies();


            _locList = _gn.GetLocationList();
            if (_locList != null)  {
            
                // Each patrol field falls back to 0 when its named location is missing.
                Location loc = _locList.GetLocationByName("Home Islands");
                if (loc != null)
                    _isHomeIslandsPatrolRequired = loc.PatrolRequired;
                else
                    _isHomeIslandsPatrolRequired = 0;

                loc = _locList.GetLocationByName("West Coast");
                if (loc != null)
                    _isWestCoastPatrolRequired = loc.PatrolRequired;
                else
                    _isWestCoastPatrolRequired = 0;

                loc = _locList.GetLocationByName("Ceylon");
                if (loc != null)
                    _isCeylonPatrolRequired = loc.PatrolRequired;
                else
                    _isCeylonPatrolRequired = 0;

                loc = _locList.GetLocationByName("Brisbane");
                if (loc != null)
                    _isBrisbanePatrolRequired = loc.PatrolRequired;
                else
                    _isBrisbanePatrolRequired = 0;


		        //see if seaLanes is critical
		        foreach (Location iter1 in _locList)  {
			        // This can only turn the flag on: any Japanese-held location with a sea lane
			        // makes it true whichever side is planned for, and otherwise the game node's
			        // value stands.
			        if ((iter1.SeaLane > 0) &&
                        (iter1.side == sides.Japan))  {
                            _isSeaLanesCritical = true;
                    }
                }
            }
        }

        /// <summary>
        /// Needs _locList to be set; callers check it first.
        /// </summary>
        protected void ClearLocScores()
        {
            double dAttack, dDefend;

            // Keeps only the attack score on our locations and the defend score on others, then
            // adds a base defence score.
            foreach (Location loc in _locList)  {
                dAttack = 0;
                dDefend = 0;

                if (loc.side == _sideToPlanFor) {
                    dAttack = loc._AttackScore;
                }
                else {
                    dDefend = loc._DefendScore;
                }

                loc.ClearAIScores();
                loc._AttackScore = dAttack;
                loc._DefendScore = dDefend;

                // The location's own side gets the base defence score. With PortValue 60 that is
                // 0.1 × 40 = 4 when surrounded by friendly bases, else 0.1 × 60 = 6.
                if (loc.SurroundedByFriendlyBases()) {
                    loc.AddAIScore(loc.side, defendFactor * (100 - loc.PortValue)); 
                }
                else {
                    loc.AddAIScore(loc.side, defendFactor * loc.PortValue); 
                }
            }
        }

        /// <summary>
        /// Writes this turn's scores along TargetList: either staging at the forward base or an
        /// attack score on the next enemy location, plus flat scores on owned waypoints.
        /// </summary>
        protected void ScoreTargetList()
        {
            Location nextTarget = null;
            bool bHasEnemy = false;
            bool bInvasionAllowed = false;

            _gn._stratAI.logAIWriteEvent(ScriptName + " scoring target list");


            // Stops at the first location not held by this side. An invasion target raises the
            // desired force to at least its weighted player factors times (0.7 plus the bell-curve
            // roll).
            foreach (Location loc in TargetList) {
                if (loc.side != _sideToPlanFor) {
                    bHasEnemy = true;
                    bInvasionAllowed = loc.InvasionAllowed;
                    nextTarget = null;
                    if (!loc._aiAttempInvasion)
                        break;
                    _dDesiredForces = Math.Max(_dDesiredForces,  loc.AIWeightedPlayerFactorsAssigned 
                        * (0.7 + _gn.BellCurve3Dice()));
                    break;
                }
                else 
                {
                    nextTarget = loc;
                }
            }

            if (bHasEnemy) {
                // nextTarget becomes the first enemy location in the route.
                foreach (Location loc in TargetList) {
                    nextTarget = loc;
                    if (loc.side != _sideToPlanFor) { 
                        break;
                    }
                }


		        //check if ready to move
                if ((bInvasionAllowed && _locForwardBase._availableLST <= 0) ||
                    (_locForwardBase._availableShipValue < 0.5 * _dDesiredForces && _turnsStaging <= 0)) {

			        // Staging happens when an invasion target finds no LSTs at the forward base,
			        // or when its ship value is below half the desired force and no staging turn
			        // has been counted. The forward base then gets the desired force as score and
			        // fetches transports only at exactly zero LSTs. Clearing nextTarget means no
			        // target is scored this turn.
			        _locForwardBase._StageForcesHereFor = nextTarget;
			        _locForwardBase._FetchTransports = (_locForwardBase._availableLST == 0);
			        _locForwardBase.AddAIScore(_sideToPlanFor, _dDesiredForces);
			        nextTarget = null;
                    _turnsStaging++;
		        }
            }


            // Half the side's potential forces, given only to the next target.
            double dValue = 0.5 * _gn._stratAI.PotentialForcesForSide(_sideToPlanFor);
	        // Entries up to and including the forward base get a flat 10; if the forward base is
	        // not in the route, every entry gets only that.
	        bool bFirst = true;
            foreach (Location loc in TargetList) {
                if (bFirst) {
                    loc.AddAIScore(_sideToPlanFor, 10);
                    if (loc == _locForwardBase)
                        bFirst = false;
                }
                else 
                {
                    // Owned waypoints past the forward base get 30; enemy locations other than the
                    // next target get nothing.
                    if (loc.side == _sideToPlanFor) {
                        loc.AddAIScore(_sideToPlanFor, 30);

                        if (loc.dCriticallityForAI < _ourCriticallity)
                            loc.dCriticallityForAI = _ourCriticallity;
                    }
                    else if (loc == nextTarget) {
                        loc.AddAIScore(_sideToPlanFor, dValue);
                        // Scoring the target clears the staging count, so the ship-value test can
                        // stage again on a later turn.
                        _turnsStaging = 0;
                        if (loc.dCriticallityForAI < _ourCriticallity)
                            loc.dCriticallityForAI = _ourCriticallity;
                    }
                }
            }
        }

        /// <summary>
        /// Sets _locFirstEnemyBase to the first route location not held by this side, or null when
        /// the whole route is held.
        /// </summary>
        protected void FindFirstTarget()
        {
            _locFirstEnemyBase = null;
            foreach (Location loc in TargetList) {
                if (loc.side != _sideToPlanFor) {
                    _locFirstEnemyBase = loc;
                    break;
                }
            }
        }

        protected bool IsGoodForwardBase(Location loc)
        {
            return IsBetterForwardBase(loc);
        }

        /// <summary>
        /// Only locations of the planning side can qualify, and a null current base accepts any
        /// location. First test, for example: current port 40 with ship value 10, candidate port 65
        /// with ship value 9; 65 &gt; 60 and 9 &gt; 8, so the candidate wins.
        /// </summary>
        protected bool IsBetterForwardBase(Location loc)
        {
            if (_locForwardBase == null)  {
                return true;
            }
            
            if (loc.side == _sideToPlanFor) {
		        if (loc.PortValue > _locForwardBase.PortValue + 20 && 
                        (loc._availableShipValue > 0.8 * _locForwardBase._availableShipValue || 
                        loc._availableShipValue > 0.5 * _dDesiredForces)) {
			        return true;
		        }
		

		        // Second test: more ships than the current base and a port over 70 or over 80% of
		        // the current port.
		        if (loc._availableShipValue > _locForwardBase._availableShipValue) {
			        if (loc.PortValue > 70 ||
				        loc.PortValue > 0.8 * _locForwardBase.PortValue)
				        return true;
		        }
		

		        // Third test: the path runs from the current base, not the candidate, to the first
		        // enemy base. If a path exists but checks as Null, BeyondRange or Blocked, any
		        // owned candidate replaces the current base; with no path found this test fails.
		        if (_locFirstEnemyBase !=null) {
			        AStar.AStar astar = new AStar.AStar();
			        PathChecker pathCheck = new PathChecker(_sideToPlanFor, _locForwardBase, TaskForce.Range);
			        List<IPathable> list = astar.FindPath(_locForwardBase, _locFirstEnemyBase, pathCheck);
			
			        if (list!=null)  {
				        PathStepType type =  pathCheck.CheckEntirePath(list, _locFirstEnemyBase);
				        switch (type)  {
					        case PathStepType.Null:
					        case PathStepType.BeyondRange:
					        case PathStepType.Blocked:
						        return true;
				        }
			        }
		        }
            }
            return false;
        }

        public virtual bool IsAppropriate() {
            return false;
        }

        public virtual void ScoreLocations() {
            _turnsActive++;
        }

        public virtual double ScoreLocation(Location loc) {
            return 0;
        }

        public virtual double GetAggressivenessForOperation(Location locTarget) {
            // A null list or a location outside the route gives 0.2.
            if (TargetList != null && TargetList.Contains(locTarget))  {
                return 0.9;
            }
            return 0.2;
        }


        public virtual void Activate() {
		
        }

        /// <summary>
        /// Subclass overrides call this to reset both counters.
        /// </summary>
        public virtual void Deactivate() {
            _turnsActive = 0;
            _turnsStaging = 0;
        }
    }
}
