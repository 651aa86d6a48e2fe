/*
 * The desktop user interface: events out, commands back, the legacy command events, and disposal.
 */
using System;

namespace MITEVEX.PaintScale.UserInterface
{
	public interface IDesktopInterface : IUserInterface, ILegacyUserInterface, IDisposable
	{
	}
}
