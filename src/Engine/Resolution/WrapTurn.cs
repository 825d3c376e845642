/*
 * Closes a game turn in a single pass on the first Update call. Each location takes its remaining
 * arrivals and any change of owner, gets repairs, and has its patrol requirement raised or run
 * down. Scores are then updated, and a winner ends the game. Otherwise, sunken ships and battle
 * stars are recorded, both sides' task forces are reset, amphibious and cargo ships are queued,
 * British ships may withdraw, and next turn's reinforcements are placed in ports. MarkComplete
 * then autosaves, runs automatic patrols and advances the turn counter, whether or not the game
 * was won.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using WPPXNA.Elements;


namespace WPPXNA.Engine.Resolution
{
    public class WrapTurn : ResolutionStep
    {
        public WrapTurn()
            : base("WrapTurn") { }

        /// <summary>
        /// Passes no location and day 0 to the base, since this step covers every location.
        /// </summary>
        public WrapTurn(GameNode gn) : base("WrapTurn", gn, null, 0)
        {
            _gameNode = gn;
            
        }

        /// <summary>
        /// Gives the fallback port for reinforcements: Home Islands for Japan, West Coast for any
        /// other side, and null when no list is given.
        /// </summary>
        private Location DefaultPortForSide(LocationList locList, sides sideToCheck)
        {
            if (locList == null)
                return null;

            if(sideToCheck == sides.Japan)
                return locList.GetLocationByName("Home Islands");
            else
                return locList.GetLocationByName("West Coast");                        
        }

        public override void Update(GameTime gameTime)
        {
            TimerUpdate();
            if (bFirstUpdate == true)
            {                
                LocationList ll = _gameNode.GetLocationList();                
                // Cleanup for each location runs before UpdateScores and CheckForVictory.
                foreach (Location loc in ll)
                {

                    loc.AddAllRemainingArrivals();

                    // A NewSide that differs from side flips ownership and records the base in the
                    // changed-hands list.
                    if (loc.NewSide != loc.side)
                    {
                        loc.side = loc.NewSide;
                        _gameNode.AddBaseToChangedHandsList(loc);
                    }


                    loc.InvasionProgress = 0;
                    loc.RepairShipsInPort();
                    loc.RepairPort(_gameNode);
                    loc.ExpandLBA();
                    
                    loc.FreezeForces = false;
                    // A raided base that can't be invaded needs patrols. The host rolls a count
                    // only when none is pending, so repeated raids don't stack. Japanese bases get
                    // no roll while CurrentBomberBases(false) is nonzero.
                    if (loc.RaidedThisTurn == true && loc.InvasionAllowed == false)
                    {
                        if ((loc.side != sides.Japan || (_gameNode.CurrentBomberBases(false) == 0)) && IsNetClient == false)
                        {
                            if (loc.PatrolRequired == 0)
                            {
                                // The cast truncates. For example, a dice value of 0.5 gives 1 +
                                // 2.45 = 3.45, which becomes 3.
                                loc.PatrolRequired = (uint)(1 + _gameNode.BellCurve2Dice() * 4.9);
                            }                            
                        }
                    }
                    else if (loc.PatrolRequired > 0)
                    {
                        // Without a qualifying raid, the requirement counts down by one per turn.
                        // On Japanese bases, while CurrentBomberBases(false) is nonzero, it is
                        // cleared outright.
                        if (loc.side != sides.Japan || (_gameNode.CurrentBomberBases(false) == 0))
                            loc.PatrolRequired--;
                        else
                            loc.PatrolRequired = 0;
                    }
                    // Cleared so that next turn's raid check starts fresh.
                    loc.RaidedThisTurn = false;
                }

                _gameNode.UpdateScores();

                // A winner ends the game and skips all next-turn preparation, but MarkComplete
                // below still runs.
                sides winner = _gameNode.CheckForVictory();
                if (winner != sides.None)
                {
                    _gameNode.Winner = winner;
                    _gameNode.theApp.EndGame();
                    _gameNode.theApp.ShowMainMap(false);
                }
                else
                {
                    RecordSunkenShips();

                    FinalizeBattleStarAwards();
                    PrepareTaskForcesForNextTurn();

                    // Both reinforcement-location lists are emptied here, so after this pass they
                    // hold only the ports filled below for the coming turn.
                    _gameNode.TakeReplacements();
                    _gameNode.reinforcementLocsThisTurn.Clear();
                    _gameNode.netClientReinforcementLocsThisTurn.Clear();
                    
                    CheckForBritishWithdrawls();

                    // Reinforcements for turn + 1 are placed only while the current turn is below
                    // MaxTurnNumber. For example, at turn 5 the turn-6 list is placed now.
                    if (_gameNode.turn < _gameNode.MaxTurnNumber)
                    {
                        ReinforcementList nextTurnReins = _gameNode.reinforcementsByTurn[_gameNode.turn + 1];
                        if (nextTurnReins != null)
                        {
                            List<Ship> finalizedList = new List<Ship>();
                            LocationList locList = _gameNode.GetLocationList();
                            // Every ship's name is finalized before any ship is placed.
                            foreach (Ship shipToReinforce in nextTurnReins)
                            {                                
                                shipToReinforce.FinalizeName();
                                finalizedList.Add(shipToReinforce);
                            }

                            foreach (Ship shipToReinforce in finalizedList)
                            {
                                IList<Ship> shiplist = null;
                                Location targetPort = locList.GetLocationByName(shipToReinforce.locName);
                                // A ship whose named port is missing or held by another side goes
                                // to its side's default port. If that also yields null, the ship
                                // is not placed.
                                if (targetPort == null || targetPort.side != shipToReinforce.side)
                                {
                                    targetPort = DefaultPortForSide(locList, shipToReinforce.side);
                                }

                                if (targetPort != null)
                                {
                                    shiplist = targetPort.ShipsInPort;
                                    shiplist.Add(shipToReinforce);

                                    // Cargo ships (AK) are placed silently. Other ships add their
                                    // port name once: to the local list when their side is
                                    // PlayingSide, or to the net client's list otherwise.
                                    if (shipToReinforce.Type != Ship.type.AK)
                                    {
                                        if (shipToReinforce.side == _gameNode.PlayingSide)
                                        {
                                            if (_gameNode.reinforcementLocsThisTurn.Contains(targetPort.name) == false)
                                                _gameNode.reinforcementLocsThisTurn.Add(targetPort.name);
                                        }
                                        else
                                        {
                                            if (_gameNode.netClientReinforcementLocsThisTurn.Contains(targetPort.name) == false)
                                                _gameNode.netClientReinforcementLocsThisTurn.Add(targetPort.name);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Invasion and raid targets are cleared for every location after the
                    // reinforcements are placed.
                    foreach (Location loc in ll)
                    { 
                        loc.InvasionTarget = 0;
                        loc.RaidTarget = 0;
                    }

                    // Both OOBs compute their patrol value before the loop, so each patrolled base
                    // can take its side's value. Any base not held by the Allies takes the
                    // Japanese value. Only the Allied OOB has offensive missions re-allowed here.
                    OOB alliedOOB = _gameNode.GetOOB(sides.Allies);
                    alliedOOB.CalcRequiredPatrolValue();
                    alliedOOB.DissallowOffensiveMissions = false;
                    OOB japOOB = _gameNode.GetOOB(sides.Japan);
                    japOOB.CalcRequiredPatrolValue();
                    foreach (Location loc in ll)
                    {
                        if (loc.PatrolRequired > 0)
                            if (loc.side == sides.Allies)
                                loc.RequiredPatrolSize = alliedOOB.RequiredPatrolValue;
                            else
                                loc.RequiredPatrolSize = japOOB.RequiredPatrolValue;
                    }

                    _gameNode.theApp.PlayRandomMusic();
                }

                // Runs in both branches. Clearing bFirstUpdate afterwards leaves later Update
                // calls doing nothing but TimerUpdate.
                MarkComplete();
                bFirstUpdate = false;
            }
        }

        /// <summary>
        /// Autosaves, runs automatic patrols and computes IJN control vectors before IncrementTurn,
        /// so all three see the old turn number.
        /// </summary>
        public override void MarkComplete()
        {
            _gameNode.theApp.AutosaveCurrentGame();
            _gameNode.AutoPatrolTFs();            
            _gameNode.CalcIJNControlVectors();

            _gameNode.IncrementTurn();
            base.MarkComplete();
        }

        /// <summary>
        /// Host only. Schedules a replacement LST under the lost ship's name, with a delay that
        /// depends on side and turn; a delay of 50 or more means no replacement. For example, Japan
        /// on turn 10 with a roll of 0.3 gets 4, so the LST is due on turn 14. The Allies before
        /// turn 7 get 99, so no replacement.
        /// </summary>
        protected void MaybeAddReplacementLST(Ship s)
        {
            if (!IsNetClient)
            {
                OOB oob = _gameNode.GetOOB(s.side);
                uint turnsToArrive = 9;

                if (oob.side == sides.Japan)
                {
                    if (_gameNode.turn < 6)
                        turnsToArrive = (uint)(_gameNode.rand.NextDouble() < 0.5 ? 1 : 2);
                    else if (_gameNode.turn < 24)
                        // we want to add lst's during high demand periods
                        turnsToArrive = (uint)(_gameNode.rand.NextDouble() < 0.5 ? 4 : 6);
                    else
                        turnsToArrive = 9;
                }
                else
                {
                    if (_gameNode.turn < 7)
                        turnsToArrive = 99;
                    else if (_gameNode.turn < 18)
                        // we want to add lst's during high demand periods
                        turnsToArrive = (uint)(_gameNode.rand.NextDouble() < 0.5 ? 4 : 6);
                    else
                        turnsToArrive = (uint)(_gameNode.rand.NextDouble() < 0.5 ? 2 : 4);
                }

                if (oob != null && turnsToArrive < 50)
                    oob.AddFutureLST(s.name, _gameNode.turn + turnsToArrive);
            }
        }

        /// <summary>
        /// LSTs below a troop strength of 100 are lost with a chance that grows as strength falls.
        /// chanceBeached is uniform in [80, 105), so strength under 80 is always lost, strength 90
        /// is lost with chance (105 - 90) / 25 = 0.6, and strength 100 or more is kept.
        /// </summary>
        private void RemoveLSTsUsedInInvasion(TaskForce tf, OOB oob)
        {
            List<Ship> toBeRemoved = new List<Ship>();
            foreach (Ship s in tf)
            {

                if (s.Type == Ship.type.LST)
                {
                    if (s.TroopStrength < 100)
                    {
                        // Some small chance things go wrong, and LST's are sunk:
                        double chanceBeached = 80 + 25 * _gameNode.rand.NextDouble();
                        if (chanceBeached > s.TroopStrength)
                            toBeRemoved.Add(s);
                    }
                }
            }

            // We remove in a seperate loop, because otherwise we wind up
            // prematurely advancing past some of the other ships that decremented
            // as we remove the first one.
            IList<Ship> shipList = tf;
            // Each lost LST leaves both the task force and the OOB before a replacement is
            // considered.
            foreach (Ship s in toBeRemoved)
            {
                shipList.Remove(s);
                oob.RemoveChild(s);
                MaybeAddReplacementLST(s);
            }            
        }
        /// <summary>
        /// Removes at most one cargo ship per call: the first AK found among the OOB's children. It
        /// is taken out of its group, if any, and then out of the OOB.
        /// </summary>
        private void RemoveAKs(OOB oob)
        {
            Ship ak = null;
            foreach(Element e in oob.children)
                if (e is Ship)
                {
                    Ship s = e as Ship;
                    if (s.Type == Ship.type.AK) {
                        ak = s;
                        break;
                    }
                }

            if (ak != null)
            {
                ShipGroup sg = ak.currentGroup;
                if (sg != null)
                {
                    IList<Ship> list = sg;
                    list.Remove(ak);
                }
                oob.RemoveChild(ak);                
            }            
        }

        /// <summary>
        /// Stamps the current turn on sunk ships whose TurnSunk is still 0, then records only ships
        /// sunk this turn, so a ship sunk on an earlier turn is not recorded again.
        /// </summary>
        private void RecordSunkenShipsForOOB(OOB oob)
        {
            List<Ship> shipsToRecord = new List<Ship>();
            foreach (Element e in oob.children)
            {
                if (e is Ship)
                {
                    Ship s = e as Ship;
                    if (s.IsSunk)
                    {
                        if (s.TurnSunk == 0)
                            s.TurnSunk = _gameNode.turn;

                        if (s.TurnSunk == _gameNode.turn)
                            shipsToRecord.Add(s);
                    }
                }
            }

            // Recording happens only after the scan of oob.children is complete.
            foreach (Ship s in shipsToRecord)
            {
                _gameNode.RecordSunkenShip(s);
            }
        }

        private void RecordSunkenShips()
        {
            OOB oob = _gameNode.GetOOB(sides.Japan);
            RecordSunkenShipsForOOB(oob);

            oob = _gameNode.GetOOB(sides.Allies);
            RecordSunkenShipsForOOB(oob);
        }

        /// <summary>
        /// Turns the per-turn flag into a permanent star and clears it, so a ship gains at most one
        /// star per turn.
        /// </summary>
        private void FinalizeBattleStarAwardsForOOB(OOB oob)
        {
            foreach (Element e in oob.children)
            {
                if (e is Ship)
                {
                    Ship s = e as Ship;
                    if (s._battleStarAwardedThisTurn)
                    {
                        s._battleStars++;
                        s._battleStarAwardedThisTurn = false;
                    }
                }
            }
        }

        private void FinalizeBattleStarAwards()
        {
            OOB oob = _gameNode.GetOOB(sides.Japan);
            FinalizeBattleStarAwardsForOOB(oob);

            oob = _gameNode.GetOOB(sides.Allies);
            FinalizeBattleStarAwardsForOOB(oob);
        }
        /// <summary>
        /// Host only. Queues emergency LSTs for Japanese oil or bombing losses, or for Allied sea
        /// lanes. For Japan, the counts from both causes add up, while the bombing branch, when it
        /// applies, sets the delay. For example, an oil change of -2 with OilScore 3 gives 2 LSTs
        /// in 1 turn, and 2 bomber bases with StrategicBombingScore 20 add 2 more, so 4 LSTs are
        /// due next turn.
        /// </summary>
        private void AddEmergencyAmphibs(OOB oob)
        {
            if (IsNetClient == false)
            {
                if (oob != null)
                {
                    uint turnsNeeded = 0;
                    uint lstLost = 0;
                    if (oob.side == sides.Japan)
                    {                    
                        if (_gameNode.OilSupplyChange(true) < 0)
                        {
                            if (_gameNode.OilScore < 4)
                            {
                                turnsNeeded = 1; 
                                lstLost += (uint)Math.Abs(_gameNode.OilSupplyChange(true));
                            }
                            else if (_gameNode.OilScore < 20)
                            {
                                turnsNeeded = 3;
                                lstLost += 1;
                            }
                            else
                            {
                                turnsNeeded = 6;
                                lstLost += 1;
                            }
                        }

                        if (_gameNode.CurrentBomberBases(true) > 0)
                        {
                            if (_gameNode.StrategicBombingScore > 15)
                            {
                                turnsNeeded = 1;
                                lstLost += _gameNode.CurrentBomberBases(true);  // +1 for each bomber base, currently
                            }
                            else if (_gameNode.StrategicBombingScore > 5)
                            {
                                turnsNeeded = 3;                                
                                lstLost += 1;
                            }
                            else
                            {
                                turnsNeeded = 3;                                
                                lstLost += 1;
                            }
                        }
                    }
                    else
                    {
                        // For the Allies, a SeaLanesScore above 3 brings 3 LSTs, while closed sea
                        // lanes bring 1, both due next turn.
                        if (_gameNode.SeaLanesScore > 3)
                        {
                            turnsNeeded = 1;                            
                            lstLost += 3;
                        }
                        else if (_gameNode.AreSeaLanesOpen(true) == false)
                        {
                            turnsNeeded = 1;                            
                            lstLost += 1;
                        }
                    }

                    // Each emergency LST is added with an empty name at turn + turnsNeeded; a
                    // count of zero adds none.
                    while (lstLost > 0)
                    {
                        oob.AddEmergencyLST("", _gameNode.turn + turnsNeeded);
                        lstLost--;
                    }
                }
            }
        }

        /// <summary>
        /// Host only. Adds one AK due next turn.
        /// </summary>
        private void AddAKs(OOB oob)
        {
            if (IsNetClient == false)
            {
                if (oob != null)
                {
                    oob.AddAK(_gameNode.turn + 1);
                }
            }
        }

        /// <summary>
        /// Returns 0 for a null or sunk ship, or for one arriving on or after the current turn.
        /// Otherwise it returns the turns since arrival; for example, arriving on turn 3 with the
        /// current turn at 11 gives 8.
        /// </summary>
        private uint TurnsPresent(Ship s)
        {
            uint numTurns = 0;
            if (s != null && !s.IsSunk && s.Arrives < _gameNode.turn)
                numTurns = _gameNode.turn - s.Arrives;
            return numTurns;
        }

        /// <summary>
        /// Rolls for each Royal Navy ship in the Allied OOB that is not yet withdrawn, with a
        /// chance set by its type and TurnsPresent. Each withdrawn ship leaves its group; a task
        /// force left empty is disbanded. The ship is then handed to AddWithdrawnShip with next
        /// turn as its withdrawal turn.
        /// </summary>
        protected void CheckForBritishWithdrawls()
        {
            uint numFriendlyShipsSunk = 0;
            // Reset every turn; it is set again only by the Ceylon rolls below.
            _gameNode._penaltyForSunkenBritishWithdrawals = false;
            OOB alliedOOB = _gameNode.GetOOB(sides.Allies);
            if (alliedOOB != null)
            {
                List<Ship> shipsToWithdraw = new List<Ship>();

                foreach (Element e in alliedOOB.children)
                {
                    if (e is Ship && e.Nationality == nationality.RN)
                    {
                        Ship ship = e as Ship;
                        if (ship.IsWithdrawn == false)
                        {
                            double chanceWithdraw = 0;

                            // Britain will withdraw parts of its navy if pressed for a long enough period:                
                            switch (ship.Type)
                            {
                                // Battleships and battlecruisers face an 80% roll on every turn
                                // after 7 turns present.
                                case Ship.type.BB:
                                case Ship.type.BC:
                                    if (TurnsPresent(ship) > 7)
                                        chanceWithdraw = 0.8;
                                    break;
                                // Heavy cruisers get a 40% roll exactly at 10 turns present, then
                                // 5% on each later turn.
                                case Ship.type.CA:
                                    if (TurnsPresent(ship) == 10)
                                        chanceWithdraw = 0.4;
                                    else if (TurnsPresent(ship) > 10)
                                        chanceWithdraw = 0.05;
                                    break;
                                // Light cruisers face an 11% roll on every turn after 5 turns
                                // present.
                                case Ship.type.CL:
                                    if (TurnsPresent(ship) > 5)
                                        chanceWithdraw = 0.11;
                                    break;
                                // Carriers get a 20% roll exactly at 5 turns present, then 5% on
                                // each later turn.
                                case Ship.type.CV:
                                case Ship.type.CVL:
                                    if (TurnsPresent(ship) == 5)
                                        chanceWithdraw = 0.2;
                                    else if (TurnsPresent(ship) > 5)
                                        chanceWithdraw = 0.05;
                                    break;
                                default:
                                    chanceWithdraw = 0;
                                    break;
                            }

                            if (_gameNode.rand.NextDouble() < chanceWithdraw)
                            {
                                if (ship.IsSunk == false)
                                    shipsToWithdraw.Add(ship);
                                else
                                {
                                    if (ship.Type == Ship.type.CV || ship.Type == Ship.type.BB)
                                        ++numFriendlyShipsSunk;
                                }
                            }
                        }
                    }
                }

                // Recorded as next turn, matching TurnWithdrawnFromTheater below.
                if (shipsToWithdraw.Count > 0)
                    _gameNode._lastTurnWithBritishWithdrawls = _gameNode.turn + 1;
                foreach (Ship ship in shipsToWithdraw)
                {
                    if (ship.currentGroup != null)
                    {
                        ShipGroup sg = ship.currentGroup;
                        IList<Ship> sgl = sg;
                        sgl.Remove(ship);
                        // Only a task force is disbanded when emptied; other ship groups are left
                        // as they are.
                        if (sg.NumShips == 0)
                        {
                            TaskForce tf = sg as TaskForce;
                            if (tf != null)
                                tf.Disband();
                        }
                    }
                    ship.currentGroup = null;
                    ship.TurnWithdrawnFromTheater = _gameNode.turn + 1;
                    _gameNode.AddWithdrawnShip(ship);                    
                }

                // Each counted ship has an even chance to set the penalty flag and add one to
                // Ceylon's PatrolRequired.
                if (numFriendlyShipsSunk > 0)
                {
                    LocationList locList = _gameNode.GetLocationList();
                    if (locList != null)
                    {
                        Location ceylonLoc = locList.GetLocationByName("Ceylon");
                        if (ceylonLoc != null)
                        {
                            for (int i = 0; i < numFriendlyShipsSunk; i++)
                            {
                                if (_gameNode.rand.NextDouble() > 0.5)
                                {
                                    _gameNode._penaltyForSunkenBritishWithdrawals = true;
                                    ceylonLoc.PatrolRequired++;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true as soon as any ship is crippled.
        /// </summary>
        protected bool HasCripples( TaskForce tf)
        {
            IList<Ship> list = tf;
            foreach (Ship s in list)
            {
                if (s.IsCrippled)
                    return true;
            }
            return false;
        }

        // Puts the damaged ships in a new task force of the specified oob
        protected TaskForce DetachDamagedShips(TaskForce tf, OOB oob)
        {
            // Returns null when tf has no crippled ships. The new task force is created on the
            // first cripple, at tf's location and with tf's destination.
            TaskForce brokenTF = null;
            IList<Ship> brokenTFlist = null;
            IList<Ship> oldList = tf;

            // Collect them in the first pass and add them
            // in the second, so the task force is not
            // changed while it is being enumerated
            List<Ship> damagedShips = new List<Ship>();

            foreach (Ship s in oldList)
            {
                if (s.IsCrippled)
                {
                    damagedShips.Add(s);
                }
            }

            foreach (Ship s in damagedShips)
            {                
                if (brokenTF == null)
                {
                    brokenTF = oob.CreateTF(tf.location, null);
                    brokenTF.destination = tf.destination;
                    // Adding a crippled ship to the new task force takes it out of the old one
                    // (ShipGroup's Add leaves the ship's current group).
                    brokenTFlist = brokenTF;
                }
                brokenTFlist.Add(s);
            }
            return brokenTF;
        }

        /// <summary>
        /// Task forces are gathered before any are split, so oob.taskForces is not enumerated while
        /// CreateTF runs. Only task forces holding cripples are passed on, so DetachDamagedShips
        /// returns a task force here, and each group of cripples heads to the nearest friendly
        /// port.
        /// </summary>
        private void DetachCripples(OOB oob)
        {
            List<TaskForce> tfList = new List<TaskForce>();
            foreach (TaskForce tf in oob.taskForces)
            {
                if (HasCripples(tf))
                {
                    tfList.Add(tf);
                }
            }

            foreach (TaskForce tf in tfList)
            {
                TaskForce brokenTF = DetachDamagedShips(tf, oob);
                brokenTF.ReturnToNearestFriendlyPort();
            }
        }

        /// <summary>
        /// Order matters: the AK is removed and cripples are split off before LST losses are taken.
        /// A task force left with no ships is disbanded after the loop. Others with no cripples
        /// return to base, and the non-playing side's task forces also lose their mission and
        /// destination. Per-turn flags are cleared on every task force.
        /// </summary>
        private void PrepareTaskForcesInOOBForNextTurn(OOB oob)
        {
            if (oob != null)
            {
                RemoveAKs(oob);
                DetachCripples(oob);

                List<TaskForce> toBeRemoved = new List<TaskForce>();

                foreach (TaskForce tf in oob.taskForces)
                {
                    RemoveLSTsUsedInInvasion(tf, oob);
                    if (tf.NumShips < 1)
                        toBeRemoved.Add(tf);
                    else if (HasCripples(tf) == false)
                    {
                        tf.ReturnToBase();
                        if (oob.side != _gameNode.PlayingSide)
                        {
                            tf.Mission = ShipGroup.MissionType.None;
                            tf.destination = null;
                        }                        
                    }
                    tf.IsWithdrawing = false;
                    tf.ReactionDestination = null;
                    tf._playerAssignedMissionThisTurn = false;
                }

                // Separate loop so we don't skip something in the first loop due to indexing issues.
                foreach (TaskForce tf in toBeRemoved)
                {
                    tf.Disband();
                }
            }
        }

        /// <summary>
        /// Japan is prepared before the Allies. For each side, emergency LSTs and the AK are queued
        /// after its task forces are reset.
        /// </summary>
        private void PrepareTaskForcesForNextTurn()
        {
            OOB oob;
            oob = _gameNode.GetOOB(sides.Japan);
            PrepareTaskForcesInOOBForNextTurn(oob);
            AddEmergencyAmphibs(oob);
            AddAKs(oob);
            oob = _gameNode.GetOOB(sides.Allies);
            PrepareTaskForcesInOOBForNextTurn(oob);
            AddEmergencyAmphibs(oob);
            AddAKs(oob);
        }

    }
}
