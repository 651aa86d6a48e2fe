/*
 * Corrects negative ingredient amounts in the given batch.
 */
using MITEVEX.PaintScale.Domain;

namespace MITEVEX.PaintScale.Interfaces
{
    public interface IBatchValidator
    {
        void CorrectNegativeAmounts(Batch batch);
    }
}
