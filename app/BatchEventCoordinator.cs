/*
 * Runs the over-pour and under-pour recalculation prompts. It writes a message to the scale's
 * secondary display and blocks the calling thread, polling until the operator confirms or cancels
 * on the keypad. If confirmed, it recalculates through the recalc handler, then reports Completed
 * or Cancelled through RecalcCompleted. Key presses arrive on the dispatcher's KeyPressed event.
 * OnKeyPressed sets the shared flags that the polling loop reads.
 */
using System;
using System.Threading;
using MITEVEX.PaintScale.Domain;
using MITEVEX.PaintScale.Events;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.MettlerToledo;
using MettlerToledoCommands = MITEVEX.PaintScale.MettlerToledo.MettlerToledoCommands;

namespace MITEVEX.PaintScale
{
    public class BatchEventCoordinator : IBatchEventCoordinator
    {
        private readonly IScaleCommandSender _commandSender;
        private readonly IScaleResponseDispatcher _dispatcher;
        private readonly IRecalcHandler _recalcHandler;
        private Batch _batch;
        private bool _waitingForConfirmation;
        private bool _recalculated;
        /// <summary>
        /// Both handlers invoke this event directly, so a subscriber must be attached before a
        /// multi-ingredient recalc is handled.
        /// </summary>
        public event Action<RecalculationStatus> RecalcCompleted;

        public BatchEventCoordinator(IScaleCommandSender commandSender, IScaleResponseDispatcher dispatcher, IRecalcHandler recalcHandler)
        {
            _commandSender = commandSender;
            _dispatcher = dispatcher;
            _recalcHandler = recalcHandler;
        }

        public void HandleEvent(BatchEventType eventType, Batch batch)
        {
            // Other event types fall through and are ignored.
            if (eventType == BatchEventType.Overpour) HandleOverPourRecalc(batch);
            if (eventType == BatchEventType.Underpour) HandleUnderPourRecalc(batch);
        }

        private void HandleUnderPourRecalc(Batch batch)
        {
            // Returns before subscribing or prompting, so RecalcCompleted is not raised for a
            // single-ingredient batch.
            if (batch.Ingredients.Count == 1) return;
            // OnKeyPressed removes this subscription itself on confirm or cancel.
            _dispatcher.KeyPressed += OnKeyPressed;
            _batch = batch;

            _commandSender.HandleMettlerCommands(MettlerToledoCommands.CommandType.DisplaySecondaryText, Properties.Resources.UnderPourRecalculateMessage);
            _waitingForConfirmation = true;
                
            // Blocks the caller in 35 ms steps. Keys other than confirm or cancel keep it waiting,
            // and there is no timeout.
            while (_waitingForConfirmation)
            {
                Thread.Sleep(35);
            }

            if (_recalculated)
            {
                _recalcHandler.RecalculateUnderPour(_batch);
            }

            // _recalculated holds the operator's last decision, set by OnKeyPressed just before it
            // released the loop.
            var status = _recalculated ? RecalculationStatus.Completed : RecalculationStatus.Cancelled;

            RecalcCompleted(status);
        }

        private void HandleOverPourRecalc(Batch batch)
        {
            if (batch.Ingredients.Count == 1) return;
            _dispatcher.KeyPressed += OnKeyPressed;
            _batch = batch;

            // Same flow as the under-pour path, except for the message shown and the recalculation
            // method called on confirm.
            _commandSender.HandleMettlerCommands(MettlerToledoCommands.CommandType.DisplaySecondaryText, Properties.Resources.RecalculateMessage);
            _waitingForConfirmation = true;
                
            while (_waitingForConfirmation)
            {
                Thread.Sleep(35);
            }

            if (_recalculated)
            {
                _recalcHandler.RecalculateOverpour(_batch);
            }

            var status = _recalculated ? RecalculationStatus.Completed : RecalculationStatus.Cancelled;

            RecalcCompleted(status);
        }

        void OnKeyPressed(object sender, ScaleKeyPress key)
        {
            // Unsubscribes only on a deciding key, so unrelated presses leave the handler
            // attached.
            if (key == ScaleKeyPress.ConfirmRecalc || key == ScaleKeyPress.CancelRecalc)
            {
                _dispatcher.KeyPressed -= OnKeyPressed;
            }

            if (key == ScaleKeyPress.ConfirmRecalc)
            {
                _waitingForConfirmation = false;
                _recalculated = true;
            }
            else
            {
                if (key == ScaleKeyPress.CancelRecalc)
                {
                    _waitingForConfirmation = false;
                    _recalculated = false;
                }
            }
        }
    }
}
