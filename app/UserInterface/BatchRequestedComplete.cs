/*
 * Batch list result with a DoNothing action, so it never changes DeviceState.
 */
using MITEVEX.PaintScale.Domain;
using System.Collections.Generic;
using System.Linq;

namespace MITEVEX.PaintScale.UserInterface
{
	public class BatchRequestedComplete : IBatchEvent
	{

		public WorkflowAction WorkflowAction { get; } = WorkflowAction.DoNothing;

		public FilterBy FilteredBy { get; } = FilterBy.Unknown;

		public string FilterValue { get; } = string.Empty;

		/// <summary>
		/// A public field, not a property, that starts as an empty sequence, so readers get no null
		/// unless it is reassigned.
		/// </summary>
		public IEnumerable<Batch> Batches = Enumerable.Empty<Batch>();
	}
}
