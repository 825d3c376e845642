using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WPPXNA.Engine;

namespace WPPXNA.Disp
{
    /// <summary>
    /// Something a screen animates every update: sprites, fades, moves and self-drawing texts.
    /// </summary>
    public interface IDispEffect
    {
        /// <summary>Advances the effect; the screen calls it once per update.</summary>
        void Apply(GameTime gameTime);

        /// <summary>Draws the effect into a screen rectangle, out of step by phase frames.</summary>
        void Draw(SpriteBatch spriteBatch, int phase, Rectangle screenRect, Color pictureColor);

        /// <summary>Tells the effect which screen holds it; Screen.AddDispEffect calls it.</summary>
        void SetParentState(Screen parent);
    }
}
