namespace renrelio.vbecs.DAL.HL7AL
{
    using renrelio.vbecs.DAL.VistALink.OpenLibrary;
    using System;
    using System.Timers;
    
    /// <summary>
    /// Implements a Timer that supports a ElapsedCallback method that is guaranteed to block on re-entrant calls.
    /// </summary>
    public class BlockingTimer
    {
        private readonly BlockingTimerCallback _elapsedCallback;
        private readonly System.Timers.Timer _timer;
        private bool _stoppedFlag; // short lock flag to stop while we are still in callback handler
        
        /// <summary>
        /// The System.Timers.Timer is created disabled, so nothing fires until Start is called.
        /// </summary>
        public BlockingTimer(Timeout interval, bool autoReset, BlockingTimerCallback elapsedCallback)
        {
            if (interval == null)
            {
                throw new ArgumentNullException("interval");
            }

            if (elapsedCallback == null)
            {
                throw new ArgumentNullException("elapsedCallback");
            }

            this.ResetStoppedFlag();
            
            this._elapsedCallback = elapsedCallback;
            this._timer = new System.Timers.Timer(interval.ToInt32Milliseconds())
            {
                AutoReset = autoReset,
            };
            this._timer.Elapsed += this.ElapsedHandler;
        }
        
        private void ResetStoppedFlag()
        {
            lock (this)
            {
                this._stoppedFlag = false;
            }
        }
        
        public void Stop()
        {
            // The flag is set under the handler's lock, so a tick already raised on another thread
            // sees it and returns without calling back.
            lock (this)
            {
                this._stoppedFlag = true;
                this._timer.Stop();
            }
        }
        
        /// <summary>
        /// Ideal for disposing a blocking timer. This stop it and closes it so that other blocking calls 
        /// can proceed after a timer.dispose() which does not block.
        /// </summary>
        public void Close()
        {
            this.Stop();
            lock (this)
            {
                this._timer.Close();
            }
        }
        
        public void Start()
        {
            lock (this)
            {
                if (this._timer.Enabled)
                {
                    return;
                }

                // Monitor locks are reentrant, so ResetStoppedFlag taking the lock again here does
                // not deadlock.
                this.ResetStoppedFlag();
                this._timer.Start();
            }
        }
        
        /// <summary>
        /// Ticks arrive on thread-pool threads. Holding the lock for the whole callback makes them
        /// run one at a time, and makes Stop and Start wait until the callback returns.
        /// </summary>
        private void ElapsedHandler(object sender, ElapsedEventArgs e)
        {
            lock (this)
            {
                if (this._stoppedFlag)
                {
                    return;
                }

                // With AutoReset, the timer is stopped during the callback and started again after
                // it, so the next interval counts from the end of the callback. Without AutoReset,
                // the timer has already disabled itself.
                if (this._timer.AutoReset)
                {
                    this._timer.Stop();
                }
                this._elapsedCallback();
                if (this._timer.AutoReset && !this._stoppedFlag) // the callback may have stopped or closed the timer
                {
                    this.Start();
                }
            }
        }
        
        public bool IsEnabled
        {
            get
            {
                lock (this)
                {
                    return this._timer.Enabled;
                }
            }
        }
        
        public Timeout Interval
        {
            get
            {
                return new Timeout(Convert.ToInt32(this._timer.Interval));
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }

                lock (this)
                {
                    this._timer.Interval = value.ToInt32Milliseconds();
                }
            }
        }
    }
}
