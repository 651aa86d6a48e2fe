/*
 * Runs the screen shown when the batch retriever reports no batches. It offers manual mode, and if
 * nobody responds it puts the scale to sleep. OnNoBatchesAvailable blocks on AutoResetEvents that
 * are set by key handlers, a 15-second background timer, the manual-mode exit callback, or
 * ActLikeBatchIsSelected. Afterwards it restarts the main display, unless a batch was selected
 * meanwhile; in that case ActLikeBatchIsComplete restarts it when the batch closes. A long press
 * of the menu key while asleep raises UnRegisterScale instead.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.MettlerToledo;
using MettlerToledoCommands = MITEVEX.PaintScale.MettlerToledo.MettlerToledoCommands;
using MITEVEX.PaintScale.WebAdapters;

namespace MITEVEX.PaintScale
{
    public class NoBatchesAvailableHandler : INoBatchesAvailableHandler
    {
        private readonly IScaleCommandSender _commandSender;
        private readonly IManualModeHandler _manualModeHandler;
        private readonly IMainDisplayHandler _mainDisplayHandler;
        private readonly IScaleResponseDispatcher _dispatcher;
        private AutoResetEvent _waitForManualModeToExitEvent;
        private AutoResetEvent _waitForKeyPressOrSleepTimerExpired;
        private AutoResetEvent _waitForKeyPressWhenScaleInSleep;
        private bool _sleepTimerExpired;
        private bool _unregisterRequested;
        /// <summary>
        /// True from ResetWaitHandles until the main display is restarted. ActLikeBatchIsSelected
        /// acts only while it is true.
        /// </summary>
        private bool _amRunning;
        private IApplicationCache _applicationCache;

        public event Action UnRegisterScale;
        public bool BatchWasSelected { get; private set; }

        public NoBatchesAvailableHandler(IScaleCommandSender commandSender, IBatchRetriever batchRetriever,
            IMainDisplayHandler mainDisplayHandler, IScaleResponseDispatcher dispatcher,
            IManualModeHandler manualModeHandler, IApplicationCache applicationCache)
        {
            _commandSender = commandSender;
            _mainDisplayHandler = mainDisplayHandler;
            _dispatcher = dispatcher;
            _manualModeHandler = manualModeHandler;
            _applicationCache = applicationCache;
            batchRetriever.NoBatchesAvailableForEntity += OnNoBatchesAvailable;
        }

        public void OnManualModeExit()
        {
            // Passed to the manual mode handler as its exit callback, and releases
            // WaitUntilUserExitsFromManualMode.
            _waitForManualModeToExitEvent.Set();
        }

        void OnNoBatchesAvailable()
        {
            // New handles on every pass, so signals left from an earlier pass cannot release these
            // waits early.
            ResetWaitHandles();

            _commandSender.HandleMettlerCommands(MettlerToledoCommands.CommandType.DisplaySecondaryText, Properties.Resources.ManualMode);
            // Select leads to manual mode; 15 seconds without Select leads to sleep.
            WaitUntilKeyPressOrSleepTimerExpired();
            if (_sleepTimerExpired)
            {
                _commandSender.HandleMettlerCommands(MettlerToledoCommands.CommandType.DisplaySecondaryText,
                    Properties.Resources.SingleUserSleepingIndicator);
                SetupLongKeyEvent();
                _dispatcher.KeyPressed += OnKeyPressedWhileScaleIsInSleep;
                // Reports "mainDisplay" as ready, so AreListenersReady can return true while the
                // scale sleeps.
                _applicationCache.AmReady("mainDisplay", true);
                // Released by Select, by a long press of the menu key, or by
                // ActLikeBatchIsSelected.
                _waitForKeyPressWhenScaleInSleep.WaitOne();
                _dispatcher.KeyPressed -= OnKeyPressedWhileScaleIsInSleep;
                TearDownLongKeyEvent();
                // Unregistering returns without restarting the main display. The flag is cleared
                // for the next pass.
                if (_unregisterRequested)
                {
                    UnRegisterScale?.Invoke();
                    _unregisterRequested = false;
                    return;
                }
            }
            else
            {
                EnterIntoManualMode();
                WaitUntilUserExitsFromManualMode();
            }

            // When a batch was selected during sleep, the restart is left to
            // ActLikeBatchIsComplete.
            if (!BatchWasSelected)
                StartScaleDisplay();
        }

        private void ResetWaitHandles()
        {
            _waitForKeyPressOrSleepTimerExpired = new AutoResetEvent(false);
            _waitForKeyPressWhenScaleInSleep = new AutoResetEvent(false);
            _waitForManualModeToExitEvent = new AutoResetEvent(false);
            _amRunning = true;
        }

        void WaitUntilKeyPressOrSleepTimerExpired()
        {
            // The timer runs on a pool thread with a fixed 15 seconds, while this thread waits for
            // Select.
            Task.Run(() => { WaitUntilSleepTimerExpires(15); });

            _dispatcher.KeyPressed += OnKeyPressed;
            _waitForKeyPressOrSleepTimerExpired.WaitOne();
            _dispatcher.KeyPressed -= OnKeyPressed;
        }

        void WaitUntilSleepTimerExpires(int seconds)
        {
            var waitHandle = _waitForKeyPressOrSleepTimerExpired;
            _sleepTimerExpired = false;
            DateTime start = DateTime.Now;
            // TimeSpan.Seconds is the 0–59 seconds component, not the total. With 15 it still ends
            // once 15 seconds have passed, because it reaches 15 before wrapping.
            while ((DateTime.Now - start).Seconds < seconds)
            {
                Thread.Sleep(35);
            }
            // A later pass has its own handle and timer, so this one ends quietly.
            if (waitHandle != _waitForKeyPressOrSleepTimerExpired) return;
            // The flag is set before the signal, so the released waiter reads it as true.
            _sleepTimerExpired = true;
            waitHandle.Set();
        }

        void EnterIntoManualMode()
        {
            _manualModeHandler.EnterManualMode(OnManualModeExit);
        }

        void WaitUntilUserExitsFromManualMode()
        {
            _waitForManualModeToExitEvent.WaitOne();
        }
        
        void OnKeyPressed(object sender, ScaleKeyPress key)
        {
            if (key == ScaleKeyPress.Select)
            {
                _waitForKeyPressOrSleepTimerExpired.Set();
            }
        }

        void OnKeyPressedWhileScaleIsInSleep(object sender, ScaleKeyPress key)
        {
            if (key == ScaleKeyPress.Select)
            {
                _waitForKeyPressWhenScaleInSleep.Set();
            }
        }

        void SetupLongKeyEvent()
        {
            _dispatcher.LongKeyPressed += OnLongKeyPressed;
        }

        void TearDownLongKeyEvent()
        {
            _dispatcher.LongKeyPressed -= OnLongKeyPressed;
        }

        void OnLongKeyPressed(object sender, ScaleKeyPress key)
        {
            // Only a long press of the menu key requests unregistration. The flag is set before
            // releasing the wait, so the waiter sees it.
            if (key == ScaleKeyPress.MainDisplayMenu)
            {
                _unregisterRequested = true;
                _waitForKeyPressWhenScaleInSleep.Set();
            }
        }

        void StartScaleDisplay()
        {
            _amRunning = false;
            _mainDisplayHandler.Start();
        }

        public bool ActLikeBatchIsSelected()
        {
            if (!_amRunning)
            {
                return false;
            }
            // Releases only the sleep wait. The flags make OnNoBatchesAvailable skip the display
            // restart, and the true return tells the adapter that this screen owned the selection.
            _sleepTimerExpired = true;
            BatchWasSelected = true;
            _waitForKeyPressWhenScaleInSleep.Set();
            return true;
        }

        public void ActLikeBatchIsComplete()
        {
            BatchWasSelected = false;
            // Clears the selection and restarts the display, which also marks this handler as no
            // longer running.
            StartScaleDisplay();
        }
    }
}
