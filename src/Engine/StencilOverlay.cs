using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WPPXNA.Engine
{
    /// <summary>
    /// Draws the Japanese flag over the area under Japanese control. The control fans mark that
    /// area in the stencil buffer (colour writes off), the uncontrolled blobs clear it again, and
    /// the map node then draws OverlayImage only where the stencil is set.
    /// </summary>
    public class StencilOverlay
    {
        /// <summary>Opacity of the flag drawn over the map.</summary>
        public const byte OverlayAlpha = 128;

        protected WPP theApp;
        protected double _xScale = 1.0;
        protected double _yScale = 1.0;
        protected int _xOffset;
        protected Rectangle _controlRect;
        protected int _frameWidth;
        protected int _frameHeight;
        protected int _numFrames;
        protected int _currentFrame;
        protected float _timer;
        protected BasicEffect _effect;

        static readonly BlendState NoColorWrites = NoColorWriteBlend();
        static readonly DepthStencilState MarkStencil = Stencil(CompareFunction.Always, StencilOperation.Replace, 1);
        static readonly DepthStencilState ClearStencil = Stencil(CompareFunction.Always, StencilOperation.Replace, 0);
        static readonly DepthStencilState TestStencil = Stencil(CompareFunction.Equal, StencilOperation.Keep, 1);

        public Texture2D OverlayImage;
        public int FramesPerSecond = 10;
        public SpriteFont testfont;
        public List<ControlFan> ControlFans = new List<ControlFan>();
        public List<UncontrolFan> UnControlFans = new List<UncontrolFan>();

        public StencilOverlay(WPP app)
        {
            theApp = app;
        }

        /// <summary>Map (1024x768) to screen: x * xScale + xOffset, y * yScale.</summary>
        public void SetScaleFactors(double xScale, double yScale, int xOffset)
        {
            _xScale = xScale;
            _yScale = yScale;
            _xOffset = xOffset;
        }

        /// <summary>Makes OverlayImage a strip of frames played at FramesPerSecond.</summary>
        public void SetAnimationParams(int frameWidth, int frameHeight, int numFrames)
        {
            _frameWidth = frameWidth;
            _frameHeight = frameHeight;
            _numFrames = numFrames;
            _currentFrame = 0;
        }

        /// <summary>Keeps the map rectangle of the controlled area, which the flag covers.</summary>
        public void InitVertexInfo(Rectangle controlRect, float aspectRatio)
        {
            _controlRect = controlRect;
        }

        /// <summary>Adds a fan of Japanese control, mapped to the screen.</summary>
        public void AddControlFan(GraphicsDevice device, ControlFan fan)
        {
            fan.MapPointsToVertexPos(this);
            ControlFans.Add(fan);
        }

        /// <summary>Adds a blob cut out of Japanese control, mapped to the screen.</summary>
        public void AddUncontrolFan(GraphicsDevice device, UncontrolFan fan)
        {
            fan.MapPointsToVertexPos(this);
            UnControlFans.Add(fan);
        }

        /// <summary>A blend state that leaves the colour buffer untouched.</summary>
        private static BlendState NoColorWriteBlend()
        {
            BlendState state = new BlendState();
            state.ColorWriteChannels = ColorWriteChannels.None;
            return state;
        }

        /// <summary>A stencil state without depth test: function against reference, pass on success.</summary>
        private static DepthStencilState Stencil(CompareFunction function, StencilOperation pass, int reference)
        {
            DepthStencilState state = new DepthStencilState();
            state.DepthBufferEnable = false;
            state.StencilEnable = true;
            state.StencilFunction = function;
            state.StencilPass = pass;
            state.ReferenceStencil = reference;
            return state;
        }

        /// <summary>A vertex in screen pixels for a map point.</summary>
        public VertexPositionNormalTexture VertexPositionFromMapPoint(FloatPoint mapPoint)
        {
            return VertexPositionFromMapPoint(mapPoint, false);
        }

        /// <summary>
        /// A vertex in screen pixels; the texture coordinate is the point's place in the
        /// controlled area. The flag does not change the position.
        /// </summary>
        public VertexPositionNormalTexture VertexPositionFromMapPoint(FloatPoint mapPoint, bool uncontrolled)
        {
            Vector3 pos = new Vector3((float)(mapPoint.X * _xScale + _xOffset), (float)(mapPoint.Y * _yScale), 0f);
            Vector2 tex = Vector2.Zero;
            if (_controlRect.Width > 0 && _controlRect.Height > 0)
            {
                tex = new Vector2((mapPoint.X - _controlRect.X) / _controlRect.Width, (mapPoint.Y - _controlRect.Y) / _controlRect.Height);
            }
            return new VertexPositionNormalTexture(pos, Vector3.Backward, tex);
        }

        /// <summary>Advances the flag animation.</summary>
        public void Apply(GameTime gameTime)
        {
            if (_numFrames <= 1 || FramesPerSecond <= 0)
            {
                return;
            }
            _timer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (_timer >= 1f / FramesPerSecond)
            {
                _timer = 0;
                _currentFrame = (_currentFrame + 1) % _numFrames;
            }
        }

        /// <summary>
        /// Marks the controlled area in the stencil buffer: the fans set it to 1 and the
        /// uncontrolled blobs set it back to 0. Nothing is drawn to the screen.
        /// </summary>
        public void WriteStencilBuffer()
        {
            GraphicsDevice device = theApp.GraphicsDevice;
            device.Clear(ClearOptions.Stencil, Color.Black, 1f, 0);
            if (_effect == null)
            {
                _effect = new BasicEffect(device);
            }
            Viewport vp = device.Viewport;
            _effect.World = Matrix.Identity;
            _effect.View = Matrix.Identity;
            _effect.Projection = Matrix.CreateOrthographicOffCenter(0, vp.Width, vp.Height, 0, -1, 1);
            device.BlendState = NoColorWrites;
            device.RasterizerState = RasterizerState.CullNone;
            foreach (EffectPass pass in _effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                device.DepthStencilState = MarkStencil;
                foreach (ControlFan fan in ControlFans)
                {
                    fan.WriteToBuffer(device);
                }
                device.DepthStencilState = ClearStencil;
                foreach (UncontrolFan fan in UnControlFans)
                {
                    fan.WriteFanToStencilBuffer(device);
                }
            }
            device.BlendState = BlendState.Opaque;
            device.DepthStencilState = DepthStencilState.Default;
        }

        /// <summary>
        /// Draws the flag over the controlled area (or the whole map node when there is none yet)
        /// where the stencil is set, then restarts the caller's sprite batch.
        /// </summary>
        public void DrawOverlay(SpriteBatch spriteBatch, Rectangle mapScreenRect)
        {
            if (OverlayImage == null)
            {
                return;
            }
            Rectangle dest = mapScreenRect;
            if (_controlRect.Width > 0 && _controlRect.Height > 0)
            {
                dest = new Rectangle((int)(_controlRect.X * _xScale + _xOffset), (int)(_controlRect.Y * _yScale),
                    (int)Math.Ceiling(_controlRect.Width * _xScale), (int)Math.Ceiling(_controlRect.Height * _yScale));
            }
            Rectangle? source = null;
            if (_numFrames > 1 && OverlayImage.Width >= _frameWidth * _numFrames && OverlayImage.Height >= _frameHeight)
            {
                source = new Rectangle(_currentFrame * _frameWidth, 0, _frameWidth, _frameHeight);
            }
            spriteBatch.End();
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearClamp, TestStencil, RasterizerState.CullNone);
            spriteBatch.Draw(OverlayImage, dest, source, new Color((byte)255, (byte)255, (byte)255, OverlayAlpha));
            spriteBatch.End();
            State.BeginSpriteBatch(spriteBatch);
        }
    }
}
