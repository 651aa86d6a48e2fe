/*
 * Workflow run against a scale interface. The token defaults to CancellationToken.None, so callers
 * may omit it.
 */
using MITEVEX.PaintScale.UserInterface;

using System.Threading;

namespace MITEVEX.PaintScale.Interfaces.Workflows
{
    public interface IWorkflow
    {
        void Start(IScaleInterface scaleInterface, CancellationToken token = default(CancellationToken));
    }
}
