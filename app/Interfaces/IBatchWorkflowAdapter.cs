/*
 * Starts batch selection through a facade, handles user events, and publishes batch commands
 * through BatchCommandDispatcher.
 */
using MITEVEX.PaintScale.UserInterface;

using System;

namespace MITEVEX.PaintScale.Interfaces
{
    public interface IBatchWorkflowAdapter
    {
        void StartBatchSelection(IBatchWorkflowFacade facade);

        void HandleEvent(IUserEvent userEvent);

        event EventHandler<IBatchCommand> BatchCommandDispatcher;
    }
}
