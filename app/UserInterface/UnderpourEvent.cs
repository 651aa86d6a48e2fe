/*
 * Carries the same pour snapshot as PourIngredientEvent (batch, repair order number, ingredient
 * list and index) with an UpdateWorkflow action.
 */
using MITEVEX.PaintScale.Domain;
using System.Collections.Generic;

namespace MITEVEX.PaintScale.UserInterface
{
	public class UnderpourEvent : IBatchEvent
	{
		public UnderpourEvent(int? batchId, string repairOrderNumber, int currentIngredientIndex, List<Ingredient> ingredients)
		{
			BatchId = batchId;
			RepairOrderNumber = repairOrderNumber;
			CurrentIngredientIndex = currentIngredientIndex;
			Ingredients = ingredients;
		}

		/// <summary>
		/// Leaves BatchId, RepairOrderNumber and Ingredients null and the index at 0, yet
		/// WorkflowAction is still UpdateWorkflow, because the initializer runs for every
		/// constructor.
		/// </summary>
		protected UnderpourEvent()
		{
		}

		public int? BatchId { get; }

		public string RepairOrderNumber { get;}

		public int CurrentIngredientIndex { get;}

		public WorkflowAction WorkflowAction{ get; } = WorkflowAction.UpdateWorkflow;

		public List<Ingredient> Ingredients { get; }

	}
}
