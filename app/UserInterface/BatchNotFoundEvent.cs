/*
 * Not-found reply for a possibly null batch identifier; the message defaults to a fixed English
 * text, and DoNothing leaves state alone.
 */
namespace MITEVEX.PaintScale.UserInterface
{
	public class BatchNotFoundEvent: IBatchEvent
	{
		public int? BatchId { get; }

		public string Message { get; }

		public WorkflowAction WorkflowAction { get; } = WorkflowAction.DoNothing;

		public BatchNotFoundEvent(int? batchId, string message = "Batch Not Found")
		{
			BatchId = batchId;
			Message = message;
		}

	}
}
