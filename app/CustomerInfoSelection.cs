/*
 * Menu entry for one customer, formatted with the same UserMenuItem template used for user
 * entries.
 */
using MITEVEX.PaintScale.Domain;

namespace MITEVEX.PaintScale {
    public class CustomerInfoSelection : IMenuItem
    {
        public CustomerInfoSelection(string customerInfo)
        {
            DisplayName = string.Format(Properties.Resources.UserMenuItem, customerInfo);
        }

        public string DisplayName { get; set; }
    }
}
