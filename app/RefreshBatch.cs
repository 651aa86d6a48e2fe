/*
 * Menu entry labelled with the localized RefreshBatches text, set once when the entry is built.
 */
using MITEVEX.PaintScale.Domain;

namespace MITEVEX.PaintScale {
    public class RefreshBatch : IMenuItem
    {
        public RefreshBatch()
        {
            DisplayName = Properties.Resources.RefreshBatches;
        }

        public string DisplayName { get; set; }
    }
}
