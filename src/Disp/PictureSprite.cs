/*
 * Animates a horizontal strip of equally sized frames cut from one texture. The constructor slices
 * the texture into frame rectangles from left to right. Apply moves the frame index forward with
 * elapsed game time. Draw renders either the current frame or a frame shifted by a phase into the
 * given screen rectangle. Activate registers the sprite in a Screen's list of display effects and
 * takes it out of any screen it was in before.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WPPXNA.Engine;

namespace WPPXNA.Disp
{
    public class PictureSprite:IDispEffect
    {
        Texture2D _picture;
        public int _frameHeight;
        public int _frameWidth;

        /// <summary>
        /// Set to 0 when the texture is too small for the strip, and the frame lookups depend on
        /// that.
        /// </summary>
        public int _numFrames;
        Rectangle[] _frames;
        float _frameLengthSec;
        float _timer;

        public int _currentFrameNo;

        public bool Loop;

        protected Screen _parentScreen;

        public bool bFlip;

        /// <summary>
        /// Example: 4 frames of 32x32 need a texture at least 128 wide and 32 tall. The frames then
        /// start at x = 0, 32, 64 and 96, each at y = 0.
        /// </summary>
        public PictureSprite(Texture2D picture, int frameWidth, int frameHeight, int numFrames)
        {
            _picture = picture;
            _numFrames = numFrames;
            
            _timer = 0;
            _currentFrameNo = 0;
            Loop = true;

            _frameHeight = frameHeight;
            _frameWidth = frameWidth;

            // If the texture is too small for the strip, it is dropped and the sprite has zero
            // frames. CurrentFrame then returns an empty rectangle, and Draw draws nothing.
            if (_picture.Height < frameHeight || _picture.Width < frameWidth * numFrames)
            {
                _picture = null;
                _numFrames = 0;
            }

            if (_numFrames > 0)
            {
                _frames = new Rectangle[numFrames];
                for (int n = 0; n < _numFrames; n++)
                {
                    _frames[n] = new Rectangle(n * frameWidth, 0, frameWidth, frameHeight);
                }
            }
        }

        /// <summary>
        /// Only drops the reference and doesn't call RemoveDispEffect, unlike Activate(null).
        /// </summary>
        public void Disconnect()
        {
            _parentScreen = null;
        }

        public void ResetFrame()
        {
            _currentFrameNo = 0;
        }
        /// <summary>
        /// Setting 4 stores 0.25 s per frame, and get returns (int)(1 / 0.25) = 4. Setting 0 is
        /// ignored. While no rate has been set, the length is 0 and get returns 1.
        /// </summary>
        public int FramesPerSecond
        {
            get 
            {
                if (_frameLengthSec > 0)
                {
                    return (int)(1 / _frameLengthSec);
                }
                return 1;
            }
            set 
            {
                if (value != 0)
                {
                    _frameLengthSec = 1f / value;
                }
            }
        }

        /// <summary>
        /// With zero frames the check 0 &lt; 0 fails, so Empty is returned and the unallocated
        /// _frames array is never touched.
        /// </summary>
        public Rectangle CurrentFrame
        {
            get
            {
                if (_currentFrameNo < _numFrames)
                {
                    return _frames[_currentFrameNo];
                }
                return Rectangle.Empty;
            }
        }

        /// <summary>
        /// Example with 8 frames and current frame 6: phase 3 gives 9, which Loop wraps to 1.
        /// Without Loop, 9 is out of range and Empty is returned. A negative sum stays negative
        /// under % and also gives Empty.
        /// </summary>
        protected Rectangle PhasedFrame(int phaseShift)
        {
            int currentFrame = _currentFrameNo + phaseShift;
            if (Loop && _numFrames > 0)
            {
                currentFrame = currentFrame % _numFrames;
            }
            if (currentFrame >= 0 && currentFrame < _numFrames)
            {
                return _frames[currentFrame];
            }
            return Rectangle.Empty;
        }

        #region IDispEffect Members

        /// <summary>
        /// Moves the sprite between screens: it leaves the old screen's effect list before joining
        /// the new one. Passing null only detaches it.
        /// </summary>
        public void Activate(Screen parentScreen)
        {
            if (_parentScreen != null)
            {
                _parentScreen.RemoveDispEffect(this);
            }
            _parentScreen = parentScreen;
            if (_parentScreen != null)
            {
                _parentScreen.AddDispEffect(this);
            }
        }

        public void Draw(SpriteBatch spriteBatch, int phase, Rectangle screenRect, Color pictureColor)
        {
            Draw(spriteBatch, phase, screenRect, pictureColor, 0f);
        }

        /// <summary>
        /// bFlip flips the frame vertically. The frame is drawn at layer depth 0.5 with origin at
        /// the top-left of screenRect.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, int phase, Rectangle screenRect, Color pictureColor, float rot)
        {
            if (spriteBatch != null && _picture != null)
            {
                SpriteEffects effects = SpriteEffects.None;
                if (bFlip)
                {
                    effects = SpriteEffects.FlipVertically;
                }

                rot = 0f;

                // Phase 0 uses CurrentFrame, which is not wrapped by Loop. Any other phase goes
                // through PhasedFrame.
                if (phase == 0)
                {
                    spriteBatch.Draw(_picture, screenRect, CurrentFrame, pictureColor, rot, Vector2.Zero, effects, 0.5f);
                }
                else
                {
                    spriteBatch.Draw(_picture, screenRect, PhasedFrame(phase), pictureColor, rot, Vector2.Zero, effects, 0.5f);
                }
            }
        } // Draw

        /// <summary>
        /// The frame length starts at 0, so until FramesPerSecond is set, each call moves forward
        /// one frame. The timer resets to 0 instead of subtracting, so extra time is dropped: with
        /// 0.25 s frames and 0.3 s elapsed, the next frame counts from 0. The index wraps to 0
        /// after the last frame whether or not Loop is set.
        /// </summary>
        public void Apply(GameTime gameTime)
        {
             //Increment timer
            _timer += (float)gameTime.ElapsedGameTime.TotalSeconds;

            //If time up
            if (_timer >= _frameLengthSec && _numFrames > 0)
            {
                //Reset timer
                _timer = 0;
                //Increment to next frame
                _currentFrameNo = (_currentFrameNo + 1) % _numFrames;
            }
        }

        public void SetParentState(Screen parent)
        {
        }

        #endregion
    }
}
