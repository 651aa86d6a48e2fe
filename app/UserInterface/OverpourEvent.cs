/*
 * Pour snapshot raised on an overpour: the batch, its repair order number, the ingredient list as
 * passed and the current index. Its UpdateWorkflow action lets DeviceState swap it in only while a
 * batch event is current.
 */
using MITEVEX.PaintScale.Domain;
using System.Collections.Generic;

namespace MITEVEX.PaintScale.UserInterface
{
	public class OverpourEvent : IBatchEvent
	{

		public OverpourEvent(int? batchId, string repairOrderNumber, int currentIngredientIndex, List<Ingredient> ingredients)
		{
			BatchId = batchId;
			RepairOrderNumber = repairOrderNumber;
			CurrentIngredientIndex = currentIngredientIndex;
			Ingredients = ingredients;
		}

		public int? BatchId { get;}

		public string RepairOrderNumber { get;}

		public int CurrentIngredientIndex { get;}

		public WorkflowAction WorkflowAction { get; } = WorkflowAction.UpdateWorkflow;

		public List<Ingredient> Ingredients { get; }

	}
}
