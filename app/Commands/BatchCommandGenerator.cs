/*
 * Builds the linked chain of batch steps for a payload. The chain is assembled back to front. It
 * starts from the result step, adds one pour step per ingredient in front, and for a fresh batch
 * adds a container step at the very front. A recalculated workflow drops ingredients whose
 * remaining amount is practically zero and leaves out the container step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MITEVEX.PaintScale.Domain;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.MettlerToledo;

namespace MITEVEX.PaintScale.Commands
{
	public class BatchCommandGenerator : IBatchCommandGenerator
	{
		private readonly IScaleCommandSender _commandSender;
		private readonly IScaleResponseDispatcher _dispatcher;
		private readonly ILogger _logger;
		private readonly ICompletedBatchesQueue _completedBatchesQueue;
		private readonly IRecalcHandler _recalcHandler;
		private readonly IConfirmationManager _confirmationManager;
		private readonly IWeightRetriever _weightRetriever;
		private readonly ITareWeightSetter _tareWeightSetter;


		public BatchCommandGenerator(IScaleResponseDispatcher dispatcher, IScaleCommandSender commandSender, ILogger logger, ICompletedBatchesQueue completedBatchesQueue, 
            IRecalcHandler recalcHandler, IConfirmationManager confirmationManager, IWeightRetriever weightRetriever, 
            ITareWeightSetter tareWeightSetter)
		{
			_commandSender = commandSender;
			_dispatcher = dispatcher;
			_logger = logger;
            _completedBatchesQueue = completedBatchesQueue;
            _recalcHandler = recalcHandler;
            _confirmationManager = confirmationManager;
            _weightRetriever = weightRetriever;
            _tareWeightSetter = tareWeightSetter;
		}
		/// <summary>
		/// For three ingredients the result is PlaceContainer → Pour → Pour → Pour → BatchResult.
		/// Completion is hooked on the result step and cancellation only on the first step.
		/// </summary>
		public IBatchFlowCommand CreateCommandWorkflow(ICommandPayload commandPayload, Action onBatchCompleted = null, Action onBatchCancelled = null)
		{
			IBatchFlowCommand command = new BatchResultCommand(_commandSender, _dispatcher, _logger, _completedBatchesQueue);
		    command.BatchCompleted += onBatchCompleted;
		    for (var i = 0; i < commandPayload.Batch.Ingredients.Count(); i++)
			{
				command = AddPourIngredientCommand(command);
			}

		    var firstCommand = AddPlaceContainerCommand(command);
		    firstCommand.BatchCancelled += onBatchCancelled;
			return firstCommand;
		}
        /// <summary>
        /// Reuses the payload after resetting it to skip the excluded ingredients. With four
        /// ingredients and one at 0.004 g remaining, three pour steps lead to the result step. No
        /// cancellation handler is attached here.
        /// </summary>
        public IBatchFlowCommand CreateRecalculatedWorkflow(ICommandPayload commandPayload, Action onBatchCompleted = null)
        {
			var excludedIngredients = ExcludeIngredients(commandPayload);
			commandPayload.ResetForRecalc(excludedIngredients);
			IBatchFlowCommand command = new BatchResultCommand(_commandSender, _dispatcher, _logger, _completedBatchesQueue);
			command.BatchCompleted += onBatchCompleted;
			for (var i = 0; i < commandPayload.Batch.Ingredients.Count() - excludedIngredients.Count(); i++)
			{
				command = AddPourIngredientCommand(command);
			}

			return command;
		}
		private static Ingredient[] ExcludeIngredients(ICommandPayload commandPayload)
		{
			List<Ingredient> excludedIngredients = new List<Ingredient>();
			ExcludeIngredientsWithZeroRemainingAmounts(commandPayload, excludedIngredients);
			return excludedIngredients.ToArray();
		}
        /// <summary>
        /// Wraps the given chain so the new step runs first and then hands over to it.
        /// </summary>
        private IBatchFlowCommand AddPlaceContainerCommand(IBatchFlowCommand command)
	    {
            return new PlaceContainerCommand(_commandSender, _dispatcher, _logger)
            {
                NextCommand = command
            };
        }
        private IBatchFlowCommand AddPourIngredientCommand(IBatchFlowCommand command)
		{
            return new PourIngredientCommand(_commandSender, _dispatcher, _logger, _recalcHandler, _confirmationManager, _weightRetriever, _tareWeightSetter)
            {
                NextCommand = command
            };
		}
	    private static void ExcludeIngredientsWithZeroRemainingAmounts(ICommandPayload commandPayload, List<Ingredient> excludedIngredients)
	    {
	        var zeroRemainingAmounts = commandPayload.Batch.Ingredients.Where(ValueIsOutOfPrecision);
	        excludedIngredients.AddRange(zeroRemainingAmounts);
	    }
	    /// <summary>
	    /// The decimal constructor with scale 2 gives 0.01. Math.Abs makes the lower bound hold for
	    /// every value, so any amount strictly between -0.01 and 0.01, such as -0.005, counts as
	    /// nothing left.
	    /// </summary>
	    private static bool ValueIsOutOfPrecision(Ingredient ingredient)
	    {
	        return decimal.Zero <= Math.Abs(ingredient.RemainingAmountInGrams) && Math.Abs(ingredient.RemainingAmountInGrams) < 0.01m;
	    }
	}
}
