/*
 * Two ways to send an event: fire-and-forget, or wait for a reply command, with cancellation by
 * token.
 */
using System.Threading;

namespace MITEVEX.PaintScale.UserInterface
{
	public interface IUserInterface
	{
		void FireAndForgetEvent(IUserEvent userEvent);

		IUserCommand SendEventAndWaitForCommand(IUserEvent userEvent, CancellationToken token);

		string ClientSource { get; }
	}
}
