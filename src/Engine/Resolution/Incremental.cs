using Microsoft.Xna.Framework;

namespace WPPXNA.Engine.Resolution
{
    /// <summary>
    /// One animated sub-step of a resolution step (a dogfight, a bombing run, a volley). Its
    /// parent plays the queued incrementals one after another.
    /// </summary>
    public class Incremental
    {
        /// <summary>Longest time a sub-step may run before it is ended early.</summary>
        private const double MaxRunMS = 8000;
        protected ResolutionStep _parentStep;
        private double _msDeadline;
        private bool _isComplete;

        protected Incremental(ResolutionStep parentResStep)
        {
            _parentStep = parentResStep;
        }

        public bool IsComplete
        {
            get { return _isComplete; }
            protected set { _isComplete = value; }
        }

        protected bool AnimationOn { get { return _parentStep == null || _parentStep.AnimationOn; } }

        /// <summary>Called every frame while the sub-step runs; the base only keeps the watchdog.</summary>
        public virtual void Update(GameTime gameTime)
        {
            EnsureCompleteion(gameTime);
        }

        /// <summary>Name of the sub-step's current state.</summary>
        public virtual string CurState()
        {
            return GetType().Name;
        }

        /// <summary>Ends the sub-step at once; subclasses still apply their results.</summary>
        public virtual void EarlyExit()
        {
            IsComplete = true;
        }

        /// <summary>
        /// Watchdog: the first call sets a deadline, and a sub-step still running past it is ended
        /// early, so a stuck or unanimated step still finishes.
        /// </summary>
        protected void EnsureCompleteion(GameTime gameTime)
        {
            double now = gameTime.TotalGameTime.TotalMilliseconds;
            if (_msDeadline == 0)
            {
                _msDeadline = now + MaxRunMS;
            }
            else if (now > _msDeadline && !IsComplete)
            {
                EarlyExit();
            }
        }
    }
}
