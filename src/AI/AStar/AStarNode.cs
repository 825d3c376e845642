/*
 * A search node holding a pathable location, two unsigned costs, a parent link and child nodes.
 */
using System.Collections.Generic;

namespace WPPXNA.AI.AStar
{
    public class AStarNode
    {
        public IPathable _loc;
        public uint _g;
        public uint _h;
        public AStarNode _parent;
        public List<AStarNode> _children;

        public AStarNode(IPathable loc)
        {
            _loc = loc;
            _children = new List<AStarNode>(8);
        }
        /// <summary>
        /// The sum is recomputed on every read, and unchecked uint addition wraps on overflow.
        /// </summary>
        public uint _f
        {
            get
            {
                return _g + _h;
            }
        }
    }
}
