/*
 * Adjusts an ingredient's target by a decimal factor.
 */
using MITEVEX.PaintScale.Domain;

namespace MITEVEX.PaintScale.Interfaces
{
    public interface IIngredientAmountRectifier
    {
        void AdjustTarget(Ingredient ingredient, decimal factor);
    }
}
