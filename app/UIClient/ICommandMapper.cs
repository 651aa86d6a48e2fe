/*
 * Turns a pipe Message into a user command; the device listener logs and skips any message whose
 * mapping throws.
 */
using MITEVEX.PaintScale.UserInterface;

namespace MITEVEX.PaintScale.UIClient
{
    public interface ICommandMapper
    {
        IUserCommand FromMessage(Message message);
    }
}
