/*
 * Logs the finished batch to the logger as a results block, with one line per ingredient showing
 * its remaining and poured grams. It then hands the batch to the completed-batches queue and
 * signals completion. The command needs no scale events, so its setup and teardown do nothing.
 */
using MITEVEX.PaintScale.Domain;
using MITEVEX.PaintScale.Events;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.MettlerToledo;

namespace MITEVEX.PaintScale.Commands
{
    public class BatchResultCommand : BatchCommandBase
    {
         private ICompletedBatchesQueue _completedBatchesQueue;

        public BatchResultCommand(IScaleCommandSender commandSender, IScaleResponseDispatcher dispatcher, ILogger logger, ICompletedBatchesQueue completedBatchesQueue)
            : base(commandSender, dispatcher, logger)
        {
            _completedBatchesQueue = completedBatchesQueue;
        }

        protected override void Setup()
        {
        }

        protected override void TearDown()
        {
        }

        protected override void OnCommandExecute()
        {
            _logger.WriteLine("*****");
            _logger.WriteLine("Results for mixing batch: {0}", CommandPayload.Batch.DisplayName);

            foreach (Ingredient ingredient in CommandPayload.Batch.Ingredients)
            {
                _logger.WriteLine("    Ingredient: {0}  Requested Weight: {1}  Poured Weight: {2}", 
                        ingredient.DisplayName, ingredient.RemainingAmountInGrams, ingredient.ActualAmountInGrams);
            }

            _logger.WriteLine("*****");

            // The batch is queued before OnBatchCompleted, so it has been handed off before any
            // completion listener runs.
            _completedBatchesQueue.AddBatchToQueueAndProcess(CommandPayload.Batch);
            OnBatchCompleted();
        }
    }
}
