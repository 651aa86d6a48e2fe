/*
 * Menu entry whose label puts the batch count into the UserMenuAllUsers template.
 */
using MITEVEX.PaintScale.Domain;

namespace MITEVEX.PaintScale {
    public class AllUsers : IMenuItem
    {
        public AllUsers(int batchCount)
        {
            DisplayName = string.Format(Properties.Resources.UserMenuAllUsers, batchCount);
        }

        public string DisplayName { get; set; }
    }
}
