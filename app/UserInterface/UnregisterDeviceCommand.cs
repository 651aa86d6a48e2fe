/*
 * Registration command carrying one immutable serial number, fixed when the command is built.
 */
namespace MITEVEX.PaintScale.UserInterface
{
	public class UnregisterDeviceCommand : IRegistrationCommand
	{
		public UnregisterDeviceCommand(string serialNumber)
		{
			SerialNumber = serialNumber;
		}

		public string SerialNumber { get; }

	}
}
