/*
 * Connects the main display menu and the no-batches screen to the batch workflow. A batch picked
 * on the main display goes out as a SelectBatchCommand through BatchCommandDispatcher, and
 * workflow outcomes come back through HandleEvent. Two flags record whether a batch is in progress
 * and whether its selection happened while the no-batches screen was running. When the batch ends,
 * that decides which screen gets control back. StartBatchSelection passes the adapter to the
 * facade before the main display starts.
 */
using System;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.UserInterface;

namespace MITEVEX.PaintScale
{
    public class BatchWorkflowAdapter : IBatchWorkflowAdapter
    {
        private readonly IMainDisplayHandler _mainDisplayHandler;
        private readonly INoBatchesAvailableHandler _noBatchesAvailableHandler;
        /// <summary>
        /// Holds the result of ActLikeBatchIsSelected, which is true only while the no-batches
        /// handler is running.
        /// </summary>
        private bool _cameFromNoBatchScreen;
        private bool _batchAlreadySelected;

        public event EventHandler<IBatchCommand> BatchCommandDispatcher;

        public BatchWorkflowAdapter(IMainDisplayHandler mainDisplayHandler, INoBatchesAvailableHandler noBatchesAvailableHandler)
        {
            Console.WriteLine($"Adapter has been constructed");
            _mainDisplayHandler = mainDisplayHandler;
            _noBatchesAvailableHandler = noBatchesAvailableHandler;
            SetupEvents();
        }

        public void StartBatchSelection(IBatchWorkflowFacade facade)
        {
            facade.AddAdapterAsVisitor(this);
            _mainDisplayHandler.Start();
        }

        public void HandleEvent(IUserEvent userEvent)
        {
            switch (userEvent)
            {
                case BatchMixStartedEvent batchMixStarted:
                    // A mix that started outside the menu is treated as a selection only when none
                    // is already in progress. A menu pick has already set the flag, so it is not
                    // handled twice.
                    if (!_batchAlreadySelected)
                        OnBatchSelected();
                    break;


                case BatchAbortedEvent batchAborted:
                case BatchNotFoundEvent batchNotFound:
                case BatchClosedEvent batchClosedEvent:
                    // An aborted, not-found or closed batch returns control to where selection
                    // began, if a selection was outstanding: the main display is signalled, or the
                    // no-batches handler restarts the display itself. Otherwise it is ignored.
                    if (_batchAlreadySelected && !_cameFromNoBatchScreen)
                    {
                        _batchAlreadySelected = false;
                        _mainDisplayHandler.SignalCommandFinishedProcessing();
                    }
                    else if (_batchAlreadySelected && _cameFromNoBatchScreen)
                    {
                        _batchAlreadySelected = false;
                        _cameFromNoBatchScreen = false;
                        _noBatchesAvailableHandler.ActLikeBatchIsComplete();
                    }
                    break;
            }
        }

        public void OnBatchSelected()
        {
            // When the no-batches screen was not running, the main display is told a menu item was
            // chosen instead.
            _cameFromNoBatchScreen = _noBatchesAvailableHandler.ActLikeBatchIsSelected();
            if (!_cameFromNoBatchScreen)
                _mainDisplayHandler.ActLikeMenuItemSelected();

            _batchAlreadySelected = true;
        }

        private void SetupEvents()
        {
            _mainDisplayHandler.BatchSelected += (sender, batch) =>
            {
                // The flag is set before dispatching, so a mix-start event that follows does not
                // run OnBatchSelected again.
                _batchAlreadySelected = true;
                BatchCommandDispatcher?.Invoke(this, new SelectBatchCommand(batch.Id));
            };
        }
    }
}
