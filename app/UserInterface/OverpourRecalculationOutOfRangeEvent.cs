/*
 * Same snapshot shape as OverpourEvent (nullable batch identifier, repair order number, ingredient
 * list and current index), sent as UpdateWorkflow so DeviceState keeps tracking the batch
 * workflow.
 */
using MITEVEX.PaintScale.Domain;
using System.Collections.Generic;

namespace MITEVEX.PaintScale.UserInterface
{
	public class OverpourRecalculationOutOfRangeEvent : IBatchEvent
	{
		public OverpourRecalculationOutOfRangeEvent(int? batchId, string repairOrderNumber, int currentIngredientIndex, List<Ingredient> ingredients)
		{
			BatchId = batchId;
			RepairOrderNumber = repairOrderNumber;
			CurrentIngredientIndex = currentIngredientIndex;
			Ingredients = ingredients;
		}

		public int? BatchId { get; }

		public string RepairOrderNumber { get; }

		public int CurrentIngredientIndex { get; }

		public WorkflowAction WorkflowAction { get; } = WorkflowAction.UpdateWorkflow;

		public List<Ingredient> Ingredients { get; }

	}
}
