/*
 * Snapshot of a batch after a skip, holding the caller's own ingredient list rather than a copy,
 * plus the current index. Being UpdateWorkflow, it becomes DeviceState's current event only if a
 * batch event already is.
 */
using MITEVEX.PaintScale.Domain;
using System.Collections.Generic;

namespace MITEVEX.PaintScale.UserInterface
{
	public class SkipIngredientEvent : IBatchEvent
	{
		public SkipIngredientEvent(int? batchId, string repairOrderNumber, int currentIngredientIndex, List<Ingredient> ingredients)
		{
			BatchId = batchId;
			RepairOrderNumber = repairOrderNumber;
			CurrentIngredientIndex = currentIngredientIndex;
			Ingredients = ingredients;
		}

		public int? BatchId { get; }

		public string RepairOrderNumber { get; }

		public List<Ingredient> Ingredients { get; }

		public int CurrentIngredientIndex { get; }

		public WorkflowAction WorkflowAction { get; } = WorkflowAction.UpdateWorkflow;

	}
}
