/*
 * Menu entry carrying an order number alongside its label.
 */
using MITEVEX.PaintScale.Domain;

namespace MITEVEX.PaintScale {
    public class OrderNumberBatchCount : IMenuItem
    {
        public string DisplayName { get; set; }
        public string OrderNumber { get; set; }
    }
}
