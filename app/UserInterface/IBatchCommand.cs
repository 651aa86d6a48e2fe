/*
 * A command that belongs to the batch workflow.
 */
namespace MITEVEX.PaintScale.UserInterface
{
	public interface IBatchCommand : IUserCommand
	{
	}
}
