/*
 * Batch event whose StopWorkflow action makes DeviceState clear its current workflow event;
 * BatchId may be null.
 */
namespace MITEVEX.PaintScale.UserInterface
{
	public class MixLaterBatchEvent :IBatchEvent
	{
		public MixLaterBatchEvent(int? batchId)
		{
			BatchId = batchId;
		}

		public int? BatchId { get; }

		public WorkflowAction WorkflowAction { get; } = WorkflowAction.StopWorkflow;
	}
}
