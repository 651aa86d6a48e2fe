/*
 * Batch event with a DoNothing action, so DeviceState leaves its current workflow untouched; a
 * null repair order number becomes empty.
 */
namespace MITEVEX.PaintScale.UserInterface
{
	public class ProcessingBatchMixEvent : IBatchEvent
	{
		public ProcessingBatchMixEvent(int batchId, string repairOrderNumber = null)
		{
			BatchId = batchId;
			RepairOrderNumber = repairOrderNumber ?? string.Empty;
		}

		public int? BatchId { get; }

		public string RepairOrderNumber { get; }

		public WorkflowAction WorkflowAction { get; } = WorkflowAction.DoNothing;
	}
}
