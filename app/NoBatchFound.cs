/*
 * Menu entry whose label puts the user name into the NoBatchesFound resource template.
 */
using MITEVEX.PaintScale.Domain;

namespace MITEVEX.PaintScale {
    public class NoBatchFound : IMenuItem
    {
        public NoBatchFound(string userName)
        {
            DisplayName = string.Format(Properties.Resources.NoBatchesFound, userName);
        }

        public string DisplayName { get; set; }
    }
}
