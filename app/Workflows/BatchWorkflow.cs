/*
 * Runs a paint batch as a command loop: each event sent to the device returns an operator command,
 * and a handler turns that command into the next event. Start runs an outer loop. Selecting a
 * batch starts DoBatchMix as a task whose own loop, on a linked token, handles container taring
 * and each pour while the outer loop blocks on its result. The handlers share _batch,
 * _currentIngredient, _currentIngredientPlace and _containerWeight, and the pour commands throw if
 * the container has not been tared. Finishing, aborting or mix-later calls EndBatchPourJob, which
 * cancels the task's token so its loop hands its last event back to the outer loop.
 */
using System;
using System.Linq;
using System.Threading;
using MITEVEX.PaintScale.Domain;
using MITEVEX.PaintScale.Domain.ExtensionMethods;
using MITEVEX.PaintScale.API;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.Interfaces.Workflows;
using IBatchWorkflow = MITEVEX.PaintScale.Interfaces.Workflows.IBatchWorkflow;
using MITEVEX.PaintScale.UserInterface;
using System.Threading.Tasks;
using MITEVEX.PaintScale;

namespace MITEVEX.PaintScale.Workflows
{
    public class BatchWorkflow : IBatchWorkflow
    {
        /// <summary>
        /// Static, so every BatchWorkflow in the process shares it; it is true once the container
        /// weight has been taken for the current mix.
        /// </summary>
        private static bool _placeContainerCalled;
        private readonly IBatchClient _batchClient;
        private readonly ICompletedBatchesQueue _completedBatchesQueue;
        private readonly IWorkflowDevice _interfaceFacade;
        private readonly ILogger _logger;
        private Batch _batch;
        private CancellationTokenSource _batchJobToken;
        private Task<IBatchEvent> _batchMixTask;
        private decimal _containerWeight;
        private Ingredient _currentIngredient;

        /// <summary>
        /// The 1-based position of the current ingredient, matched against Ingredient.Index; 0
        /// means the container step, before any ingredient.
        /// </summary>
        private int _currentIngredientPlace;


        public BatchWorkflow(IBatchClient batchClient, IWorkflowDevice interfaceFacade, ILogger logger, ICompletedBatchesQueue completedBatchesQueue)
        {
            _batchClient = batchClient;
            _interfaceFacade = interfaceFacade;
            _logger = logger;
            _completedBatchesQueue = completedBatchesQueue;
        }

        private bool BatchMixIsInProgress => _batchMixTask?.IsCompleted == false;

        /// <summary>
        /// Index runs from 1 to Count, so the last ingredient sits at place Count.
        /// </summary>
        private bool CurrentIngredientIsLastIngredient => _currentIngredientPlace == _batch.Ingredients?.Count;

        /// <summary>
        /// Opens the outer loop with BatchRequestedComplete; the loop runs until runtimeToken is
        /// cancelled.
        /// </summary>
        public void Start(IScaleInterface scaleInterface, CancellationToken runtimeToken = default)
        {
            var request = new BatchRequestedComplete();

            SendBatchEventAndWaitForResponse(request, runtimeToken);
        }

        /// <summary>
        /// Routes each command to its handler, and the returned event is what the loop sends next.
        /// Unrecognised commands fall back to BatchRequestedComplete.
        /// </summary>
        private IBatchEvent HandleCommand(IBatchCommand command, CancellationToken token = default)
        {
            switch (command)
            {
                case SelectBatchCommand select:
                    return HandleBatchSelect(select, token);
                case MixLaterBatchCommand mixLaterCommand:
                    return HandleMixLaterCommand(mixLaterCommand);
                case TareWeightCommand tareWeight:
                    return HandleTareWeight(tareWeight);
                case UnderpourCommand underpourCommand:
                    return HandleUnderpourResponse(underpourCommand);
                case OverpourCommand overpourCommand:
                    return HandleOverpourResponse(overpourCommand);
                case SkipCommand skipCommand:
                    return HandleSkipResponse(skipCommand);
                case RequestAbortCommand abortCommand:
                    // The first abort step only asks for confirmation; only AbortBatchCommand
                    // changes the batch.
                    return new RequestAbortEvent(abortCommand.BatchId);
                case AbortBatchCommand abortCommand:
                    return HandleBatchAborted(abortCommand);
                case UnderpourConfirmCommand underpourConfirmCommand:
                    return HandleUnderpourConfirm(underpourConfirmCommand);
                default:
                    return new BatchRequestedComplete();
            }
        }

        private IBatchEvent HandleUnderpourConfirm(UnderpourConfirmCommand underpourConfirmCommand)
        {
            return new UnderpourConfirmEvent(underpourConfirmCommand.BatchId);
        }

        /// <summary>
        /// ShouldSkip true marks the ingredient recorded so the walk moves past it. False leaves it
        /// unrecorded and re-sends the same pour screen.
        /// </summary>
        private IBatchEvent HandleSkipResponse(SkipCommand skipCommand)
        {
            if (!_placeContainerCalled)
            {
                throw new NotImplementedException("Cannot skip placing container.");
            }

            _currentIngredient.ActualRecorded = skipCommand.ShouldSkip;

            MoveToNextRecordedOrLastIngredient();

            // The batch closes only when the walk ends on the last ingredient and that ingredient
            // is recorded; otherwise the current ingredient still needs pouring.
            if (_currentIngredient.ActualRecorded && CurrentIngredientIsLastIngredient)
            {
                SendBatchInProgressToMosaicAndMaybePrint();
                EndBatchPourJob();
                return new BatchClosedEvent(_batch.Id, _batch.RepairOrderNumber, _batch.Ingredients);
            }
            return SetIngredientOnScaleAndBuildPourResponse();
        }

        private IBatchEvent SetIngredientOnScaleAndBuildPourResponse()
        {
            // The remaining amount goes to the scale before the UI is told which place to pour.
            _interfaceFacade.SetIngredientWeight(_currentIngredient.ToPourInGrams);
            return new PourIngredientEvent(_batch.Id, _batch.RepairOrderNumber, _currentIngredientPlace, _batch.Ingredients);
        }

        private IBatchEvent HandleOverpourResponse(OverpourCommand overpourCommand)
        {
            if (!_placeContainerCalled)
            {
                throw new NotImplementedException("Cannot overpour before container is placed");
            }

            _currentIngredient.ActualRecorded = true;

            // Rescales every other ingredient by the batch's largest overpour ratio and restarts
            // the walk at place 1. Because rescaled ingredients are unrecorded, the walk stops at
            // the first one that needs a new pour.
            if (overpourCommand.ShouldRecalculate)
            {
                var largest = _batch.GetLargestOverpourFactor();

                _batch.RecalculateBatchByFactor(largest.Factor, largest.IndexOfLargestOverpour);
                _currentIngredientPlace = 1;
                _currentIngredient = _batch.Ingredients.First(i => i.Index == _currentIngredientPlace);
            }
            MoveToNextRecordedOrLastIngredient();

            if (_currentIngredient.ActualRecorded && CurrentIngredientIsLastIngredient)
            {
                SendBatchInProgressToMosaicAndMaybePrint();
                EndBatchPourJob();
                return new BatchClosedEvent(_batch.Id, _batch.RepairOrderNumber, _batch.Ingredients);
            }
            return SetIngredientOnScaleAndBuildPourResponse();
        }

        private IBatchEvent HandleUnderpourResponse(UnderpourCommand underpourCommand)
        {
            if (!_placeContainerCalled)
            {
                throw new NotImplementedException("Cannot underpour before container is placed");
            }
            _currentIngredient.ActualRecorded = underpourCommand.ShouldAdvance;
            // On the last ingredient, advancing closes the batch at once, after an optional
            // rescale by actual/target.
            if (underpourCommand.ShouldAdvance && CurrentIngredientIsLastIngredient)
            {
                if (underpourCommand.ShouldRecalculate)
                {
                    _batch.RecalculateBatchByFactor(_currentIngredient.GetUnderpourFactor(), _currentIngredientPlace);
                }
                SendBatchInProgressToMosaicAndMaybePrint();

                EndBatchPourJob();
                return new BatchClosedEvent(_batch.Id, _batch.RepairOrderNumber, _batch.Ingredients);
            }

            // Before the last ingredient, a rescale from an underpour is allowed only on the first
            // ingredient and only if the batch was never recalculated. Actual 30 on target 40
            // gives factor 0.75, so a 20 g ingredient becomes 15 g.
            if (underpourCommand.ShouldRecalculate)
            {
                if (_batch.Recalculated || _currentIngredient.Index != 1)
                {
                    throw new NotImplementedException("You cannot recalculate an underpour after the first ingredient, or after a recalculation");
                }
            }

            if (underpourCommand.ShouldRecalculate)
            {
                _batch.RecalculateBatchByFactor(_currentIngredient.GetUnderpourFactor(), _currentIngredientPlace);
            }

            MoveToNextRecordedOrLastIngredient();

            if (_currentIngredient.ActualRecorded && CurrentIngredientIsLastIngredient)
            {
                SendBatchInProgressToMosaicAndMaybePrint();

                EndBatchPourJob();
                return new BatchClosedEvent(_batch.Id, _batch.RepairOrderNumber, _batch.Ingredients);
            }
            return SetIngredientOnScaleAndBuildPourResponse();
        }

     

        /// <summary>
        /// Ends a running mix only if its token is not already cancelled; the inner loop then
        /// returns MixLaterBatchEvent to the outer loop.
        /// </summary>
        private IBatchEvent HandleMixLaterCommand(MixLaterBatchCommand command)
        {
            if (BatchMixIsInProgress && !_batchJobToken.IsCancellationRequested)
            {
                EndBatchPourJob();
            }

            return new MixLaterBatchEvent(command.BatchId);
        }

        private IBatchEvent HandleBatchSelect(SelectBatchCommand command, CancellationToken token = default)
        {
            // A positive id already waiting in the completed-batches queue is reported as not
            // found rather than mixed again.
            if (command.BatchId > 0 && _completedBatchesQueue.Batches?.Any(b => b.Id == command.BatchId) == true)
            {
                return new BatchNotFoundEvent(command.BatchId, "Batch Not Found");
            }

            // A select that arrives during a mix is handled on the mix task itself, so it is
            // answered with mix-later.
            if (BatchMixIsInProgress)
            {
                return new MixLaterBatchEvent(command.BatchId);
            }

            var data = _batchClient.TryGetBatchResult(command.BatchId);

            if (data.WebResult != WebResult.DataAvailable)
                return new BatchNotFoundEvent(command.BatchId, "Batch Not Found");

            // If Data or its Ingredients is null, the sum is null and the lifted comparison is
            // false, so the size check passes.
            var totalAmount = data.Data?.Ingredients?.Sum(ingredient => ingredient.TargetAmountInGrams);
            if (totalAmount > _interfaceFacade.MaxWeight())
                return new BatchTooBigEvent();

            _batch = data.Data;

            _batchJobToken?.Dispose();
            _batchJobToken = CancellationTokenSource.CreateLinkedTokenSource(token);
            // The mix loop runs on its own task with a token linked to the caller's, so cancelling
            // either token ends it.
            _batchMixTask = Task<IBatchEvent>.Factory.StartNew(() => DoBatchMix(), _batchJobToken.Token);
            try
            {
                // Blocks until the mix loop ends, and its final event (closed, aborted or
                // mix-later) becomes the outer loop's next event. A cancelled task surfaces as an
                // OperationCanceledException and falls back to BatchRequestedComplete.
                return _batchMixTask.GetAwaiter().GetResult();
            }
            catch (OperationCanceledException exception)
            {
                _logger.WriteLine("Error during batch {0}", data.Data.Id);
                _logger.LogError(exception);
                return new BatchRequestedComplete();
            }
        }


        /// <summary>
        /// On the first call a tare captures the container; on later calls it confirms a pour.
        /// </summary>
        private IBatchEvent HandleTareWeight(TareWeightCommand tareWeightCommand)
        {
            if (!_placeContainerCalled)
            {
                _placeContainerCalled = true;
                RecordContainerWeight();
                // The container plus every remaining pour must fit the scale; if not, the
                // out-of-range event is returned before any ingredient is selected.
                var calculatedMaxWithContainer = _containerWeight + _batch.Ingredients.Sum(i => i.ToPourInGrams);
                if (calculatedMaxWithContainer > _interfaceFacade.MaxWeight())
                {
                    return new BatchSubtotalOutOfRangeEvent(_batch.Id, _batch.RepairOrderNumber, _currentIngredientPlace, _batch.Ingredients, calculatedMaxWithContainer);
                }
                MoveToNextIngredient();
                return SetIngredientOnScaleAndBuildPourResponse();
            }
            // Adds the scale's change in weight to what was already recorded, so repeated tares on
            // one ingredient accumulate.
            _currentIngredient.ActualAmountInGrams = (_currentIngredient.ActualAmountInGrams ?? decimal.Zero) + _interfaceFacade.GetChangeInWeight(_currentIngredient.ToPourInGrams);

            // Projects the final weight: unpoured ingredients count at their target, and poured
            // ones at their actual plus what is still to pour.
            var weightToBeAdded = _containerWeight + _batch.Ingredients.Sum(i => (i.ActualAmountInGrams == null
                ? i.TargetAmountInGrams
                : i.ActualAmountInGrams + i.ToPourInGrams));
            if (weightToBeAdded > _interfaceFacade.MaxWeight())
            {
                // Marks the current ingredient recorded so the walk can move past it.
                _currentIngredient.ActualRecorded = true;
                return new BatchSubtotalOutOfRangeEvent(_batch.Id, _batch.RepairOrderNumber, _currentIngredientPlace, _batch.Ingredients, weightToBeAdded.Value);
            }

            switch (_currentIngredient.GetPourResult())
            {
                case IngredientPourResult.PourComplete:
                    _currentIngredient.ActualRecorded = true;

                    MoveToNextRecordedOrLastIngredient();

                    if (_currentIngredient.ActualRecorded && CurrentIngredientIsLastIngredient)
                    {
                        SendBatchInProgressToMosaicAndMaybePrint();

                        EndBatchPourJob();
                        return new BatchClosedEvent(_batch.Id, _batch.RepairOrderNumber, _batch.Ingredients);
                    }
                    return SetIngredientOnScaleAndBuildPourResponse();
                case IngredientPourResult.Overpoured:
                    // Before a rescale is offered, the projected rescaled total including the
                    // container is compared with the fixed value 7500.
                    if (_batch.GetExpectedRecalculatedBatchTotal(_containerWeight) > 7500)
                    {
                        return new OverpourRecalculationOutOfRangeEvent(_batch.Id, _batch.RepairOrderNumber, _currentIngredientPlace, _batch.Ingredients);
                    }
                    return new OverpourEvent(_batch.Id, _batch.RepairOrderNumber, _currentIngredientPlace, _batch.Ingredients);
                case IngredientPourResult.Underpoured:
                    return new UnderpourEvent(_batch.Id, _batch.RepairOrderNumber, _currentIngredientPlace, _batch.Ingredients);
                case IngredientPourResult.Skipped:
                    return new SkipIngredientEvent(_batch.Id, _batch.RepairOrderNumber, _currentIngredientPlace, _batch.Ingredients);
            }
            throw new NotImplementedException($"We do not handle pour results of {_currentIngredient.GetPourResult()}");
        }

        /// <summary>
        /// Declining the abort re-sends the current pour screen. Confirming adds what the scale shows
        /// to what an unrecorded current ingredient already holds, then queues the batch flagged
        /// Aborted and ends the job.
        /// </summary>
        private IBatchEvent HandleBatchAborted(AbortBatchCommand abortCommand)
        {
            if (!abortCommand.ShouldAbort)
                return new PourIngredientEvent(_batch.Id, _batch.RepairOrderNumber, _currentIngredientPlace,_batch.Ingredients);
            _interfaceFacade.FireAndForgetEvent(new ProcessingBatchMixEvent(_batch.Id));
            try
            {
                if (!_currentIngredient.ActualRecorded)
                {
                    _currentIngredient.ActualAmountInGrams = (_currentIngredient.ActualAmountInGrams ?? decimal.Zero) + _interfaceFacade.GetChangeInWeight(_currentIngredient.ToPourInGrams);
                }
            }
            catch (NullReferenceException e)
            {
                // Reached when no ingredient is current, such as an abort before the container is
                // tared; the batch is not queued, the job ends and the reply is mix-later.
                _logger.WriteLine("Error with CurrentIngredient");
                _logger.LogError(e);
                EndBatchPourJob();
                return new MixLaterBatchEvent(abortCommand.BatchId);
            }

            _batch.Aborted = true;


            SendBatchInProgressToMosaicAndMaybePrint();

            EndBatchPourJob();

            return new BatchAbortedEvent(_batch.Id, _batch.RepairOrderNumber);
        }

        /// <summary>
        /// Repeats send-event, receive-command, handle until the token is cancelled, and returns
        /// the last event built. Any response that is not an IBatchCommand throws.
        /// </summary>
        private IBatchEvent SendBatchEventAndWaitForResponse(IBatchEvent batchStartEvent, CancellationToken token = default)
        {
            IBatchEvent eventToSend = batchStartEvent;
            while (!token.IsCancellationRequested)
            {
                IBatchCommand batchCommand; 
                var response = _interfaceFacade.SendEventAndWaitForCommand(eventToSend, token);
                switch (response)
                {
                    case IBatchCommand tempCommand:
                        batchCommand = tempCommand;
                        break;
                    default:
                        throw new NotImplementedException("We do not receive commands of other types here");
                }
                // When a handler has just cancelled this loop's token, its event is not sent here
                // but returned to the caller.
                eventToSend = HandleCommand(batchCommand, token);
            }
            return eventToSend;
        }

        private IBatchEvent DoBatchMix()
        {
            // Resets the shared step state so a new mix starts at the container step.
            _placeContainerCalled = false;
            _currentIngredientPlace = 0;

            _interfaceFacade.ResetScaleDisplay();
            _interfaceFacade.EnterKeyPressMode();

            return SendBatchEventAndWaitForResponse(new BatchMixStartedEvent(_batch.Id, _batch.RepairOrderNumber, _batch.Ingredients), _batchJobToken.Token);
        }


        private void RecordContainerWeight()
        {
            var containerWeight = _interfaceFacade.GetChangeInWeight(decimal.Zero);
            // Clamps negative readings to zero.
            _containerWeight = containerWeight > decimal.Zero ? containerWeight : decimal.Zero;
        }

        private void MoveToNextIngredient()
        {
            _currentIngredientPlace++;
            // First throws if no ingredient has this Index.
            _currentIngredient = _batch.Ingredients.First(i => i.Index == _currentIngredientPlace);
        }

        private void MoveToNextRecordedOrLastIngredient()
        {
            // Stops at the first unrecorded ingredient, or on the last ingredient whatever its
            // state.
            while (_currentIngredient.ActualRecorded && !CurrentIngredientIsLastIngredient)
            {
                MoveToNextIngredient();
            }
        }

        private void SendBatchInProgressToMosaicAndMaybePrint()
        {
            // Every finishing path, including abort, queues the batch here.
            _completedBatchesQueue.AddBatchToQueueAndProcess(_batch.SetNegativeOrNullIngredientsTo0());
        }

        private void EndBatchPourJob()
        {
            // Clears all per-mix state. Cancelling the job token is what ends DoBatchMix's loop
            // once the current handler returns.
            _placeContainerCalled = false;
            _currentIngredient = null;
            _currentIngredientPlace = 0;
            _containerWeight = decimal.Zero;
            _batchJobToken.Cancel();
            _interfaceFacade.ResetScaleDisplay();
        }
    }
}
