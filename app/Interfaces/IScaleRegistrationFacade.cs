/*
 * User-event facade for scale registration that publishes registration commands through an event.
 */
using MITEVEX.PaintScale.UserInterface;

using System;

namespace MITEVEX.PaintScale.Interfaces
{
    public interface IScaleRegistrationFacade : IUserEventsFacade
    {
        event EventHandler<IRegistrationCommand> RegistrationCommandDispatcher;
    }
}
