/*
 * Extension methods on the domain types.
 */
namespace MITEVEX.PaintScale.Domain.ExtensionMethods
{
    public static class BatchExtensionMethods
    {
        /// <summary>
        /// Sets every ingredient whose poured amount is missing or below zero to 0, and returns the
        /// same batch.
        /// </summary>
        public static Batch SetNegativeOrNullIngredientsTo0(this Batch batch)
        {
            foreach (var ingredient in batch.Ingredients)
            {
                if (ingredient.ActualAmountInGrams == null || ingredient.ActualAmountInGrams < 0)
                {
                    ingredient.ActualAmountInGrams = decimal.Zero;
                }
            }
            return batch;
        }
    }
}
