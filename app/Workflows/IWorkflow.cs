/*
 * Declares a generic command-handler contract and the possible outcomes of pouring an ingredient.
 */
namespace MITEVEX.PaintScale.Workflows
{
    public interface IWorkflow<in TIn, out TOut>
    {
        TOut HandleCommand(TIn @event);
    }

    public enum IngredientPourResult
    {
        Overpoured,
        Underpoured,
        Skipped,
        PourComplete,
        NoActionRequired
    }
}
