/*
 * Menu entry with the fixed, unlocalized label Unregister.
 */
using MITEVEX.PaintScale.Domain;

namespace MITEVEX.PaintScale {
    public class Unregister : IMenuItem
    {
        public string DisplayName { get; set; } = "Unregister";
    }
}
