/*
 * Registration event whose StopWorkflow action makes DeviceState clear whatever workflow event is
 * current.
 */
namespace MITEVEX.PaintScale.UserInterface
{
	public class RegistrationComplete : IRegistrationEvent
	{
		public RegistrationComplete(string serialNumber)
		{
			SerialNumber = serialNumber;
		}


		public string SerialNumber { get; }

		public WorkflowAction WorkflowAction { get; } = WorkflowAction.StopWorkflow;
	}
}
