/*
 * Data-free command; receivers act on its type alone, as it carries no batch.
 */
namespace MITEVEX.PaintScale.UserInterface
{
	public class StartManualPourCommand : IUserCommand
	{
	}
}
