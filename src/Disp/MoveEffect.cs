using System;
using Microsoft.Xna.Framework;

namespace WPPXNA.Disp
{
    /// <summary>
    /// Moves a node's DispRect in a straight line from one point to another over the duration,
    /// counted from the start time in game time, and then completes.
    /// </summary>
    public class MoveEffect : DispEffectObject
    {
        protected Point _from;
        protected Point _to;
        protected TimeSpan _effectStartTime;
        protected TimeSpan _effectDuration;

        public MoveEffect(DispNode dNode, Point from, Point to, TimeSpan effectStart, TimeSpan effectDuration)
        {
            dispNode = dNode;
            _from = from;
            _to = to;
            _effectStartTime = effectStart;
            _effectDuration = effectDuration;
        }

        /// <summary>Where the node ends up.</summary>
        public Point To
        {
            get { return _to; }
        }

        public override void Apply(GameTime gameTime)
        {
            if (dispNode == null || IsComplete)
            {
                return;
            }
            long elapsed = gameTime.TotalGameTime.Ticks - _effectStartTime.Ticks;
            if (elapsed < 0)
            {
                return;
            }
            float ratio = _effectDuration.Ticks > 0 ? (float)elapsed / _effectDuration.Ticks : 1f;
            if (ratio >= 1f)
            {
                ratio = 1f;
                IsComplete = true;
            }
            Rectangle r = dispNode.DispRect;
            r.X = _from.X + (int)((_to.X - _from.X) * ratio);
            r.Y = _from.Y + (int)((_to.Y - _from.Y) * ratio);
            dispNode.DispRect = r;
        }
    }
}
