/*
 * Menu entry carrying customer info alongside its label.
 */
using MITEVEX.PaintScale.Domain;

namespace MITEVEX.PaintScale {
    public class CustomerInfoBatchCount : IMenuItem
    {
        public string DisplayName { get; set; }
        public string CustomerInfo { get; set; }
    }
}
