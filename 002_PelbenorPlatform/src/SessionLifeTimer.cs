/*
 * Flags a session as expired once a set time span passes without Restart being called. The
 * constructor starts a one-shot System.Threading.Timer, whose callback Tick sets the flag. Restart
 * pushes the deadline a full span forward and clears the flag. Dispose releases the timer, after
 * which Restart throws.
 */
using System;

namespace Pelbenor.Platform
{
    public class SessionLifeTimer : IDisposable
    {
        private System.Threading.Timer _tmrLifeTime;
        private bool _isDisposed;
        private bool _isLifeTimeEnded;
        private TimeSpan _lifeSpan;
        private readonly object _disposeLock = new object();

        /// <summary>
        /// Returns true om serveren ikke har svart på forespørslene med session token.
        /// </summary>
        public bool IsLifeTimeEnded { get { return _isLifeTimeEnded; } }

        public SessionLifeTimer(TimeSpan lifeTime)
        {
            _lifeSpan = lifeTime;
            // A period of -1 ms disables repeating, so Tick fires once per start or restart.
            _tmrLifeTime = new System.Threading.Timer(new System.Threading.TimerCallback(Tick), null, lifeTime, TimeSpan.FromMilliseconds(-1));
        }

        /// <summary>
        /// Brukes vanligvis for å restarte tiden fra request til response
        /// </summary>
        public void Restart()
        {
            if (_tmrLifeTime == null) throw new Exception("Can not restart timer. Timer is null");

            // Rescheduling before clearing the flag means a Tick already queued can still set it
            // just after this call.
            _tmrLifeTime.Change(_lifeSpan, TimeSpan.FromMilliseconds(-1));
            _isLifeTimeEnded = false;
        }
          
        /// <summary>
        /// Invoked on a thread-pool thread by the timer; it only sets the flag and never stops or
        /// restarts anything.
        /// </summary>
        public void Tick(object state)
        {
            _isLifeTimeEnded = true;
        }

        #region IDisposable
        protected virtual void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                // The timer is nulled here, which is why Restart throws after disposal.
                if (disposing && _tmrLifeTime != null)
                {
                    _tmrLifeTime.Dispose();
                    _tmrLifeTime = null;
                }
                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        } 
        #endregion
    }
}
