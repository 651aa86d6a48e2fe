/*
 * Menu entry whose label puts the user name into the UserMenuItem resource template.
 */
using MITEVEX.PaintScale.Domain;

namespace MITEVEX.PaintScale {
    public class UserSelection : IMenuItem
    {
        public UserSelection(string userName)
        {
            DisplayName = string.Format(Properties.Resources.UserMenuItem, userName);
        }

        public string DisplayName { get; set; }
    }
}
