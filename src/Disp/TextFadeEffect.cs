/*
 * Fades one display node's alpha between two byte values over a time span, driven by repeated
 * Apply calls that pass the game clock. The constructor and each property setter recompute the
 * cached alpha difference, so Apply only has to scale it by the fraction of time elapsed.
 */
using System;
using Microsoft.Xna.Framework;

namespace WPPXNA.Disp
{
    /// <summary>
    /// Moves a display node's alpha in a straight line from the start value to the end value over
    /// the duration, counted from the start time in game time.
    /// </summary>
    public class TextFadeEffect : DispEffectObject
    {
        protected TimeSpan _effectStartTime;
        protected TimeSpan _effectDuration;

        protected byte _startAlpha;
        protected byte _endAlpha;

        /// <summary>
        /// Signed difference EndAlpha minus StartAlpha, held as a float so that a fade-out gives a
        /// negative range.
        /// </summary>
        protected float alphaRange;

        public TextFadeEffect(DispNode dNode, TimeSpan effectStart,
            TimeSpan effectDuration, byte startAlpha, byte endAlpha)
        {
            dispNode = dNode;
            _effectStartTime = effectStart;
            _effectDuration = effectDuration;
            _startAlpha = startAlpha;
            _endAlpha = endAlpha;
            CalcAlphaRange();
        }

        /// <summary>
        /// Does nothing while the node is null, the duration is zero, or the clock has not yet
        /// passed the start time. The constructor never writes StartAlpha to the node, so it keeps
        /// its own alpha until then. Example: start 255, end 0, duration 2 s, 1 s elapsed gives
        /// ratio 0.5, and 255 + 0.5 * -255 = 127.5, cast to 127.
        /// </summary>
        public override void Apply(GameTime gameTime)
        {
            if (dispNode != null && _effectDuration.Ticks != 0)
            {
                float ratioComplete;
                ratioComplete = (float)(gameTime.TotalGameTime.Ticks - _effectStartTime.Ticks) /
                    (float)_effectDuration.Ticks;
                if (gameTime.TotalGameTime.Ticks > _effectStartTime.Ticks)
                {
                    // Once the time runs past the duration, the exact end alpha is written and the
                    // effect is flagged complete.
                    if (ratioComplete > 1)
                    {
                        dispNode.Alpha = _endAlpha;
                        IsComplete = true;
                    }
                    else
                        dispNode.Alpha = (byte)(_startAlpha + ratioComplete * alphaRange);
                }
            }
        }

        protected void CalcAlphaRange()
        {
            alphaRange = _endAlpha - _startAlpha;
        }

        public TimeSpan EffectStartTime 
        {
            get { return _effectStartTime; }
            set 
            {
                _effectStartTime = value;
                CalcAlphaRange();
            }
        }

        public TimeSpan EffectDuration
        {
            get { return _effectDuration; }
            set 
            { 
                _effectDuration = value;
                CalcAlphaRange();
            }
        }

        public byte StartAlpha
        {
            get { return _startAlpha; }
            set 
            {
                _startAlpha = value;
                CalcAlphaRange();
            }
        }

        public byte EndAlpha
        {
            get { return _endAlpha; }
            set
            {
                _endAlpha = value;
                CalcAlphaRange();
            }
        }
    }
}
