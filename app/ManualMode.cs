/*
 * Menu entry labelled with the localized ManualMode text, set once when the entry is built.
 */
using MITEVEX.PaintScale.Domain;

namespace MITEVEX.PaintScale
{
    public class ManualMode : IMenuItem
    {
        public ManualMode()
        {
            DisplayName = Properties.Resources.ManualMode;
        }

        public string DisplayName { get; set; }
    }
}
