/*
 * Batch event holding only an identifier; its unset WorkflowAction reads as StartWorkflow, the
 * enum's zero value.
 */
namespace MITEVEX.PaintScale.UserInterface
{
	public class UnderpourConfirmEvent : IBatchEvent
	{
		public UnderpourConfirmEvent(int? batchId)
		{
			BatchId = batchId;
		}

		public int? BatchId { get; }

		public WorkflowAction WorkflowAction { get; }

	}
}
