/*
 * Reports the ingredient being poured as a position in the batch's ingredient list. Its
 * UpdateWorkflow action replaces a running batch event in DeviceState; the list is kept as given,
 * and the index is not checked against its count.
 */
using System.Collections.Generic;
using MITEVEX.PaintScale.Domain;

namespace MITEVEX.PaintScale.UserInterface
{
	public class PourIngredientEvent : IBatchEvent
	{
		public PourIngredientEvent(int batchId, string repairOrderNumber, int currentIngredientIndex, List<Ingredient> ingredients)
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
