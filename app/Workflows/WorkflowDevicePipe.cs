/*
 * Sends one user event to every connected interface, each stored under its ClientSource. When a
 * reply is needed, each interface waits on its own task, and the first command that is not a
 * DoNothingCommand is returned. A shared linked token then cancels the other waits.
 */
using MITEVEX.PaintScale.UserInterface;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MITEVEX.PaintScale.Workflows
{
    public class WorkflowDevicePipe : IUserInterface
    {
        private readonly Dictionary<string, IUserInterface> _interfaces = new Dictionary<string, IUserInterface>();
        public string ClientSource { get; } = "WorkflowDevicePipe";

        public WorkflowDevicePipe(params IUserInterface[] uis)
        {
            foreach (var ui in uis)
            {
                // Dictionary.Add throws if two interfaces report the same ClientSource.
                _interfaces.Add(ui.ClientSource, ui);
            }
        }

        public void FireAndForgetEvent(IUserEvent userEvent)
        {
            foreach (var ui in _interfaces)
            {
                ui.Value.FireAndForgetEvent(userEvent);
            }
        }

        public IUserCommand SendEventAndWaitForCommand(IUserEvent userEvent, CancellationToken token = default(CancellationToken))
        {
            // The linked source lets the pipe cancel the remaining waits without cancelling the
            // caller's token.
            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(token))
            {
                var tasks = new List<Task<IUserCommand>>();

                foreach (var scaleInterface in _interfaces.Values)
                {
                    //this runs in a separate thread
                    tasks.Add(Task.Factory.StartNew(() => scaleInterface.SendEventAndWaitForCommand(userEvent, cts.Token), token));
                }

                //if no more tasks are remaining or a non DoNothingCommand is returned then break out
                while (tasks.Any())
                {
                    // Blocks until whichever wait finishes first; reading Result below rethrows if
                    // that task faulted.
                    var result = Task.WhenAny(tasks).GetAwaiter().GetResult();

                    //remove from the list since it has finished
                    tasks.Remove(result);
                    // A failed wait ends the others before its exception is rethrown below.
                    if (result.IsFaulted) cts.Cancel(false);

                    //only cancel when a non DoNothingCommand is returned
                    if (!(result.Result is DoNothingCommand))
                    {
                        cts.Cancel(false);
                        return result.Result;
                    }
                }
            }
            // Reached when there are no interfaces or every one answered with DoNothingCommand.
            return new DoNothingCommand();
        }
    }
}
