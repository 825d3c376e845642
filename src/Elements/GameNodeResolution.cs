using System.Collections.Generic;
using WPPXNA.Engine.Resolution;

namespace WPPXNA.Elements
{
    /// <summary>
    /// Turn resolution: the stack of pending resolution steps and the step now running.
    /// </summary>
    public partial class GameNode
    {
        /// <summary>Turns this demo plays; wrapping the last one shows BuyFullGame instead of the next.</summary>
        private const uint DemoTurns = 4;

        /// <summary>Set when a battle starts; the next turn's message reports a month without combat.</summary>
        public bool _CombatThisTurn;

        private readonly Stack<ResolutionStep> _resolutionSteps = new Stack<ResolutionStep>();
        private ResolutionStep _curStep;
        private uint _netSeqID;
        private uint _turnsWrapped;

        /// <summary>Puts a step on top of the stack: it runs right after the current step.</summary>
        public void PushResolutionStep(ResolutionStep step)
        {
            _resolutionSteps.Push(step);
        }

        /// <summary>The step that will run after the current one, or null.</summary>
        public ResolutionStep PeekNextStep()
        {
            return _resolutionSteps.Count > 0 ? _resolutionSteps.Peek() : null;
        }

        /// <summary>
        /// The running step. Once it is complete the next step is popped; null when every step
        /// has run.
        /// </summary>
        public ResolutionStep CurStep
        {
            get
            {
                while (_curStep == null || _curStep.IsComplete)
                {
                    if (_resolutionSteps.Count == 0)
                    {
                        return _curStep = null;
                    }

                    _curStep = _resolutionSteps.Pop();
                }
                return _curStep;
            }
        }

        /// <summary>A new sequence id for a step sent to a net client.</summary>
        public uint NextNetSeqID
        {
            get { return ++_netSeqID; }
        }

        /// <summary>The current or a pending step with this sequence id, or null.</summary>
        public ResolutionStep GetClientResStep(uint seqID)
        {
            if (CurStep != null && _curStep.NetSeqID == seqID)
            {
                return _curStep;
            }

            foreach (ResolutionStep step in _resolutionSteps)
            {
                if (step.NetSeqID == seqID)
                {
                    return step;
                }
            }

            return null;
        }

        /// <summary>
        /// Rebuilds the step stack of a game restored mid-resolution from the steps saved as its
        /// children (the first saved at the bottom). A game saved with none falls back to orders
        /// once WPP finds no step.
        /// </summary>
        public void ReInitResolutionMode()
        {
            _curStep = null;
            _resolutionSteps.Clear();
            foreach (Element e in children.ToArray())
            {
                ResolutionStep step = e as ResolutionStep;
                if (step != null)
                {
                    RemoveChild(step);
                    step.IsWaiting = false;
                    _resolutionSteps.Push(step);
                }
            }
        }

        /// <summary>The report of this turn's action at loc, or null while no battle has been fought there.</summary>
        public BattleReport BattleReportFor(Location loc)
        {
            foreach (Element e in children)
            {
                BattleReport report = e as BattleReport;
                if (null != report && report._loc == loc && report._turn == turn)
                {
                    return report;
                }
            }

            return null;
        }

        /// <summary>
        /// A battle starts or goes on at loc: the action's report (begun by its first battle and
        /// kept with the game, for "Battles Of The War" and the saves) takes in every ship present,
        /// whose hits it tallies from now on. The mission is the attackers': Invade when they land.
        /// </summary>
        public BattleReport JoinBattleReport(Location loc)
        {
            BattleReport report = BattleReportFor(loc);
            if (report == null)
            {
                IList<Ship> attackers = loc.AttackingShipsPresent();
                report = new BattleReport(loc, turn, loc.InvadingTFPresent() ? ShipGroup.MissionType.Invade
                    : attackers.Count > 0 ? attackers[0].Mission : ShipGroup.MissionType.None);
                AddChild(report);
            }
            foreach (Ship s in loc.AlliedShipsPresent)
            {
                report.AddParticipant(s);
            }

            foreach (Ship s in loc.JapaneseShipsPresent)
            {
                report.AddParticipant(s);
            }

            return report;
        }

        /// <summary>
        /// Ends the orders phase: the computer plans its side (local game), the task forces are
        /// scheduled to arrive at their destinations, and the steps are stacked: WrapTurn at the
        /// bottom, then a PrepDay for each location where the sides meet, the earliest on top.
        /// Once the demo's turns are up no step runs: BuyFullGame comes up again.
        /// </summary>
        public void ResolveTurn()
        {
            if (_turnsWrapped >= DemoTurns)
            {
                theApp.ShowBuyGamePanel();
                return;
            }
            if ((_playType == PlayType.local || _playType == PlayType.unspecified) && PlayingSide != sides.Both && _stratAI != null)
            {
                _stratAI.PlanTurn();
            }

            _CombatThisTurn = false;
            _basesChangedHands.Clear();
            _curStep = null;
            _resolutionSteps.Clear();
            ScheduleArrivals();

            PushResolutionStep(new WrapTurn(this));
            List<Location> actions = new List<Location>();
            foreach (Location loc in GetLocationList())
            {
                if (loc.HasActionThisTurn())
                {
                    actions.Add(loc);
                }
            }

            actions.Sort(new LaterActionFirst());
            foreach (Location loc in actions)
            {
                PushResolutionStep(new PrepDay(this, loc, FirstDayOfAction(loc)));
            }

            theApp.StartResolutionMode();
        }

        /// <summary>
        /// Orders locations by the first day of their action, the latest first, so that once
        /// pushed in this order the earliest step is on top of the stack.
        /// </summary>
        private class LaterActionFirst : IComparer<Location>
        {
            public int Compare(Location a, Location b)
            {
                return FirstDayOfAction(b).CompareTo(FirstDayOfAction(a));
            }
        }

        /// <summary>Day of the first enemy arrival; day 1 when the enemy is already there.</summary>
        private static uint FirstDayOfAction(Location loc)
        {
            return loc.DayOfFirstAction > 0 ? loc.DayOfFirstAction : 1;
        }

        /// <summary>
        /// Every task force with a destination is due there after the days its path takes at
        /// cruise speed (at least day 1); a force that cannot move stays put.
        /// </summary>
        private void ScheduleArrivals()
        {
            foreach (OOB oob in BothOOBs())
            {
                foreach (TaskForce tf in oob.taskForces)
                {
                    Location dest = tf.destination;
                    if (dest == null || (dest == tf.location && dest.side == tf.side))
                    {
                        continue;
                    }

                    uint nm = tf.MissionPath != null ? TaskForce.PathDistance(tf.MissionPath)
                        : tf.location != null ? tf.location.GetRouteDistanceTo(dest) : 0;
                    uint days = tf.DaysToTravelDistance(nm);
                    if (days != uint.MaxValue)
                    {
                        dest.AddTFToArrivalsForDay(tf, days > 0 ? days : 1);
                    }
                }
            }
        }

        /// <summary>
        /// The turn wrap hands over to the next turn. The demo ends after its last turn: the
        /// BuyFullGame panel comes up instead of the next turn.
        /// </summary>
        public void IncrementTurn()
        {
            if (++_turnsWrapped >= DemoTurns)
            {
                theApp.ShowBuyGamePanel();
                return;
            }
            turn++;
            theApp.ResetMainMapForNewTurn();
        }
    }
}
