/*
 * Probe result type returned by the Sartorius connection opener.
 */
using MITEVEX.PaintScale.Interfaces;

namespace MITEVEX.PaintScale.Sartorius
{
    public class SartoriusProbeResult : ProbeResult
    {
    }
}
