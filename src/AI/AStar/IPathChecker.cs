using System.Collections.Generic;
using WPPXNA.Elements;

namespace WPPXNA.AI.AStar
{
    /// <summary>
    /// Judges paths for one force: AStar asks CanEnter for every node it expands; the map and the
    /// AI check found paths segment by segment (StartPathCheck, then NextStep per segment) or whole.
    /// PathChecker and TaskForce implement it.
    /// </summary>
    public interface IPathChecker
    {
        /// <summary>True when the force may enter loc on its way to dest.</summary>
        bool CanEnter(IPathable loc, IPathable dest);

        /// <summary>Lets the force pass through enemy bases on the way to its destination.</summary>
        void SetAllowTravelThroughEnemyBase(bool bAllow);

        /// <summary>Starts a segment-by-segment check of path; the first NextStep checks path[0] to path[1].</summary>
        void StartPathCheck(IList<IPathable> path);

        /// <summary>Checks the next segment; Null once the path has no segment left.</summary>
        PathStepType NextStep();

        /// <summary>Worst step of the whole path; Null when the path is empty, does not start at the force or does not end at dest.</summary>
        PathStepType CheckEntirePath(List<IPathable> path, Location dest);
    }
}
