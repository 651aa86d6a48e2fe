/*
 * User-event facade for the batch workflow. It publishes batch commands and accepts an adapter as
 * a visitor.
 */
using MITEVEX.PaintScale.Domain;
using MITEVEX.PaintScale.UserInterface;

using System;

namespace MITEVEX.PaintScale.Interfaces
{
    public interface IBatchWorkflowFacade : IUserEventsFacade
    {
        event EventHandler<IBatchCommand> BatchCommandDispatcher;

        void AddAdapterAsVisitor(IBatchWorkflowAdapter adapter);
    }
}
