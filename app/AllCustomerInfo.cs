/*
 * Menu entry whose label puts the batch count into the CustomerInfoMenuAll template.
 */
using MITEVEX.PaintScale.Domain;

namespace MITEVEX.PaintScale {
    public class AllCustomerInfo : IMenuItem
    {
        public AllCustomerInfo(int batchCount)
        {
            DisplayName = string.Format(Properties.Resources.CustomerInfoMenuAll, batchCount);
        }

        public string DisplayName { get; set; }
    }
}
