/*
 * Shared prompt texts for the scale display in two wordings: one names the ENTER and ESC keys, the
 * other (the Panda fields) asks Yes/No. The fields are static and writable, so code can replace
 * these texts at runtime.
 */
using MITEVEX.PaintScale.Mettler.Screen;

namespace MITEVEX.PaintScale.Mettler.Screen
{
    public static class Constants
    {
        public static string PlaceContainer = "Place Container";
        public static string MettlerRecalcText = "Recalc? ENTER(Y)/ESC(N)";
        public static string PandaRecalcText = "Recalculate? Yes/No";

        public static string MettlerUnderpourPrompt = "Underpour? ENTR(Y)/ESC(N)";
        public static string PandaUnderpourPrompt = "Underpour? Yes/No";

        public static string PandaUnderpourContinuePrompt = "Underpour? Yes/No";
        public static string MettlerUnderpourContinuePrompt = "Underpour? ENTR(Y)/ESC(N)";

        public static string PandaRequestAbortPrompt = "Abort? Yes/No";
        public static string MettlerRequestAbortPrompt = "Abort? ENTER(Y)/ESC(N)";
    }
}
