using System.Collections.Generic;
using WPPXNA.Elements;

namespace WPPXNA.AI.AStar
{
    /// <summary>
    /// Path check for a force of one side that starts at an origin and can sail a given number of
    /// route nm. Entering an enemy base other than the destination is Blocked; beyond the range is BeyondRange; beyond half the range,
    /// so that the force could not sail back, is NoReturn.
    /// </summary>
    public class PathChecker : IPathChecker
    {
        private sides _side;
        private Location _origin;
        private uint _range;
        private IPathChecker _rules;
        private IList<IPathable> _path;
        private int _step;
        private uint _distance;

        public PathChecker(sides side, Location origin, uint rangeNm)
        {
            _side = side;
            _origin = origin;
            _range = rangeNm;
        }

        /// <summary>Checks paths for a force whose own CanEnter (rules) decides which bases it may enter.</summary>
        public PathChecker(IPathChecker rules, Location origin, uint rangeNm)
        {
            _rules = rules;
            _origin = origin;
            _range = rangeNm;
        }

        /// <summary>Friendly bases and the destination may always be entered, enemy bases only when allowed.</summary>
        public bool CanEnter(IPathable loc, IPathable dest)
        {
            if (_rules != null)
            {
                return _rules.CanEnter(loc, dest);
            }

            return loc == dest || ((Location)loc).side == _side;
        }

        /// <summary>Starts a segment-by-segment check of path; the first NextStep checks path[0] to path[1].</summary>
        public void StartPathCheck(IList<IPathable> path)
        {
            _path = path;
            _step = 0;
            _distance = 0;
        }

        /// <summary>
        /// Checks the segment into the next path node, counting the route distance sailed so far.
        /// The path's last node is taken as the destination.
        /// </summary>
        public PathStepType NextStep()
        {
            if (_path == null || _step + 1 >= _path.Count)
            {
                return PathStepType.Null;
            }

            Location from = (Location)_path[_step];
            Location to = (Location)_path[++_step];
            _distance += from.GetRouteDistanceTo(to);
            if (!CanEnter(to, _path[_path.Count - 1]))
            {
                return PathStepType.Blocked;
            }

            if (_distance > _range)
            {
                return PathStepType.BeyondRange;
            }

            if (_distance > _range / 2)
            {
                return PathStepType.NoReturn;
            }

            return PathStepType.Ok;
        }

        /// <summary>
        /// The worst step of the path (Blocked, then BeyondRange, then NoReturn, then Ok). A path
        /// that is empty, does not start at the origin or does not end at dest gives Null; a path of
        /// one node gives Ok.
        /// </summary>
        public PathStepType CheckEntirePath(List<IPathable> path, Location dest)
        {
            if (path == null || path.Count == 0 || path[0] != _origin || path[path.Count - 1] != dest)
            {
                return PathStepType.Null;
            }

            PathStepType worst = PathStepType.Ok;
            StartPathCheck(path);
            for (PathStepType step = NextStep(); step != PathStepType.Null; step = NextStep())
            {
                if (step > worst)
                {
                    worst = step;
                }
            }
            return worst;
        }
    }
}
