/*
 * An event of the scale registration.
 */
namespace MITEVEX.PaintScale.UserInterface
{
	public interface IRegistrationEvent : IUserEvent
	{
	}
}
