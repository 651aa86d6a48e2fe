/*
 * Device that combines user and scale interfaces and is initialized with a separate scale
 * interface.
 */
using MITEVEX.PaintScale.UserInterface;

namespace MITEVEX.PaintScale.Interfaces
{
    public interface IWorkflowDevice : IUserInterface, IScaleInterface
    {
        void Initialize(IScaleInterface scaleInterface);
    }
}
