/*
 * A command that belongs to the scale registration.
 */
namespace MITEVEX.PaintScale.UserInterface
{
	public interface IRegistrationCommand : IUserCommand
	{
	}
}
