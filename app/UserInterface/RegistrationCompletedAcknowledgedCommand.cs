/*
 * Registration command with no fields, sent purely as a typed signal to the handler.
 */
namespace MITEVEX.PaintScale.UserInterface
{
	public class RegistrationCompletedAcknowledgedCommand : IRegistrationCommand
	{
	}
}
