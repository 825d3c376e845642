using System;
using System.Collections.Generic;
using WPPXNA.Elements;
using WPPXNA.AI.AStar;


namespace WPPXNA.AI
{
    /// <summary>
    /// A goal names locations one side wants to hold; ScoreLocations adds weight to them and
    /// CreateTransientGoals spawns single-location helper goals through the strategic AI.
    /// </summary>
    public class AIGoal
    {
        // High level goals create low level or transient goals
        // determine critcality,
        // create transient goals

        public enum ControlType { ControlAll, ControlAMAP }
        protected StrategicAI _stratAI;
        public GameNode _gameNode;
        public sides _side;
        public string _Name;
        public List<Location> _LocationsToControl;
        public AIGoal.ControlType _ControlRequirements;
        public uint _ControlAtLeastNum;
 

        //If priority == 0, score += 9
        //if priority == 1, score += 3
        //if priority == 2, score += 1
        //if priority == 3, score += 0.5
        public uint _Priority;

        // Urgent
        //  score x10
        public bool _bUrgent;


      

        /// <summary>
        /// Set by CheckControlRequirements when fewer than _ControlAtLeastNum listed locations are
        /// held; ScoreLocations then boosts enemy-held entries.
        /// </summary>
        protected bool EmphasizeCapture;

        public AIGoal(GameNode gameNode, StrategicAI stratAI, sides side, String name)
        {
            _stratAI = stratAI;
            _gameNode = gameNode;
            _side = side;
            _Name = name;
            _LocationsToControl = new List<Location>();
        }

        /// <summary>
        /// A name that does not resolve adds whatever GetLocationByName returns, so later loops may
        /// meet that entry.
        /// </summary>
        public void AddLocToControl(String sLocName)
        {
            Location loc = _gameNode.GetLocationList().GetLocationByName(sLocName);
            _LocationsToControl.Add(loc);
        }

        /// <summary>
        /// One ControlAll goal per connected base, two priority steps below this goal, so
        /// neighbours of a held base are supported but rank lower.
        /// </summary>
        protected void CreateTransientGoalsForDefending(Location locToDefend)
        {
            System.Collections.ICollection conLocs = locToDefend.ConnectedBases;

            foreach (Location.SeaRouteConnection con in conLocs)
            {
                AIGoal TransGoal = new AIGoal(_gameNode, _stratAI, _side, "");                
                TransGoal._LocationsToControl.Add(con._locTo);
                TransGoal._ControlRequirements = AIGoal.ControlType.ControlAll;
                TransGoal._Priority = _Priority + 2;
                _stratAI.AddTransientGoal(TransGoal);
            }
        }


        // for attacking, generate prereq goals needed to support this goal
        protected void CreateTransientGoalsForAttacking(Location locToAttack)
        {
            // Goals are created along paths from port of supply
            // to enemy bases.  Goals are not created on the attacking
            // base because if the attacking bases falls to weather
            // attrition we don't want the supporting goals to be 
            // defaulted too. 
            
            List<Location> fromLocations = _stratAI.InvasionPortForSide(_side);
            foreach (Location fromLoc in fromLocations)
            {

                // A fresh AStar per origin, because NearestPath reads the state left by the
                // preceding FindPath on the same instance.
                AStar.AStar astar = new AStar.AStar();
                List<IPathable> path = astar.FindPath(fromLoc, locToAttack, null);
   
                // No clean path.  Take closest...
                if (path == null)
                    path = astar.NearestPath();


                if (path != null)
                {

                    // adds goals not on beginning or end of the path (to/from goals should already exit)
                    foreach (IPathable loc in path)
                    {
                        if (loc is Location)
                        {
                            Location locPath = loc as Location;
                            // Both ends are skipped: the target and the supply port are expected
                            // to carry their own goals already.
                            if (locPath != locToAttack && locPath != fromLoc)
                            {
                                AIGoal TransGoal = new AIGoal(_gameNode, _stratAI, _side, "");
								TransGoal._LocationsToControl.Add(locPath);
                                TransGoal._ControlRequirements = AIGoal.ControlType.ControlAll;
								
								// A transient goal on a location not yet held keeps the
								// original priority.
								if (locPath.side != _side)
								{
    								TransGoal._Priority = _Priority;
    								TransGoal._bUrgent = _bUrgent;
								}
								else
								{
    								// Already-held waypoints drop two priority steps and never
    								// inherit urgency.
    								TransGoal._Priority = _Priority + 2;
								}
								
                                _stratAI.AddTransientGoal(TransGoal);
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Ownership is read at the moment of the call, so the same goal spawns defence or attack
        /// helpers depending on who holds each location now.
        /// </summary>
        public void CreateTransientGoals()
        {
            foreach (Location loc in _LocationsToControl)
            {
                if (loc.side == _side)  // defending
                {
                    CreateTransientGoalsForDefending(loc);
                }
                else   // attacking
                {
                    CreateTransientGoalsForAttacking(loc);                    
                }
            }
        }

        protected void CheckControlRequirements()
        {
            uint controlNum = 0;
            foreach (Location loc in _LocationsToControl)
            {
                if (loc._side == _side)
                    controlNum++;
            }
            // With _ControlAtLeastNum left at zero this is always false, since an unsigned count
            // is never below zero.
            EmphasizeCapture = (controlNum < _ControlAtLeastNum);
        }


        public void ScoreLocations()
        {
            double prioMult;
            double addedScore;
            this.CheckControlRequirements();
            foreach (Location loc in this._LocationsToControl)
            {
                // -- Priority --
                // assign values based on priority numbering
                //
                //If priority == 0, score += 9
                //if priority == 1, score += 3
                //if priority == 2, score += 1
                //if priority == 3, score += 0.5
                if (_Priority == 0)
                    prioMult = 9;
                else
                    if (_Priority == 1)
                        prioMult = 3;
                    else
                        if (_Priority == 2)
                            prioMult = 1;
                        else prioMult = 0.5;


                // Example: priority 1 with a dice result of 2 gives 3 * (1 + 2) = 9; urgency would
                // make it 90.
                addedScore = prioMult * (1 + _gameNode.BellCurve2Dice());
 
                // urgent gives it a further boost above other goals
                if (this._bUrgent)
                    addedScore *= 10;

                // Capture emphasis multiplies by 3 for priority 0 and by 2 for priority 1; e.g. 90
                // at priority 1 becomes 180.
                if (_Priority < 2 && EmphasizeCapture && loc._side != _side)
                {
					addedScore *= 3 - _Priority;
                }

                // The score is added before the criticality and port steps, so later changes to
                // addedScore do not reach this call.
                loc.AddAIScore(_side, addedScore);

                // -- Criticality --
                // For now, just adjust the locations that are oilsupply and criticality
                if ((loc.OilSupply > 0 || loc.OilInterdiction > 0))
                    loc.dCriticallityForAI = _gameNode.OilSupplyCriticallity();

                // Criticality only rises from here on: Max keeps the highest of oil, sea-lane and
                // bombing values.
                if(loc.SeaLane > 0)
                    loc.dCriticallityForAI = Math.Max(loc.dCriticallityForAI,  _gameNode.SeaLanesCriticallity());

                if (loc.B29Base > 0)
                {
                    if (_stratAI._sideToPlanFor == sides.Allies)
                        loc.dCriticallityForAI = Math.Max(loc.dCriticallityForAI, _gameNode.BombingCriticallityForAllies());
                    else
                        loc.dCriticallityForAI = Math.Max(loc.dCriticallityForAI, _gameNode.BombingCriticallityForJapan());
                }
				
				// -- Ports --
                // Make ports higher priority targets, AI always loves a trap
                //
                if (loc.side != _stratAI._sideToPlanFor && loc.PortValue > 60)
                {
                    // Example: a port value of 80 adds 80 / 5.0 = 16 at a port the planning
                    // side's enemies hold; ports of 60 or less add nothing.
                    loc.AddAIScore(_side, loc.PortValue / 5.0 );
                }
				
				// -- Adjacent to enemy locations
				// Make locations that attack enemy locations a bit hotter.
                addedScore += _stratAI.AdjustScoreForNearbyEnemyActivity(loc, addedScore);

            }
        }

        public void logAI(StrategicAI stratAI)
        {
        }


    }
}
