/*
 * Abort counterpart of BatchClosedEvent without ingredients; StopWorkflow clears the tracked
 * event, and a null repair order number becomes empty.
 */
namespace MITEVEX.PaintScale.UserInterface
{
	public class BatchAbortedEvent : IBatchEvent
	{
		public BatchAbortedEvent(int batchId, string repairOrderNumber = null)
		{
			BatchId = batchId;
			RepairOrderNumber = repairOrderNumber ?? string.Empty;
		}
		
		public int? BatchId { get; }

		public string RepairOrderNumber { get; }

		public WorkflowAction WorkflowAction { get;} = WorkflowAction.StopWorkflow;
	}
}
