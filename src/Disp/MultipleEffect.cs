using Microsoft.Xna.Framework;

namespace WPPXNA.Disp
{
    /// <summary>
    /// Several copies of one sprite strip scattered over a rectangle, each starting some frames
    /// after the previous one, with audioCue for the frame audioCueFrame. Subclasses place the
    /// copies (PlaceEffects); nothing in the game creates or plays one.
    /// </summary>
    public abstract class MultipleEffect : DispNode
    {
        protected PictureSprite _pictureSprite;
        protected int _numEffects;
        public Rectangle[] ptPos;
        public int[] iPhase;
        public float[] rotations;
        public WPP.AudioCues audioCue;
        public int audioCueFrame;

        /// <summary>numEffects copies of sprite over dispRect; app is not kept.</summary>
        public MultipleEffect(WPP app, PictureSprite sprite, Rectangle dispRect, int numEffects)
        {
            _pictureSprite = sprite;
            _numEffects = numEffects;
            ptPos = new Rectangle[numEffects];
            iPhase = new int[numEffects];
            DispRect = dispRect;
        }

        /// <summary>Sets each copy's offset (ptPos) and its start, iPhaseDelay frames after the previous one (iPhase).</summary>
        protected abstract void PlaceEffects(int iPhaseDelay);
    }
}
