/*
 * Registration failure with an error code, a message and a serial number; note that the
 * constructor takes the serial number last. Its Unknown action is ignored by
 * DeviceState.AddOrUpdate.
 */
namespace MITEVEX.PaintScale.UserInterface
{
	public class RegistrationFailed :  IRegistrationEvent
	{
		public RegistrationFailed(string errorCode, string errorMessage, string serialNumber)
		{
			SerialNumber = serialNumber;
			ErrorCode = errorCode;
			ErrorMessage = errorMessage;
		}

		public string SerialNumber { get; }

		public string ErrorCode { get; }

		public string ErrorMessage { get; }

		public WorkflowAction WorkflowAction { get; } = WorkflowAction.Unknown;

	}
}
