/*
 * Runs one batch mix at a time. It builds a chain of commands, hooks each ingredient step to a
 * handler and starts the chain. It then blocks on a flag until the chain completes, is cancelled,
 * aborted or closed. Ingredient events other than skip and abort go to the event coordinator, and
 * a passed recalculation splices a new chain after the step that raised the event. Select commands
 * take the batch from the application cache, fetching and caching it from the server when it is
 * absent.
 */
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using MITEVEX.PaintScale.API;
using MITEVEX.PaintScale.Commands;
using MITEVEX.PaintScale.Domain;
using MITEVEX.PaintScale.Events;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.UserInterface;
using IBatchClient = MITEVEX.PaintScale.API.IBatchClient;

namespace MITEVEX.PaintScale
{
    public class BatchWorkflow : IBatchWorkflow
    {
        private static ILogger _logger;
        private readonly IApplicationCache _applicationCache;
        private readonly IBatchCommandGenerator _batchCommandGenerator;
        private readonly IBatchEventCoordinator _batchEventCoordinator;
        private readonly IBatchWorkflowFacade _batchWorkflowFacade;
        private readonly ICompletedBatchesQueue _completedBatchesQueue;

        /// <summary>
        /// The batch being mixed; the event handlers read it, so it must be set before the chain
        /// starts.
        /// </summary>
        private Batch _batch;
        /// <summary>
        /// The ingredient step that last raised a forwarded event; the recalculated chain is
        /// attached after it.
        /// </summary>
        private IBatchFlowCommand _eventCommand;
        private CommandPayload _commandPayload;
        private bool _waitingForCompletion;
        private IBatchClient _batchClient;

        public BatchWorkflow(IBatchCommandGenerator batchCommandGenerator, ILogger logger, IBatchEventCoordinator batchEventCoordinator, ICompletedBatchesQueue completedBatchesQueue, IBatchWorkflowFacade batchWorkflowFacade, IApplicationCache applicationCache, IBatchClient batchClient)
        {
            _batchClient = batchClient;
            _batchCommandGenerator = batchCommandGenerator;
            _logger = logger;
            _batchEventCoordinator = batchEventCoordinator;
            _completedBatchesQueue = completedBatchesQueue;
            _batchWorkflowFacade = batchWorkflowFacade;
            _applicationCache = applicationCache;

            batchEventCoordinator.RecalcCompleted += OnRecalcCompleted;
            _batchWorkflowFacade.BatchCommandDispatcher += OnCommandReceived;
        }


        /// <summary>
        /// Blocks the calling thread, checking every 35 ms, until a handler clears the wait flag.
        /// </summary>
        public virtual void StartBatchWorkflow(Batch batch)
        {
            // Set before the chain executes, because a chain that finishes at once would otherwise
            // have its clear overwritten and the loop would never end.
            _waitingForCompletion = true;
            _batchWorkflowFacade.HandleEvent(new BatchMixStartedEvent(batch.Id, batch.RepairOrderNumber));
            _batch = batch;
            _commandPayload = new CommandPayload(batch);
            var commandWorkflow = _batchCommandGenerator.CreateCommandWorkflow(_commandPayload,
                OnBatchCompleted, OnBatchCancelled);

            // Subscribing must come before Execute so that events from the first step are not
            // missed.
            SubscribeIngredientsToBatchEvents(commandWorkflow);
            commandWorkflow.Execute(_commandPayload);

            while (_waitingForCompletion)
                Thread.Sleep(35);
            // Only the abort handler sets Aborted, and it also queues the batch. Otherwise the
            // batch counts as closed, whether it completed, was cancelled or was closed by
            // command.
            if (batch.Aborted)
            {
                batch.Aborted = true;
                _batchWorkflowFacade.HandleEvent(new BatchAbortedEvent(batch.Id, batch.RepairOrderNumber));
                return;
            }

            batch.Closed = true;
            _batchWorkflowFacade.HandleEvent(new BatchClosedEvent(batch.Id, batch.RepairOrderNumber));
        }

        private void SubscribeIngredientsToBatchEvents(IBatchFlowCommand command)
        {
            while (command != null)
            {
                var ingredientCommand = command as IIngredientCommand;
                if (ingredientCommand != null) ingredientCommand.BatchEvent += OnIngredientBatchEvent;
                command = command.NextCommand;
            }
        }

        private void OnBatchCancelled()
        {
            _logger.WriteLine("Batch Mix Cancelled.");
            _waitingForCompletion = false;
        }

        private void OnBatchCompleted()
        {
            _logger.WriteLine("Batch Mix Completed.");
            _waitingForCompletion = false;
        }

        private void OnIngredientBatchEvent(object sender, BatchEventArgs batchEventArgs)
        {
            var eventType = batchEventArgs.EventType;
            // An abort marks the batch, hands it to the completed-batches queue and releases the
            // wait. It is not forwarded to the coordinator.
            if (eventType == BatchEventType.Abort)
            {
                _batch.Aborted = true;
                _completedBatchesQueue.AddBatchToQueueAndProcess(_batch);
                _waitingForCompletion = false;
            }

            // Skips are only logged and never reach the coordinator, so they cannot trigger a
            // recalculation.
            if (eventType == BatchEventType.IngredientSkipped)
            {
                _logger.WriteLine("Skipped {0} grams of {1} for batch ID: {2}", batchEventArgs.IngredientTargetAmountInGrams,
                    batchEventArgs.IngredientDisplayName, batchEventArgs.BatchId);
                return;
            }

            if (eventType != BatchEventType.Abort)
            {
                // Stored before forwarding because OnRecalcCompleted splices the new chain after
                // this step.
                _eventCommand = sender as IBatchFlowCommand;
                _batchEventCoordinator.HandleEvent(eventType, _batch);
            }
        }

        /// <summary>
        /// Only a completed recalculation acts. The current step is cleaned up, and the recalculated
        /// chain, built from the same payload and ending in OnBatchCompleted, replaces whatever
        /// followed that step.
        /// </summary>
        private void OnRecalcCompleted(RecalculationStatus status)
        {
            if (status == RecalculationStatus.Completed)
            {
                _batch.Recalculated = true;
                var recalcFlow = _batchCommandGenerator.CreateRecalculatedWorkflow(_commandPayload, OnBatchCompleted);
                SubscribeIngredientsToBatchEvents(recalcFlow);
                _eventCommand.Cleanup();
                _eventCommand.NextCommand = recalcFlow;
            }
        }

        private void OnCommandReceived(object sender, IBatchCommand batchCommand)
        {
            if (batchCommand is SelectBatchCommand selectCommand)
            {
                HandleSelectBatchCommand(selectCommand);
            }
            else if (batchCommand is CloseBatchCommand closeCommand)
            {
                HandleCloseBatchCommand(closeCommand);
            }
        }

        /// <summary>
        /// A server miss and a cached batch that is already closed both raise BatchNotFoundEvent
        /// and start nothing.
        /// </summary>
        private void HandleSelectBatchCommand(SelectBatchCommand command)
        {
            if (_applicationCache.Batches == null)
            {
                _applicationCache.Batches = new System.Collections.Generic.List<Batch>();
            }

            // SingleOrDefault throws if two cached batches share the Id. This method adds a batch
            // only after a miss, so it adds no duplicates itself.
            var batch = _applicationCache.Batches.SingleOrDefault(cached => cached.Id == command.BatchId);

            if (batch == null)
            {
                
                var result = _batchClient.GetBatch(command.BatchId);

                if (result.WebResult != WebResult.DataAvailable)
                {
                    _batchWorkflowFacade.HandleEvent(new BatchNotFoundEvent(command.BatchId, "Batch Not Found"));
                    return;
                }

                batch = JsonConvert.DeserializeObject<Batch>(result.Data);
                _applicationCache.Batches.Add(batch);

            }
            else if (batch.Closed)
            {
                _batchWorkflowFacade.HandleEvent(new BatchNotFoundEvent(command.BatchId, "Batch Not Found"));
                return;
            }

            _waitingForCompletion = true;
            StartBatchWorkflow(batch);
        }

        private bool BatchesAreEmptyOrNull()
        {
            return _applicationCache.Batches == null || !_applicationCache.Batches.Any();
        }

        /// <summary>
        /// Releases the wait loop without setting Aborted, so the running mix is reported as
        /// closed.
        /// </summary>
        private void HandleCloseBatchCommand(CloseBatchCommand command)
        {
            _waitingForCompletion = false;
        }
    }
}
