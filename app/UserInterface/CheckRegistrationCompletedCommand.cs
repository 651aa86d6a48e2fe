/*
 * Data-free registration command; the handler reacts to its type, since nothing else is carried.
 */
namespace MITEVEX.PaintScale.UserInterface
{
	public class CheckRegistrationCompletedCommand : IRegistrationCommand
	{
	}
}
