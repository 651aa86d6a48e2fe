/*
 * Base contract for every event: the WorkflowAction that DeviceState.AddOrUpdate switches on.
 */
namespace MITEVEX.PaintScale.UserInterface
{
	public interface IUserEvent
	{
		WorkflowAction WorkflowAction { get; }
	}
}
