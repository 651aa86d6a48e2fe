/*
 * Menu entry for one order number, formatted with the same UserMenuItem template used for user
 * entries.
 */
using MITEVEX.PaintScale.Domain;

namespace MITEVEX.PaintScale {
    public class OrderNumberSelection : IMenuItem
    {
        public OrderNumberSelection(string orderNumber)
        {
            DisplayName = string.Format(Properties.Resources.UserMenuItem, orderNumber);
        }

        public string DisplayName { get; set; }
    }
}
