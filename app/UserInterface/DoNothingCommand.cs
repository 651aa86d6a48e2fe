/*
 * Command with no data; its type alone is the whole message.
 */
namespace MITEVEX.PaintScale.UserInterface
{
	public class DoNothingCommand : IUserCommand
	{
	}
}
