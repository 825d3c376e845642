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
        protected Screen _parentScreen;

        /// <summary>Set by the effect when it has finished; the screen then drops it.</summary>
        public bool IsComplete { get; set; }

        /// <summary>Registers the effect with a screen, leaving its previous one.</summary>
        public virtual void Activate(Screen parentScreen)
        {
            if (_parentScreen != null)
            {
                _parentScreen.RemoveDispEffect(this);
            }
            if (parentScreen != null)
            {
                parentScreen.AddDispEffect(this);
            }
        }

        public virtual void Apply(GameTime gameTime)
        {
        }

        public virtual void Draw(SpriteBatch spriteBatch, int phase, Rectangle screenRect, Color pictureColor)
        {
        }

        public virtual void SetParentState(Screen parent)
        {
            _parentScreen = parent;
        }
    }
}
