/*
 * Sets a batch's negative or null ingredient amounts to zero by delegating to the batch itself.
 */
using MITEVEX.PaintScale.Domain;
using MITEVEX.PaintScale.Domain.ExtensionMethods;
using MITEVEX.PaintScale.Interfaces;

namespace MITEVEX.PaintScale
{
    public class BatchValidator : IBatchValidator
    {
        public void CorrectNegativeAmounts(Batch batch)
        {
            batch.SetNegativeOrNullIngredientsTo0();
        }
    }
}
