/*
 * The legacy Mettler Toledo scale as a user interface with the legacy command events.
 */
namespace MITEVEX.PaintScale.UserInterface
{
	public interface IMettlerToledoClient : IUserInterface, ILegacyUserInterface
	{
	}
}
