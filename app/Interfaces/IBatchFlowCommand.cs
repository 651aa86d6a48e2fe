/*
 * One step in a chain of batch commands. It runs on a payload, links to NextCommand, raises
 * completion or cancellation, and can be cleaned up.
 */
using System;

namespace MITEVEX.PaintScale.Interfaces
{
    public interface IBatchFlowCommand
    {
        IBatchFlowCommand NextCommand { get; set; }

        void Cleanup();

        void Execute(ICommandPayload commandPayload);

        event Action BatchCompleted;

        event Action BatchCancelled;
    }
}
