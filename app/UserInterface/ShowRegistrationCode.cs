/*
 * Registration event carrying a code to display, with the label and serial number defaulting to
 * empty strings when omitted, and an UpdateWorkflow action.
 */
namespace MITEVEX.PaintScale.UserInterface
{
	public class ShowRegistrationCode : IRegistrationEvent
	{
		public ShowRegistrationCode(string registrationCode, string label = "", string serialNumber = "")
		{
			RegistrationCode = registrationCode;
			Label = label;
			SerialNumber = serialNumber;
		}

		public string RegistrationCode { get; }

		public string Label { get; }

		public string SerialNumber { get; }

		public WorkflowAction WorkflowAction { get; } = WorkflowAction.UpdateWorkflow;

	}
}
