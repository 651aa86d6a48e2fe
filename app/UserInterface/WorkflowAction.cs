/*
 * Values run from -2 to 2, so an unset WorkflowAction reads as StartWorkflow.
 */
namespace MITEVEX.PaintScale.UserInterface
{
	public enum WorkflowAction
	{
		Unknown = -2,
		DoNothing,
		StartWorkflow,
		UpdateWorkflow,
		StopWorkflow,
	}
}
