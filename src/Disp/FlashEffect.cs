/*
 * Pulses a display node's alpha between a start and an end value on a sine wave whose period is
 * the effect duration. Apply reads total game time: while bIsActive it sets the alpha once that
 * time passes the start time, and otherwise holds the node at the start alpha. Every property
 * setter recomputes alphaRange, so changed alpha bounds take effect at the next Apply.
 */
using System;
using Microsoft.Xna.Framework;


namespace WPPXNA.Disp
{
    public class FlashEffect : DispEffectObject 
    {
        public bool bIsActive;
        protected TimeSpan _effectStartTime;
        protected TimeSpan _effectDuration;
        protected byte _startAlpha;
        protected byte _endAlpha;
        /// <summary>
        /// End minus start; negative for a fade downward, which still keeps the result between the
        /// two bounds.
        /// </summary>
        protected Single alphaRange;

        public FlashEffect(DispNode dNode, TimeSpan effectStart, TimeSpan effectDuration, byte startAlpha, byte endAlpha) 
        {
            this.dispNode = dNode;
            this._effectStartTime = effectStart;
            this._effectDuration = effectDuration;
            this._startAlpha = startAlpha;
            this._endAlpha = endAlpha;

            this.CalcAlphaRange();
        }

        public override void Apply(GameTime gameTime)   
        {
            // A zero duration would divide by zero in the phase, so such an effect leaves the node
            // alone.
            if (dispNode != null && _effectDuration.Ticks != 0)  {
                if (this.bIsActive) {
                    // Phase comes from total game time, so every flash with the same duration
                    // pulses in step, e.g. a 2 s duration repeats every 2 s.
                    Single alphaPercent = (Single)Math.Sin(2 * Math.PI * ((Single)gameTime.TotalGameTime.TotalSeconds / (Single)_effectDuration.TotalSeconds));
                    // Maps the sine from [-1, 1] to [0, 1]; with start 100 and end 200, a value of
                    // 0.5 gives alpha 150.
                    alphaPercent = (alphaPercent + 1.0f) / 2.0f;

                    // Before the start time an active effect leaves the alpha unchanged.
                    if (gameTime.TotalGameTime.Ticks > _effectStartTime.Ticks)  {
                        this.dispNode.Alpha = (byte)(_startAlpha + (alphaPercent * alphaRange));
                    }
                }
                else {
                    this.dispNode.Alpha = _startAlpha;
                }
            }
        }


        protected void CalcAlphaRange()
        {
            alphaRange = this._endAlpha - this._startAlpha;
        }

        public TimeSpan EffectStartTime
        {
            get
            {
                return _effectStartTime;
            }
            set
            {
                _effectStartTime = value;
                this.CalcAlphaRange();
            }
        }

        public TimeSpan EffectDuration
        {
            get
            {
                return _effectDuration;
            }
            set
            {
                _effectDuration = value;
                this.CalcAlphaRange();
            }
        }

        public byte StartAlpha
        {
            get
            {
                return _startAlpha;
            }
            set
            {
                _startAlpha = value;
                this.CalcAlphaRange();
            }
        }

        public byte EndAlpha
        {
            get
            {
                return _endAlpha;
            }
            set
            {
                _endAlpha = value;
                this.CalcAlphaRange();
            }
        }



    }
}
