/*
 * Data-free batch event whose action is always DoNothing, computed on each read.
 */
namespace MITEVEX.PaintScale.UserInterface
{
	public class BatchTooBigEvent : IBatchEvent
	{
		public WorkflowAction WorkflowAction => WorkflowAction.DoNothing;
	}
}
