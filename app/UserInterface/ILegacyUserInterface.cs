/*
 * Exposes two .NET events through which a screen raises registration commands and batch commands.
 */
using System;

namespace MITEVEX.PaintScale.UserInterface
{
	public interface ILegacyUserInterface
	{
		event EventHandler<IRegistrationCommand> RegistrationCommandDispatcher;

		event EventHandler<IBatchCommand> BatchCommandDispatcher;
	}
}
