/*
 * The workflow that registers the scale with the mixing web service.
 */
namespace MITEVEX.PaintScale.Interfaces.Workflows
{
    public interface IRegistrationWorkflow : IWorkflow
    {
    }
}
