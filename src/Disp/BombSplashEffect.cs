using System;
using Microsoft.Xna.Framework;

namespace WPPXNA.Disp
{
    /// <summary>
    /// Shell splashes scattered around a ship sprite, with the splash sound played on frame 3.
    /// </summary>
    public class BombSplashEffect : MultipleEffect
    {
        public BombSplashEffect(WPP theApp, PictureSprite sprite,
            Rectangle dispRect, int numSplashes) :
            base(theApp, sprite, dispRect, numSplashes)
        {
            audioCue = WPP.AudioCues.ShellSplash;
            audioCueFrame = 3;  // play the sound when this frame first appears            
        }

        protected override void PlaceEffects(int iPhaseDelay)
        {
            int effx, effy;
            Random rnd = new Random();
            for (int iindx = 0; iindx < _numEffects; iindx++ )
            {
                // apply wide margin first then restrict to closer margin if the x position indicates
                effx = (int)(rnd.NextDouble() * 210d) - 10;
                if (effx > 0 && effx < 175)
                { // we are where the ship is anchored
                    // y starts between -16 and 3. Values above -10 are pushed down by 36 so the
                    // splash shows below the hull.
                    effy = (int) (20d * rnd.NextDouble()) - 16;
                    // if the effect is below the ship then it should be several pixels lower
                    if (effy > -10)
                        effy += 36;
                }
                else    // we are anywhere in the ocean
                    effy = (int)(50d * rnd.NextDouble()) - 10;

                ptPos[iindx] = new Rectangle(effx, effy, 
                    _pictureSprite._frameWidth, _pictureSprite._frameHeight);

                // stagger the start times
                iPhase[iindx] = -iindx * iPhaseDelay;
            }
        }
    }
}
