/*
 * One ingredient of a batch: its place in the recipe, what it should weigh (the original target
 * and, after a recalculation, the new one) and what was poured.
 */
namespace MITEVEX.PaintScale.Domain
{
    public class Ingredient
    {
        public int Index { get; set; }
        public int SortOrder { get; set; }
        public string DisplayName { get; set; }
        public decimal TargetAmountInGrams { get; set; }
        public decimal? NewTargetAmountInGrams { get; set; }
        public decimal? ActualAmountInGrams { get; set; }
        public bool ActualRecorded { get; set; }

        /// <summary>
        /// What is still to be poured: the current target less what was poured so far.
        /// </summary>
        public decimal RemainingAmountInGrams =>
            (NewTargetAmountInGrams ?? TargetAmountInGrams) - (ActualAmountInGrams ?? decimal.Zero);

        public decimal ToPourInGrams => RemainingAmountInGrams;
    }
}
