/*
 * A paint batch (recipe) from the mixing web service: its identity, the label the menu shows, the
 * repair order it belongs to, its ingredients, and how its mixing ended.
 */
using System.Collections.Generic;

namespace MITEVEX.PaintScale.Domain
{
    public class Batch : IMenuItem
    {
        public int Id { get; set; }
        public string DisplayName { get; set; }
        public string RepairOrderNumber { get; set; }
        public List<Ingredient> Ingredients { get; set; } = new List<Ingredient>();
        public bool Aborted { get; set; }
        public bool Closed { get; set; }
        public bool Recalculated { get; set; }
    }
}
