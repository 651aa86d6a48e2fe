/*
 * Empty marker command; the pipe listener answers it with the current scale status and never
 * queues it.
 */
using MITEVEX.PaintScale.UserInterface;

namespace MITEVEX.PaintScale.UIClient.CustomUserActions.Commands
{
    public class GetScaleStatusCommand : IUserCommand
    {

    }
}
