/*
 * State carried through a batch command chain: the batch, the current ingredient, a running tare
 * total, and stepping to the next ingredient. ResetForRecalc takes ingredients to exclude.
 */
using MITEVEX.PaintScale.Domain;

namespace MITEVEX.PaintScale.Interfaces
{
    public interface ICommandPayload
    {
        Ingredient GetNextIngredient();

        Batch Batch { get; }

        Ingredient CurrentIngredient { get; }

        decimal CumulativeTareValue { get; set; }

        void ResetForRecalc(params Ingredient[] excluded);
    }
}
