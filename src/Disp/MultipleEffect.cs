using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WPPXNA.Engine;

namespace WPPXNA.Disp
{
    /// <summary>
    /// Several copies of one sprite strip scattered over a rectangle, each starting some frames
    /// after the previous one, with a sound when a copy first shows audioCueFrame. Add it as a
    /// child of the node it decorates and Activate it on the screen; it plays each copy once and
    /// then removes itself from both.
    /// </summary>
    public class MultipleEffect : DispNode, IDispEffect
    {
        /// <summary>Frames between the starts of two copies.</summary>
        public const int PhaseDelay = 3;

        protected WPP theApp;
        protected PictureSprite _pictureSprite;
        protected int _numEffects;
        public Rectangle[] ptPos;
        public int[] iPhase;
        public float[] rotations;
        public WPP.AudioCues audioCue;
        public int audioCueFrame;
        protected Screen _parentScreen;
        protected int _frame;
        protected float _timer;

        /// <summary>Set once every copy has run through the strip.</summary>
        public bool IsComplete;

        public MultipleEffect(WPP app, PictureSprite sprite, Rectangle dispRect, int numEffects)
        {
            theApp = app;
            _pictureSprite = sprite;
            _numEffects = numEffects;
            ptPos = new Rectangle[numEffects];
            iPhase = new int[numEffects];
            DispRect = dispRect;
        }

        /// <summary>Base placement: every copy at the corner, each PhaseDelay frames later.</summary>
        protected virtual void PlaceEffects(int iPhaseDelay)
        {
            for (int i = 0; i < _numEffects; i++)
            {
                ptPos[i] = new Rectangle(0, 0, _pictureSprite._frameWidth, _pictureSprite._frameHeight);
                iPhase[i] = -i * iPhaseDelay;
            }
        }

        /// <summary>Places the copies, restarts the animation and registers with the screen.</summary>
        public void Activate(Screen parentScreen)
        {
            PlaceEffects(PhaseDelay);
            _frame = -1;
            _timer = 0;
            IsComplete = false;
            if (_parentScreen != null)
            {
                _parentScreen.RemoveDispEffect(this);
            }
            if (parentScreen != null)
            {
                parentScreen.AddDispEffect(this);
            }
        }

        public void SetParentState(Screen parent)
        {
            _parentScreen = parent;
        }

        /// <summary>Advances one frame per sprite frame length and ends after the last copy.</summary>
        public void Apply(GameTime gameTime)
        {
            if (IsComplete)
            {
                return;
            }
            _timer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (_frame >= 0 && _timer < 1f / _pictureSprite.FramesPerSecond)
            {
                return;
            }
            _timer = 0;
            _frame++;
            int lastStart = 0;
            for (int i = 0; i < _numEffects; i++)
            {
                if (_frame + iPhase[i] == audioCueFrame && theApp != null)
                {
                    theApp.PlayCue(audioCue);
                }
                if (-iPhase[i] > lastStart)
                {
                    lastStart = -iPhase[i];
                }
            }
            if (_frame >= lastStart + _pictureSprite._numFrames)
            {
                IsComplete = true;
                if (_parent != null)
                {
                    _parent.RemoveChild(this);
                }
                if (_parentScreen != null)
                {
                    _parentScreen.RemoveDispEffect(this);
                }
            }
        }

        public void Draw(SpriteBatch spriteBatch, int phase, Rectangle screenRect, Color pictureColor)
        {
            if (_frame < 0 || IsComplete)
            {
                return;
            }
            int savedFrame = _pictureSprite._currentFrameNo;
            for (int i = 0; i < _numEffects; i++)
            {
                int f = _frame + iPhase[i] + phase;
                if (f >= 0 && f < _pictureSprite._numFrames)
                {
                    _pictureSprite._currentFrameNo = f;
                    Rectangle r = ptPos[i];
                    r.Offset(screenRect.Location);
                    _pictureSprite.Draw(spriteBatch, 0, r, pictureColor);
                }
            }
            _pictureSprite._currentFrameNo = savedFrame;
        }

        public override void Draw(SpriteBatch spriteBatch, uint zOrder)
        {
            if (zOrder == ZOrder)
            {
                Draw(spriteBatch, 0, _screenRect, ApplyAlpha(Color.White, PictureColor));
            }
        }

        /// <summary>The copies never take clicks.</summary>
        public override DispNode HitTest(Point pt, DispNode ignoreNode)
        {
            return null;
        }
    }
}
