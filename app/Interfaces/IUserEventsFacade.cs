/*
 * Base facade that receives user interface events.
 */
using MITEVEX.PaintScale.UserInterface;

namespace MITEVEX.PaintScale.Interfaces
{
    public interface IUserEventsFacade
    {
        void HandleEvent(IUserEvent userEvent);
    }
}
