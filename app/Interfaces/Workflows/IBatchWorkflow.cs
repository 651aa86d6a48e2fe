/*
 * The workflow that mixes batches in single batch mode.
 */
namespace MITEVEX.PaintScale.Interfaces.Workflows
{
    public interface IBatchWorkflow : IWorkflow
    {
    }
}
