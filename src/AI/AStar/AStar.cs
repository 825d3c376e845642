using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using WPPXNA.Elements;

namespace WPPXNA.AI.AStar
{
    /// <summary>
    /// A* search over the sea routes between locations. Step cost is the route distance in nm; the
    /// estimate is the straight map distance times the smallest nm per map unit of any route, so
    /// it never overestimates. A path checker, when given, decides which nodes may be entered.
    /// </summary>
    public class AStar
    {
        private Dictionary<IPathable, AStarNode> _nodes = new Dictionary<IPathable, AStarNode>();
        private List<AStarNode> _open = new List<AStarNode>();
        private AStarNode _nearest;
        private double _nmPerMapUnit;

        /// <summary>
        /// The cheapest path from from to to, both ends included (a single node when they are the
        /// same), or null when no path exists. NearestPath then gives the path to the reached node
        /// closest to the target.
        /// </summary>
        public List<IPathable> FindPath(IPathable from, IPathable to, IPathChecker pathCheck)
        {
            _nodes.Clear();
            _open.Clear();
            _nearest = null;
            if (from == null || to == null)
            {
                return null;
            }

            Location goal = (Location)to;
            _nmPerMapUnit = MinNmPerMapUnit((Location)from);
            AStarNode start = new AStarNode(from);
            start._h = Estimate((Location)from, goal);
            _nodes[from] = start;
            _open.Add(start);
            _nearest = start;
            while (_open.Count > 0)
            {
                AStarNode cur = _open[0];
                foreach (AStarNode n in _open)
                {
                    if (n._f < cur._f || (n._f == cur._f && n._h < cur._h))
                    {
                        cur = n;
                    }
                }
                _open.Remove(cur);
                if (cur._h < _nearest._h)
                {
                    _nearest = cur;
                }

                if (cur._loc == to)
                {
                    _nearest = cur;
                    return BuildPath(cur);
                }
                Location curLoc = (Location)cur._loc;
                foreach (Location.SeaRouteConnection con in curLoc.ConnectedBases)
                {
                    Location next = con._locTo;
                    if (next == null || (pathCheck != null && !pathCheck.CanEnter(next, to)))
                    {
                        continue;
                    }

                    uint g = cur._g + curLoc.GetRouteDistanceTo(next);
                    AStarNode node;
                    if (!_nodes.TryGetValue(next, out node))
                    {
                        node = new AStarNode(next);
                        node._g = g;
                        node._h = Estimate(next, goal);
                        node._parent = cur;
                        cur._children.Add(node);
                        _nodes[next] = node;
                        _open.Add(node);
                    }
                    else if (g < node._g && node != start)
                    {
                        // A cheaper route to a node already reached: re-hang it under cur and pass
                        // the saving down to everything reached through it.
                        node._parent._children.Remove(node);
                        node._parent = cur;
                        cur._children.Add(node);
                        LowerCost(node, node._g - g);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// After a FindPath, the path from the start to the reached node nearest the target (the
        /// whole path when the target was reached); null before any search.
        /// </summary>
        public List<IPathable> NearestPath()
        {
            return _nearest == null ? null : BuildPath(_nearest);
        }

        private void LowerCost(AStarNode node, uint saving)
        {
            node._g -= saving;
            foreach (AStarNode child in node._children)
            {
                LowerCost(child, saving);
            }
        }

        private static List<IPathable> BuildPath(AStarNode node)
        {
            List<IPathable> path = new List<IPathable>();
            for (; node != null; node = node._parent)
            {
                path.Insert(0, node._loc);
            }

            return path;
        }

        private uint Estimate(Location loc, Location goal)
        {
            return (uint)(MapDistance(loc, goal) * _nmPerMapUnit);
        }

        private static double MapDistance(Location a, Location b)
        {
            return Vector2.Distance(new Vector2(a.MapPoint.X, a.MapPoint.Y), new Vector2(b.MapPoint.X, b.MapPoint.Y));
        }

        /// <summary>
        /// The smallest ratio of route nm to map distance over the routes reachable from start, so
        /// that the estimate stays below the true route cost.
        /// </summary>
        private static double MinNmPerMapUnit(Location start)
        {
            double ratio = double.MaxValue;
            HashSet<Location> seen = new HashSet<Location>();
            seen.Add(start);
            Queue<Location> queue = new Queue<Location>();
            queue.Enqueue(start);
            while (queue.Count > 0)
            {
                Location loc = queue.Dequeue();
                foreach (Location.SeaRouteConnection con in loc.ConnectedBases)
                {
                    if (con._locTo == null)
                    {
                        continue;
                    }

                    double d = MapDistance(loc, con._locTo);
                    if (d > 0)
                    {
                        ratio = Math.Min(ratio, loc.GetRouteDistanceTo(con._locTo) / d);
                    }

                    if (seen.Add(con._locTo))
                    {
                        queue.Enqueue(con._locTo);
                    }
                }
            }
            return ratio == double.MaxValue ? 0 : ratio;
        }
    }
}
