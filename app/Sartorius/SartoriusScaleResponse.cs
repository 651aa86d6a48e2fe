/*
 * Wraps the scale's raw reply text, which the client pattern-matches for weights and serial
 * numbers.
 */
using MITEVEX.PaintScale.Interfaces;

namespace MITEVEX.PaintScale.Sartorius
{
    public class SartoriusScaleResponse : ScaleResponse
    {
        public SartoriusScaleResponse(string scaleString) : base(scaleString)
        {
            ScaleResponseString = scaleString;
        }

        public string ScaleResponseString { get; }
    }
}
