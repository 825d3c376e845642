using System;
using System.Collections.Generic;
using System.Diagnostics;
using WPPXNA.Elements;
using WPPXNA.AI.AStar;

namespace WPPXNA.AI
{
    /// <summary>
    /// The computer opponent for one side. Each turn PlanTurn takes stock of both sides' forces,
    /// lets the fitting script (Japan only) and the goals score the locations, forms task forces
    /// from ships in port and gives every task force of the side a mission, the way the player's
    /// orders do on the map.
    /// </summary>
    public class StrategicAI
    {
        /// <summary>The side the computer plays.</summary>
        public sides _sideToPlanFor;
        /// <summary>The other (human) side's potential forces, in AI ship value.</summary>
        public double _PotentialPlayerForces;
        /// <summary>Our potential forces divided by the player's.</summary>
        public double AIOverallForceOdds = 1;
        /// <summary>Bias of the AI's battle odds; 1 is neutral, never negative.</summary>
        public double OffenseDefenseBalance = 1;

        private GameNode _gn;
        private List<AIGoal> _goals;
        private List<AIGoal> _transientGoals = new List<AIGoal>();
        private List<AIScript> _scripts = new List<AIScript>();
        private AIScript _activeScript;
        private Dictionary<Location, double> _assigned = new Dictionary<Location, double>();

        public StrategicAI(GameNode gn, sides sideToPlanFor)
        {
            _gn = gn;
            _sideToPlanFor = sideToPlanFor;
            // All four scripts are Japanese plans.
            if (sideToPlanFor == sides.Japan)
            {
                _scripts.Add(new AIIJNGetPearlScript(gn));
                _scripts.Add(new AIIJNRaidBrisbane(gn));
                _scripts.Add(new AIIJNRaidUS(gn));
                _scripts.Add(new AStar.AIIJNOilDrive(gn));
            }
        }

        private sides PlayerSide
        {
            get { return GameNode.Enemy(_sideToPlanFor); }
        }

        /// <summary>Adds a goal that lives for this planning pass only.</summary>
        public void AddTransientGoal(AIGoal goal)
        {
            _transientGoals.Add(goal);
        }

        /// <summary>The ports a side supplies and invades from that it still holds.</summary>
        public List<Location> InvasionPortForSide(sides side)
        {
            List<Location> ports = new List<Location>();
            LocationList locs = _gn.GetLocationList();
            string[] names = side == sides.Japan ? new string[] { "Home Islands" }
                : new string[] { "West Coast", "Brisbane", "Ceylon" };
            foreach (string name in names)
            {
                Location loc = locs == null ? null : locs.GetLocationByName(name);
                if (loc != null && loc.side == side)
                {
                    ports.Add(loc);
                }
            }
            return ports;
        }

        /// <summary>
        /// One of our locations scores a tenth more for every enemy base one route away; the
        /// bonus is added to the location and returned.
        /// </summary>
        public double AdjustScoreForNearbyEnemyActivity(Location loc, double score)
        {
            if (loc.side != _sideToPlanFor)
            {
                return 0;
            }

            double bonus = 0;
            foreach (Location.SeaRouteConnection con in loc.ConnectedBases)
            {
                if (con._locTo != null && con._locTo.side != _sideToPlanFor)
                {
                    bonus += 0.1 * score;
                }
            }
            if (bonus > 0)
            {
                loc.AddAIScore(_sideToPlanFor, bonus);
            }

            return bonus;
        }

        /// <summary>Writes a line of the AI log to the debug output.</summary>
        public void logAIWriteEvent(string text)
        {
            Debug.WriteLine("AI " + _sideToPlanFor + ": " + text);
        }

        /// <summary>
        /// The AI ship value of a side's task forces and of its ships in port at the bases it holds
        /// (ships damaged 61% or more do not count).
        /// </summary>
        public double PotentialForcesForSide(sides side)
        {
            double total = 0;
            OOB oob = _gn.GetOOB(side);
            if (oob != null)
            {
                foreach (TaskForce tf in oob.taskForces)
                {
                    total += tf.AIShipValue();
                }
            }
            LocationList locs = _gn.GetLocationList();
            if (locs != null)
            {
                foreach (Location loc in locs)
                {
                    if (loc.side == side && loc.ShipsInPort != null)
                    {
                        total += loc.ShipsInPort.AIShipValue();
                    }
                }
            }
            return total;
        }

        /// <summary>
        /// The planning pass, run after the player's orders and before the turn resolves: force
        /// picture, script, goals, then missions for all of the side's task forces.
        /// </summary>
        public void PlanTurn()
        {
            LocationList locs = _gn.GetLocationList();
            OOB oob = _gn.GetOOB(_sideToPlanFor);
            if (locs == null || oob == null)
            {
                return;
            }

            if (_goals == null)
            {
                CreateGoals(locs);
            }

            _transientGoals.Clear();
            AssessForces(locs, oob);
            ScoreLocations(locs);
            FormTaskForces(locs, oob);
            AssignMissions(locs, oob);
        }

        private void CreateGoals(LocationList locs)
        {
            _goals = new List<AIGoal>();
            bool japan = _sideToPlanFor == sides.Japan;
            List<string> homes = new List<string>();
            foreach (Location loc in InvasionPortForSide(_sideToPlanFor))
            {
                homes.Add(loc.name);
            }

            AddGoal(locs, "Home", 0, AIGoal.ControlType.ControlAll, homes);
            AddGoal(locs, "Oil", 1, AIGoal.ControlType.ControlAMAP, homes);
            AddGoal(locs, "Sea lanes", japan ? 1u : 2u, AIGoal.ControlType.ControlAMAP, homes);
            AddGoal(locs, "Bombing", 1, AIGoal.ControlType.ControlAMAP, homes);
            AddGoal(locs, "Ports", 3, AIGoal.ControlType.ControlAMAP, homes);
        }

        /// <summary>
        /// Adds the goal of the given name over the locations that fit it (LocationFitsGoal), when
        /// any do; homes are the names of the side's home ports.
        /// </summary>
        private void AddGoal(LocationList locs, string name, uint priority, AIGoal.ControlType control, List<string> homes)
        {
            AIGoal goal = new AIGoal(_gn, this, _sideToPlanFor, name);
            foreach (Location loc in locs)
            {
                if (LocationFitsGoal(name, loc, homes))
                {
                    goal.AddLocToControl(loc.name);
                }
            }
            uint count = (uint)goal._LocationsToControl.Count;
            goal._Priority = priority;
            goal._ControlRequirements = control;
            goal._ControlAtLeastNum = control == AIGoal.ControlType.ControlAll ? count : (count + 1) / 2;
            if (count > 0)
            {
                _goals.Add(goal);
            }
        }

        /// <summary>
        /// Whether a location belongs to the goal of the given name: Home takes the home ports,
        /// Oil the oil sources and interdiction points, Sea lanes the sea lanes, Bombing the B-29
        /// bases and Ports the ports of value 60 or more.
        /// </summary>
        private static bool LocationFitsGoal(string goalName, Location l, List<string> homes)
        {
            switch (goalName)
            {
                case "Home":
                    return homes.Contains(l.name);
                case "Oil":
                    return l.OilSupply > 0 || l.OilInterdiction > 0;
                case "Sea lanes":
                    return l.SeaLane > 0;
                case "Bombing":
                    return l.B29Base > 0;
                case "Ports":
                    return l.PortValue >= 60;
            }
            return false;
        }

        /// <summary>
        /// Fills the force odds and, per location, our ship value and LSTs there and the player's
        /// forces sent to it (task forces bound there in full, forces lying there at half).
        /// </summary>
        private void AssessForces(LocationList locs, OOB oob)
        {
            _PotentialPlayerForces = PotentialForcesForSide(PlayerSide);
            double ours = PotentialForcesForSide(_sideToPlanFor);
            AIOverallForceOdds = _PotentialPlayerForces > 0 ? ours / _PotentialPlayerForces : Math.Max(1, ours);
            OffenseDefenseBalance = AIOverallForceOdds;
            OOB playerOOB = _gn.GetOOB(PlayerSide);
            foreach (Location loc in locs)
            {
                double value = 0;
                double player = 0;
                int lst = 0;
                if (loc.ShipsInPort != null && loc.side == _sideToPlanFor)
                {
                    value = loc.ShipsInPort.AIShipValue();
                    lst = loc.ShipsInPort.NumLST;
                }
                else if (loc.ShipsInPort != null)
                {
                    player = 0.5 * loc.ShipsInPort.AIShipValue();
                }

                foreach (TaskForce tf in oob.taskForces)
                {
                    if (tf.location == loc)
                    {
                        value += tf.AIShipValue();
                        lst += tf.NumLST;
                    }
                }
                if (playerOOB != null)
                {
                    foreach (TaskForce tf in playerOOB.taskForces)
                    {
                        if (tf.destination == loc && tf.Mission != ShipGroup.MissionType.None)
                        {
                            player += tf.AIShipValue();
                        }
                        else if (tf.location == loc)
                        {
                            player += 0.5 * tf.AIShipValue();
                        }
                    }
                }
                loc._availableShipValue = value;
                loc._availableLST = (ushort)lst;
                loc.AIWeightedPlayerFactorsAssigned = player;
                loc._FetchTransports = false;
            }
        }

        /// <summary>
        /// Keeps the active script while it fits, else activates one of the other fitting scripts
        /// at random. The script scores first (it clears the scores), then the goals and their
        /// transient goals.
        /// </summary>
        private void ScoreLocations(LocationList locs)
        {
            AIScript ended = null;
            if (_activeScript != null && !_activeScript.IsAppropriate())
            {
                logAIWriteEvent("script ends");
                _activeScript.Deactivate();
                ended = _activeScript;
                _activeScript = null;
            }
            if (_activeScript == null)
            {
                List<AIScript> fitting = new List<AIScript>();
                foreach (AIScript script in _scripts)
                {
                    if (script != ended && script.IsAppropriate())
                    {
                        fitting.Add(script);
                    }
                }
                if (fitting.Count > 0)
                {
                    _activeScript = fitting[_gn.rand.Next(fitting.Count)];
                    _activeScript.Activate();
                }
            }
            if (_activeScript != null)
            {
                _activeScript.ScoreLocations();
            }
            else
            {
                ClearScores(locs);
            }

            foreach (AIGoal goal in _goals)
            {
                goal._bUrgent = IsGoalUrgent(goal);
                goal.CreateTransientGoals();
            }
            foreach (AIGoal goal in _goals)
            {
                goal.ScoreLocations();
            }

            foreach (AIGoal goal in _transientGoals)
            {
                goal.ScoreLocations();
            }

            // Caution for the battle AI: low on the script's route, high elsewhere.
            foreach (Location loc in locs)
            {
                double aggressiveness = 0.5;
                if (_activeScript != null)
                {
                    loc.AddAIScore(_sideToPlanFor, _activeScript.ScoreLocation(loc));
                    aggressiveness = _activeScript.GetAggressivenessForOperation(loc);
                }
                loc._AIOptionValue1 = 1 - aggressiveness;
                loc._AIOptionValue2 = 1 - aggressiveness;
            }
        }

        private bool IsGoalUrgent(AIGoal goal)
        {
            bool japan = _sideToPlanFor == sides.Japan;
            switch (goal._Name)
            {
                case "Oil":
                    return japan && _gn.IsOilSupplyCritical();
                case "Sea lanes":
                    return _gn.IsSeaLanesCritical();
                case "Bombing":
                    return japan ? _gn.IsBombingCriticalForJapan() : _gn.IsBombingCriticalForAllies();
            }
            return false;
        }

        /// <summary>
        /// As AIScript.ClearLocScores: clears our side's scores and gives each base its owner's
        /// defence score (10% of port value, or of 100 - port value when surrounded by friends).
        /// </summary>
        private void ClearScores(LocationList locs)
        {
            foreach (Location loc in locs)
            {
                double attack = loc.side == _sideToPlanFor ? loc._AttackScore : 0;
                double defend = loc.side == _sideToPlanFor ? 0 : loc._DefendScore;
                loc.ClearAIScores();
                loc._AttackScore = attack;
                loc._DefendScore = defend;
                loc.AddAIScore(loc.side, 0.1 * (loc.SurroundedByFriendlyBases() ? 100 - loc.PortValue : loc.PortValue));
            }
        }

        /// <summary>
        /// At each of our bases, ships in port fit for sea (damage under 30%) form a task force of
        /// warships and one of LSTs; damaged ships and cargo ships stay in port.
        /// </summary>
        private void FormTaskForces(LocationList locs, OOB oob)
        {
            foreach (Location loc in locs)
            {
                if (loc.side != _sideToPlanFor || loc.FreezeForces || loc.ShipsInPort == null)
                {
                    continue;
                }

                List<Ship> warships = new List<Ship>();
                List<Ship> lsts = new List<Ship>();
                foreach (Ship s in loc.ShipsInPort)
                {
                    if (s.IsSunk || s.DamagePct >= 0.3 || s.Type == Ship.type.AK)
                    {
                        continue;
                    }

                    (s.Type == Ship.type.LST ? lsts : warships).Add(s);
                }
                foreach (List<Ship> ships in new List<Ship>[] { warships, lsts })
                {
                    TaskForce tf = ships.Count > 0 ? oob.CreateTF(loc, null) : null;
                    if (tf == null)
                    {
                        continue;
                    }

                    IList<Ship> addList = tf;
                    foreach (Ship s in ships)
                    {
                        addList.Add(s);
                    }
                }
            }
        }

        /// <summary>
        /// Shares our forces out over the locations in proportion to their scores (a base short of
        /// its required patrol adds the shortfall). Strongest task forces choose first; each takes
        /// the location with the largest unmet share that it may reach by a path its check accepts
        /// and that allows a mission. Invasion forces go only to invasion targets that warships
        /// already sail for, or else to a base fetching transports. A task force with nothing to do
        /// patrols its own base; one that already has a mission keeps it.
        /// </summary>
        private void AssignMissions(LocationList locs, OOB oob)
        {
            AStar.AStar astar = new AStar.AStar();
            List<TaskForce> tfs = new List<TaskForce>();
            foreach (TaskForce tf in oob.taskForces)
            {
                if (tf.location != null && tf.NumShips > 0 && !tf.location.FreezeForces)
                {
                    tfs.Add(tf);
                }
            }
            tfs.Sort(new TaskForceOrder());
            double totalScore = 0;
            foreach (Location loc in locs)
            {
                totalScore += Math.Max(0, loc.AIScoreForSide(_sideToPlanFor));
            }

            double forces = PotentialForcesForSide(_sideToPlanFor);
            _assigned.Clear();

            // Orders the side already has (the scenario's opening moves) stand.
            List<TaskForce> standing = new List<TaskForce>();
            foreach (TaskForce t in tfs)
            {
                if (t.Mission != ShipGroup.MissionType.None && t.destination != null)
                {
                    standing.Add(t);
                }
            }
            foreach (TaskForce tf in standing)
            {
                if (tf.MissionPath == null && tf.destination != tf.location)
                {
                    tf.MissionPath = astar.FindPath(tf.location, tf.destination, tf);
                }

                AddAssigned(tf.destination, tf);
                tfs.Remove(tf);
            }
            foreach (TaskForce tf in tfs)
            {
                List<KeyValuePair<double, Location>> choices = new List<KeyValuePair<double, Location>>();
                foreach (Location loc in locs)
                {
                    double need = UnmetNeed(tf, loc, totalScore, forces);
                    if (need > 0 && MissionFor(tf, loc) != ShipGroup.MissionType.None)
                    {
                        choices.Add(new KeyValuePair<double, Location>(need, loc));
                    }
                }
                choices.Sort(new ChoiceOrder());
                bool ordered = false;
                foreach (KeyValuePair<double, Location> choice in choices)
                {
                    if (ordered = GiveOrder(astar, tf, choice.Value))
                    {
                        break;
                    }
                }
                if (!ordered && tf.location.side == _sideToPlanFor)
                {
                    GiveOrder(astar, tf, tf.location);
                }
            }
        }

        private double UnmetNeed(TaskForce tf, Location loc, double totalScore, double forces)
        {
            double assigned;
            _assigned.TryGetValue(loc, out assigned);
            if (tf.IsInvasionForce)
            {
                if (loc.side == _sideToPlanFor)
                {
                    return loc._FetchTransports ? 1 : 0;
                }

                return assigned > 0 ? 1 + loc.AIScoreForSide(_sideToPlanFor) : 0;
            }
            double score = Math.Max(0, loc.AIScoreForSide(_sideToPlanFor));
            double need = (totalScore > 0 ? score / totalScore * forces : 0) - assigned;
            if (loc.side == _sideToPlanFor && loc.PatrolRequired > 0)
            {
                need += Math.Max(0, loc.RequiredPatrolSize - loc.PatrolTarget);
            }

            return need;
        }

        /// <summary>As the map allows: patrol at our bases, invade with an invasion force where the
        /// AI may attempt it, raid otherwise unless offensive missions are barred.</summary>
        private ShipGroup.MissionType MissionFor(TaskForce tf, Location dest)
        {
            if (dest.side == _sideToPlanFor)
            {
                return ShipGroup.MissionType.Patrol;
            }

            if (tf.DissallowOffensiveMissions)
            {
                return ShipGroup.MissionType.None;
            }

            if (tf.IsInvasionForce)
            {
                return dest.InvasionAllowed && dest._aiAttempInvasion ? ShipGroup.MissionType.Invade : ShipGroup.MissionType.None;
            }

            return ShipGroup.MissionType.Raid;
        }

        /// <summary>
        /// Orders tf to dest when its path check accepts the path (Ok or NoReturn), setting
        /// destination before mission as the map does.
        /// </summary>
        private bool GiveOrder(AStar.AStar astar, TaskForce tf, Location dest)
        {
            tf.SetAllowTravelThroughEnemyBase(false);
            List<IPathable> path = astar.FindPath(tf.location, dest, tf);
            PathStepType check = tf.CheckEntirePath(path, dest);
            if (check != PathStepType.Ok && check != PathStepType.NoReturn)
            {
                return false;
            }

            ShipGroup.MissionType mission = MissionFor(tf, dest);
            tf.destination = dest;
            tf.Mission = mission;
            tf.MissionPath = path;
            if (tf.Mission != mission)
            {
                return false;
            }

            AddAssigned(dest, tf);
            logAIWriteEvent(tf.name + " " + mission + " " + dest.name);
            return true;
        }

        private void AddAssigned(Location dest, TaskForce tf)
        {
            double assigned;
            _assigned.TryGetValue(dest, out assigned);
            _assigned[dest] = assigned + tf.AIShipValue();
        }

        /// <summary>
        /// Order in which task forces choose: warships before invasion forces, and within each
        /// the larger AI ship value first.
        /// </summary>
        private class TaskForceOrder : IComparer<TaskForce>
        {
            public int Compare(TaskForce a, TaskForce b)
            {
                if (a.IsInvasionForce != b.IsInvasionForce)
                {
                    return a.IsInvasionForce ? 1 : -1;
                }

                return b.AIShipValue().CompareTo(a.AIShipValue());
            }
        }

        /// <summary>Order of a task force's choices: the largest unmet need first.</summary>
        private class ChoiceOrder : IComparer<KeyValuePair<double, Location>>
        {
            public int Compare(KeyValuePair<double, Location> a, KeyValuePair<double, Location> b)
            {
                return b.Key.CompareTo(a.Key);
            }
        }
    }
}
