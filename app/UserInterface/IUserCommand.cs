/*
 * Base contract for every command a user interface answers with; its type is the whole message.
 */
namespace MITEVEX.PaintScale.UserInterface
{
	public interface IUserCommand
	{
	}
}
