using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WPPXNA.Engine;

namespace WPPXNA.Disp
{
    /// <summary>
    /// An effect that works on one display node. The screen applies it every update and drops it
    /// once IsComplete is set.
    /// </summary>
    public class DispEffectObject : IDispEffect
    {
        public DispNode dispNode;
        private bool _isComplete;

        /// <summary>Set by the effect when it has finished; the screen then drops it.</summary>
        public bool IsComplete
        {
            get { return _isComplete; }
            set { _isComplete = value; }
        }

        /// <summary>Advances the effect; the screen calls it once per update.</summary>
        public virtual void Apply(GameTime gameTime)
        {
        }

        /// <summary>Draws nothing: the node the effect works on draws itself.</summary>
        public void Draw(SpriteBatch spriteBatch, int phase, Rectangle screenRect, Color pictureColor)
        {
        }

        /// <summary>The effect does not need its screen.</summary>
        public void SetParentState(Screen parent)
        {
        }
    }
}
