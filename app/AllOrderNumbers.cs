/*
 * Menu entry whose label puts the batch count into the OrderNumberMenuAll template.
 */
using MITEVEX.PaintScale.Domain;

namespace MITEVEX.PaintScale {
    public class AllOrderNumbers : IMenuItem
    {
        public AllOrderNumbers(int batchCount)
        {
            DisplayName = string.Format(Properties.Resources.OrderNumberMenuAll, batchCount);
        }

        public string DisplayName { get; set; }
    }
}
