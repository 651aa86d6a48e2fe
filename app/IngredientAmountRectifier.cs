/*
 * Multiplies an ingredient's target amount by a factor and rounds it to four decimals. It changes
 * the target only when the factor is at least 1; smaller factors leave the target as it was.
 */
using System.Reflection.Emit;
using MITEVEX.PaintScale.Domain;
using MITEVEX.PaintScale.Interfaces;

namespace MITEVEX.PaintScale
{
    public class IngredientAmountRectifier:IIngredientAmountRectifier
    {
        public void AdjustTarget(Ingredient ingredient, decimal factor)
        {
            decimal adjustedAmount = ingredient.TargetAmountInGrams * factor;
            if (factor >= 1)
            {
                // Example: 12.5 × 1.03333 = 12.916625, stored as 12.9166. Math.Round on decimal
                // rounds exact midpoints to even.
                ingredient.TargetAmountInGrams = System.Math.Round(adjustedAmount, 4);
            }
        }
    }
}
