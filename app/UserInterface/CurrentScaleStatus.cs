/*
 * Status snapshot of a scale (serial number, registration code and status text) that wraps another
 * event in CatchupEvent. Its DoNothing action matches no case in DeviceState.AddOrUpdate, so
 * passing it there leaves the tracked event unchanged.
 */
namespace MITEVEX.PaintScale.UserInterface
{
	public class CurrentScaleStatus : IUserEvent
	{
		public CurrentScaleStatus(string serialNumber, string registrationCode, string status, IUserEvent catchupEvent)
		{
			SerialNumber = serialNumber;
			RegistrationCode = registrationCode;
			Status = status;
			CatchupEvent = catchupEvent;
		}


		public string SerialNumber { get; }

		public string RegistrationCode { get; }

		public string Status { get; }

		public IUserEvent CatchupEvent { get; }


		public WorkflowAction WorkflowAction { get; } = WorkflowAction.DoNothing;
	}
}
