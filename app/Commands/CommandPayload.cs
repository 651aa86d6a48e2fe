/*
 * Carries a batch through the command chain and tracks which ingredient is in progress. It steps
 * through a copy of the batch's ingredients taken at construction and skips any that a
 * recalculation excluded. It also holds the running tare value.
 */
using System.Collections.Generic;
using System.Linq;
using MITEVEX.PaintScale.Domain;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.UserInterface;

namespace MITEVEX.PaintScale.Commands
{
	public class CommandPayload : ICommandPayload
	{
		public Batch Batch { get; private set; }
		public Ingredient CurrentIngredient { get; private set; }
		public decimal CumulativeTareValue { get; set; }
		private LinkedList<Ingredient> _ingredients;
		private List<Ingredient> _excludeIngredients;
	    public CommandPayload(Batch batch)
		{
			Batch = batch;
			_ingredients = new LinkedList<Ingredient>(Batch.Ingredients);
		    // 0.0 with one decimal place, so the tare value starts at zero.
		    CumulativeTareValue = 0.0m;
			_excludeIngredients = new List<Ingredient>();
		}
		/// <summary>
		/// Starts at the first ingredient, then follows the list, skipping excluded ones by
		/// recursing. It returns null past the end. With A, B, C and B excluded, calls return A, C,
		/// then null. The ingredient list must not be empty, because First() throws on an empty
		/// sequence.
		/// </summary>
		public Ingredient GetNextIngredient()
		{
			if (CurrentIngredient == null)
			{
				CurrentIngredient = _ingredients.First();
			}
			else
			{
				var nextIngredient = _ingredients.Find(CurrentIngredient).Next;
				if (nextIngredient != null)
				{
					CurrentIngredient = nextIngredient.Value;
				}
                else
                {
                    CurrentIngredient = null;
                }                
			}
			if (CurrentIngredient != null && _excludeIngredients.Contains(CurrentIngredient))
			{
				GetNextIngredient();
			}
			return CurrentIngredient;
		}
		/// <summary>
		/// Replaces any earlier exclusions and rewinds, so the next call starts again from the
		/// first non-excluded ingredient.
		/// </summary>
		public void ResetForRecalc(params Ingredient[] excluded)
		{
			_excludeIngredients = excluded.ToList();
			CurrentIngredient = null;
		}

        public WorkflowAction WorkflowAction { get; }
	}
}
