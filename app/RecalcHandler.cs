/*
 * Decides from one pour whether a batch needs new targets, and scales all targets when it does. An
 * over-pour scales them through the rectifier by the worst actual-to-target ratio. An under-pour
 * of the first ingredient scales them by that ingredient's ratio.
 */
using System;
using System.Linq;
using MITEVEX.PaintScale.Domain;
using MITEVEX.PaintScale.Events;
using MITEVEX.PaintScale.Interfaces;

namespace MITEVEX.PaintScale
{
    public class RecalcHandler : IRecalcHandler
    {
        private static readonly decimal TOLERANCE = 0.01m;
        private readonly IIngredientAmountRectifier _rectifier;

        public RecalcHandler(IIngredientAmountRectifier rectifier)
        {
            _rectifier = rectifier;
        }

        /// <summary>
        /// Values greater than zero indicate an overpour
        /// zero is considered ok to rely on the targetvalue (no adjustments)
        /// and values less than zero are considered underpour and should be adjusted
        /// because the percentage is greater than the allowed TOLERANCE
        /// </summary>
        public BatchEventType CheckForRecalc(decimal targetWeight, decimal pouredWeight,
            int ingredientOrder, bool actualRecorded)
        {
            var diff = pouredWeight - targetWeight;

            // A zero target counts as fully off, so any nonzero pour on it is an over-pour. Target
            // 100 and poured 102 give 0.02, above 0.01, so OverPour; 100.5 gives 0.005, so
            // OnTarget.
            var percentDiff = targetWeight != 0 ? diff / targetWeight : 1;
            var outsideTolerance = Math.Abs(percentDiff) > TOLERANCE;

            if (diff > 0 && outsideTolerance)
                    return BatchEventType.Overpour;

            // An under-pour counts only on the first ingredient and only once, since
            // RecalculateUnderPour sets ActualRecorded. Target 100 and poured 95 give -0.05, so
            // UnderPour.
            if (diff < 0 && outsideTolerance && ingredientOrder == 1 && !actualRecorded)
                return BatchEventType.Underpour;

            return BatchEventType.NoRecalc;
        }

        public void RecalculateOverpour(Batch batch)
        {
            // For example, A with target 50 and actual 60 gives 1.2, and B with target 20 and
            // actual 21 gives 1.05, so 1.2 goes to every ingredient.
            var biggestOverpour =
                batch.Ingredients.OrderByDescending(i =>
                        CalculateOverpourFactor(i.ActualAmountInGrams, i.TargetAmountInGrams))
                    .First();

            var factor = CalculateOverpourFactor(biggestOverpour.ActualAmountInGrams, biggestOverpour.TargetAmountInGrams);

            foreach (var ingredient in batch.Ingredients)
            {
                _rectifier.AdjustTarget(ingredient, factor);
            }
        }

        /// <summary>
        /// A missing actual counts as zero and a zero target yields 0. The ratio is rounded to four
        /// places.
        /// </summary>
        private static decimal CalculateOverpourFactor(decimal? actual, decimal target)
        {
            var factor = 0M;
            if (target != 0)
            {
                factor = (actual ?? 0) / target;
            }
            return Math.Round(factor, 4);
        }

        public void RecalculateUnderPour(Batch batch) {
            var firstIngredient = batch.Ingredients.First();
            // Marking the actual as recorded stops CheckForRecalc from flagging this ingredient
            // again. The factor works out to actual over target, so target 100 and actual 80 give
            // 0.8, and a 50 g target becomes 40 g.
            firstIngredient.ActualRecorded = true;
            // base the percentage on the first target
            var percentDiff = (firstIngredient.TargetAmountInGrams - (firstIngredient.ActualAmountInGrams ?? 0)) / firstIngredient.TargetAmountInGrams;

            // Calculate the factor
            var factor = 1 - percentDiff;

            // adjust all the ingredients
            batch.Ingredients.ForEach(
                i => i.TargetAmountInGrams = (i.TargetAmountInGrams * factor));
        }
    }
}
