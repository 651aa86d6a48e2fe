/*
 * A mutable record of one batch event and the enum of its kinds, with no validation.
 */
namespace MITEVEX.PaintScale.Events
{
    public class BatchEventArgs
    {
        public BatchEventType EventType { get; set; }
        public string IngredientDisplayName { get; set; }
        public int BatchId { get; set; }

        /// <summary>
        /// Decimal holds gram amounts exactly in base ten, and no range is enforced.
        /// </summary>
        public decimal IngredientTargetAmountInGrams { get; set; }

    }

    public enum BatchEventType
    {
        Overpour,
        Underpour,
        NoRecalc,
        Abort,
        IngredientSkipped
    }
}
