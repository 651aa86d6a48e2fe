/*
 * Pour snapshot that adds the batch subtotal as a decimal alongside the batch, repair order
 * number, ingredient list and current index. The subtotal is stored exactly as passed, with no
 * range check here, and the UpdateWorkflow action keeps this as DeviceState's current batch event.
 */
using MITEVEX.PaintScale.Domain;
using System.Collections.Generic;

namespace MITEVEX.PaintScale.UserInterface
{
	public class BatchSubtotalOutOfRangeEvent : IBatchEvent
	{
		public BatchSubtotalOutOfRangeEvent(int? batchId, string repairOrderNumber, int currentIngredientIndex, List<Ingredient> ingredients, decimal batchSubtotal)
		{
			BatchId = batchId;
			RepairOrderNumber = repairOrderNumber;
			CurrentIngredientIndex = currentIngredientIndex;
			Ingredients = ingredients;
			BatchSubtotal = batchSubtotal;
		}

		public int? BatchId { get; }

		public string RepairOrderNumber { get;}

		public int CurrentIngredientIndex { get;}

		public WorkflowAction WorkflowAction { get; } = WorkflowAction.UpdateWorkflow;

		public List<Ingredient> Ingredients { get; }

		public decimal BatchSubtotal { get; }

	}
}
