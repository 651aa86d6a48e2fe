/*
 * Builds linked batch flow commands for a payload, as a full workflow or a recalculated one.
 * Callbacks default to null, and recalculation takes no cancel callback.
 */
using System;

namespace MITEVEX.PaintScale.Interfaces
{
    public interface IBatchCommandGenerator
    {
        IBatchFlowCommand CreateCommandWorkflow(ICommandPayload commandPayload, Action onBatchCompleted = null, Action onBatchCancelled = null);

        IBatchFlowCommand CreateRecalculatedWorkflow(ICommandPayload commandPayload, Action onBatchCompleted = null);
    }
}
