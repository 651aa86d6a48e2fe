/*
 * An event of the batch workflow.
 */
namespace MITEVEX.PaintScale.UserInterface
{
	public interface IBatchEvent : IUserEvent
	{
	}
}
