/*
 * Ends a batch workflow: its StopWorkflow action clears DeviceState's current event. It keeps the
 * batch, repair order number and ingredients, with null text or ingredients replaced by empty
 * values.
 */
using System.Collections.Generic;
using System.Linq;
using MITEVEX.PaintScale.Domain;

namespace MITEVEX.PaintScale.UserInterface
{
	public class BatchClosedEvent : IBatchEvent
	{
		public BatchClosedEvent(int batchId, string repairOrderNumber = null, IEnumerable<Ingredient> ingredients = null)
		{
			BatchId = batchId;
			RepairOrderNumber = repairOrderNumber ?? string.Empty;
			Ingredients = ingredients ?? Enumerable.Empty<Ingredient>();
		}
		
		public int? BatchId { get; }

		public string RepairOrderNumber { get; }

		public IEnumerable<Ingredient> Ingredients { get; }

		public WorkflowAction WorkflowAction { get;} = WorkflowAction.StopWorkflow;
	}
}
