/*
 * Opens a batch mix with the batch, its repair order number and its ingredients; null text and
 * ingredients become empty values.
 */
using MITEVEX.PaintScale.Domain;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MITEVEX.PaintScale.UserInterface
{
	public class BatchMixStartedEvent : IBatchEvent
	{
		public BatchMixStartedEvent(int? batchId, string repairOrderNumber = null, IEnumerable<Ingredient> ingredients = null)
		{
			// A batch identifier is required: null throws ArgumentNullException before any
			// property is set.
			if (!batchId.HasValue) { throw new ArgumentNullException(nameof(batchId)); }
			BatchId = batchId;
			RepairOrderNumber = repairOrderNumber ?? string.Empty;
			Ingredients = ingredients ?? Enumerable.Empty<Ingredient>();
		}

		public int? BatchId { get; }

		public string RepairOrderNumber { get; }

		public IEnumerable<Ingredient> Ingredients { get; }

		/// <summary>
		/// Never assigned, so it reads as StartWorkflow, the enum's zero value, and DeviceState
		/// adopts this event as current.
		/// </summary>
		public WorkflowAction WorkflowAction { get; }

	}
}
