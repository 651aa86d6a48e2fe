/*
 * The options the program was started with: headless Mettler mode, the new Mettler client, the
 * built-in fake Sartorius, and the fake scale's scripted weights.
 */
namespace MITEVEX.PaintScale.Common
{
    public class RuntimeOptions
    {
        public bool HeadlessMode { get; set; }
        public bool NewMettler { get; set; }
        public bool UseFakeSartorius { get; set; }
        public string Instructions { get; set; }
    }
}
