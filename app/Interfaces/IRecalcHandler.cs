/*
 * Chooses the batch event after a pour from the target, the poured weight, the ingredient order
 * and the recorded flag, and recalculates over- or under-poured batches.
 */
using MITEVEX.PaintScale.Domain;
using MITEVEX.PaintScale.Events;

namespace MITEVEX.PaintScale.Interfaces
{
    public interface IRecalcHandler
    {
        BatchEventType CheckForRecalc(decimal targetWeight, decimal pouredWeight, int ingredientOrder, bool actualRecorded);
        void RecalculateOverpour(Batch batch);
        void RecalculateUnderPour(Batch batch);
    }
}
