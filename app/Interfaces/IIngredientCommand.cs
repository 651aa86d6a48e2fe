/*
 * Batch flow command that also raises BatchEvent with batch event arguments.
 */
using MITEVEX.PaintScale.Events;

using System;

namespace MITEVEX.PaintScale.Interfaces
{
    public interface IIngredientCommand : IBatchFlowCommand
    {
        event EventHandler<BatchEventArgs> BatchEvent;
    }
}
