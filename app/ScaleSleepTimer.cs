/*
 * Raises Sleep once the scale has been idle for the cached SleepTimeout, and raises Wakeup when
 * the Clear or Print key is pressed while asleep. BecomeSleepy arms the timer and listens for key
 * presses through the response dispatcher, and StayAwake disarms both. The timer's Elapsed runs on
 * a thread-pool thread, so Sleep and Wakeup handlers run off the caller's thread.
 */
using System;
using System.Timers;
using MITEVEX.PaintScale.Interfaces;

namespace MITEVEX.PaintScale
{
    public class ScaleSleepTimer : IScaleSleepTimer

    {
        private IApplicationCache _appCache;

        private IScaleResponseDispatcher
            _dispatcher;

        private Timer _scaleSleepTimer;
        private bool _isSleeping;
        private bool _isListeningToKeyPress;
        public event Action Sleep;
        public event Action Wakeup;


        public ScaleSleepTimer(IScaleResponseDispatcher
                dispatcher,
            IApplicationCache appCache)
        {
            _dispatcher = dispatcher;
            _appCache = appCache;
            _scaleSleepTimer = new Timer();
            _scaleSleepTimer.Elapsed += OnTimerElapsed;
        }

        public void BecomeSleepy()
        {
            // Resets first, so repeated calls restart the countdown and never attach the key
            // handler twice.
            StayAwake();
            if (!_isListeningToKeyPress)
            {
                _dispatcher.KeyPressed += OnScaleKeypress;
                _isListeningToKeyPress = true;
            }

            _scaleSleepTimer.AutoReset = true;
            // System.Timers.Timer rejects an interval of zero or less, so SleepTimeout must be
            // positive.
            _scaleSleepTimer.Interval = _appCache.SleepTimeout.TotalMilliseconds;
            _scaleSleepTimer.Start();
        }

        public void StayAwake()
        {
            if (_isListeningToKeyPress)
            {
                _dispatcher.KeyPressed -= OnScaleKeypress;
                _isListeningToKeyPress = false;
            }

            _scaleSleepTimer.AutoReset = false;
            _scaleSleepTimer.Stop();
        }

        private void OnScaleKeypress(object sender, ScaleKeyPress key)
        {
            if (_isSleeping == true)
            {
                // While asleep only these two keys wake the scale; while awake every key is
                // ignored.
                if (key == ScaleKeyPress.Clear || key == ScaleKeyPress.Print)
                {
                    _isSleeping = false;
                    OnWakeup();
                }
            }
        }

        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Stopping here means each BecomeSleepy raises Sleep only once, even though AutoReset
            // is true.
            _scaleSleepTimer.Stop();
            _isSleeping = true;
            OnSleep();
        }

        private void OnSleep()
        {
            if (Sleep == null)
            {
                return;
            }

            Sleep();
        }

        private void OnWakeup()
        {
            if (Wakeup == null)
            {
                return;
            }

            Wakeup();
        }
    }
}
