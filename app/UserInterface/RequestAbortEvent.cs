/*
 * Batch update event naming a batch and its repair order; a null repair order number is stored as
 * an empty string, so readers never see null.
 */
namespace MITEVEX.PaintScale.UserInterface
{
	public class RequestAbortEvent : IBatchEvent
	{
		public RequestAbortEvent(int batchId, string repairOrderNumber = null)
		{
			BatchId = batchId;
			RepairOrderNumber = repairOrderNumber ?? string.Empty;
		}

		public int? BatchId { get; }

		public string RepairOrderNumber { get; }

		public WorkflowAction WorkflowAction { get; } = WorkflowAction.UpdateWorkflow;

	}
}
