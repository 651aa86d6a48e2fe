/*
 * Classifies how an ingredient was poured against its current target and rescales a batch's
 * targets from one ingredient's pour ratio. The current target is NewTargetAmountInGrams when it
 * is set, and otherwise TargetAmountInGrams, so a rescale changes what later classifications
 * compare against. GetLargestOverpourFactor finds the factor, and RecalculateBatchByFactor applies
 * it to every ingredient except the source.
 */
using System;
using System.Linq;
using MITEVEX.PaintScale.Domain;

namespace MITEVEX.PaintScale.Workflows
{
    public static class BatchExtensions
    {
        /// <summary>
        /// Null counts as zero. Math.Round's default midpoint-to-even rule applies, so 0.05 rounded
        /// to one place becomes 0.0.
        /// </summary>
        private static decimal RoundDecimal(this decimal? numberToRound, int precision = 4)
        {
            return Math.Round(numberToRound ?? decimal.Zero, precision);
        }
        private static decimal RoundDecimal(this decimal numberToRound, int precision = 4)
        {
            return Math.Round(numberToRound, precision);
        }

        /// <summary>
        /// Measures the pour's error relative to the current target, both rounded to four places. A
        /// zero target is never over the threshold, which also avoids dividing by zero. Target 50
        /// and actual 50.6 give 0.6 / 50 = 0.012 &gt; 0.01, so true; actual 50.4 gives 0.008, so
        /// false.
        /// </summary>
        private static bool AmountPouredDifferenceOverThreshold(this Ingredient ingredient, decimal threshold = 0.01m)
        {
            decimal difference = Math.Abs((ingredient.ActualAmountInGrams ?? decimal.Zero) - (ingredient.NewTargetAmountInGrams ?? ingredient.TargetAmountInGrams).RoundDecimal());
            if ((ingredient.NewTargetAmountInGrams ?? ingredient.TargetAmountInGrams).RoundDecimal() == decimal.Zero)
            {
                return false;
            }
            return difference / (ingredient.NewTargetAmountInGrams ?? ingredient.TargetAmountInGrams).RoundDecimal() > threshold;
        }

        public static IngredientPourResult GetPourResult(this Ingredient ingredient)
        {
            decimal targetAmount;
            // This check comes first: a null actual, or one that rounds to 0.0 at one place,
            // counts as skipped rather than underpoured.
            if (ingredient.ActualAmountInGrams.RoundDecimal(1) == 0)
            {
                return IngredientPourResult.Skipped;
            }

            // A pour within 1% of the current target on either side is complete; outside that, its
            // direction decides the result.
            if (!ingredient.AmountPouredDifferenceOverThreshold(0.01m))
            {
                return IngredientPourResult.PourComplete;
            }

            targetAmount = (ingredient.NewTargetAmountInGrams ?? ingredient.TargetAmountInGrams).RoundDecimal();
            return ingredient.ActualAmountInGrams.RoundDecimal() < targetAmount ? IngredientPourResult.Underpoured : IngredientPourResult.Overpoured;
        }

        /// <summary>
        /// The source ingredient keeps what was actually poured as its new target and stays
        /// recorded. Every other ingredient gets target × factor and is marked unrecorded so the
        /// workflow revisits it. Factor 1.1 turns a 20 g target into 22 g.
        /// </summary>
        public static void RecalculateBatchByFactor(this Batch batch, decimal factor, int positionOfFactorSource)
        {
            foreach (var ingredient in batch.Ingredients)
            {
                if (positionOfFactorSource == ingredient.SortOrder)
                {
                    ingredient.ActualRecorded = true;
                    ingredient.NewTargetAmountInGrams = ingredient.ActualAmountInGrams;
                    continue;
                }

                ingredient.AdjustByFactor(factor);
            }
            batch.Recalculated = true;
        }

        /// <summary>
        /// Uses original targets: container 300, targets 50 and 20 and factor 1.1 give 300 + 77 =
        /// 377.
        /// </summary>
        public static decimal GetExpectedRecalculatedBatchTotal(this Batch batch, decimal containerWeight = 0)
        {
            var factor = batch.GetLargestOverpourFactor().Factor;
            return containerWeight + batch.Ingredients.Sum(ingredient => ingredient.TargetAmountInGrams * factor );
        }

        public static decimal GetUnderpourFactor(this Ingredient ingredient)
        {
            // This equals actual / target: target 40 and actual 30 give 1 − 10/40 = 0.75, and a
            // null actual gives 0.
            return 1 - (ingredient.TargetAmountInGrams - (ingredient.ActualAmountInGrams ?? decimal.Zero))/ ingredient.TargetAmountInGrams;
        }


        public static void AdjustByFactor(this Ingredient ingredient, decimal factor)
        {
            ingredient.NewTargetAmountInGrams = (ingredient.TargetAmountInGrams * factor).RoundDecimal();
            ingredient.ActualRecorded = false;
        }

        /// <summary>
        /// The strict comparison keeps the first ingredient with the highest ratio. If no ratio
        /// exceeds 0, the result is factor 0 with sort order 0. The factor can be below 1 when
        /// nothing was overpoured.
        /// </summary>
        public static LargestOverPour GetLargestOverpourFactor(this Batch batch)
        {
            decimal highestPourFactor = 0;
            var sourceSortOrder = 0;

            foreach (var ingredient in batch.Ingredients)
            {
                var ingredientOverpourFactor = ingredient.GetOverpourFactor();
                if (highestPourFactor < ingredientOverpourFactor)
                {
                    highestPourFactor = ingredientOverpourFactor;
                    sourceSortOrder = ingredient.SortOrder;
                }
            }

            return new LargestOverPour(highestPourFactor, sourceSortOrder );
        }

        private static decimal GetOverpourFactor(this Ingredient ingredient)
        {
            decimal overpourFactor = 0;
            if (ingredient.TargetAmountInGrams == decimal.Zero)
            {
                return overpourFactor;
            }
            // Divides the actual by the original target, not the rescaled one; actual 55 on target
            // 50 gives 1.1.
            overpourFactor = (ingredient.ActualAmountInGrams ?? 0) / ingredient.TargetAmountInGrams;
            return overpourFactor.RoundDecimal();
        }
        public class LargestOverPour
        {
            public LargestOverPour(decimal factor, int indexOfLargestOverpour)
            {
                Factor = factor;
                IndexOfLargestOverpour = indexOfLargestOverpour;
            }
            public decimal Factor { get; }

            public int IndexOfLargestOverpour { get; }
        }
    }
}
