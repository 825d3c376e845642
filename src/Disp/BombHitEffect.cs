/*
 * Places a set of splash sprites at random spots, each with a random rotation and a start phase
 * staggered by a fixed delay, filling the inherited ptPos and iPhase arrays. The shell-hit cue is
 * set to play on frame 0.
 */
using System;
using Microsoft.Xna.Framework;

namespace WPPXNA.Disp
{
    // Random splashes with rotation & phase offset
    public class BombHitEffect : MultipleEffect
    {
        /// <summary>
        /// When true, splashes are scattered over the whole DispRect. When false, they fall in a
        /// small fixed band.
        /// </summary>
        public bool _containedByDispRect;

        public BombHitEffect(WPP theApp, PictureSprite sprite, Rectangle dispRect, int numSplashes)
            : base(theApp, sprite, dispRect, numSplashes)
        {
            audioCue = WPP.AudioCues.ShellHit;
            audioCueFrame = 0;
        }

        protected override void PlaceEffects(int iPhaseDelay)
        {
            rotations = new float[_numEffects];
            int x, y;
            Random rand = new Random();
            for (int iter = 0; iter < _numEffects; iter++)
            {
                if (_containedByDispRect)
                {
                    // A random point in DispRect is shifted left and up by half a frame, so that
                    // point becomes the splash centre. With width 200 and frame width 40, x runs
                    // from about -20 up to 179.
                    x = (int)(DispRect.Width*rand.NextDouble() - _pictureSprite._frameWidth / 2.0);
                    y = (int)(DispRect.Height*rand.NextDouble() - _pictureSprite._frameHeight / 2.0);
                }
                else
                {
                    // The fixed band gives x from 40 to 139 and y from 0 to 19, whatever the
                    // DispRect size.
                    x = (int)(100.0 * rand.NextDouble()) + 40;
                    y = (int)(20.0 * rand.NextDouble());
                }

                ptPos[iter] = new Rectangle(x,
                    y,
                    _pictureSprite._frameWidth,
                    _pictureSprite._frameHeight);
                // A negative phase delays each later splash. With a delay of 5, splash 0 starts at
                // 0 and splash 2 at -10.
                iPhase[iter] = -iter * iPhaseDelay;
                rotations[iter] = (float)(Math.PI*2.0*rand.NextDouble());
            }
        }
    }
}
