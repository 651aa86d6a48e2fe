/*
 * A ProbeResult that adds nothing; the detector starts from it before any port is tried.
 */
using System.IO.Ports;
using MITEVEX.PaintScale.Interfaces;

namespace MITEVEX.PaintScale
{
    public class DefaultProbeResult : ProbeResult {
        public DefaultProbeResult()
        {
            
        }
    }
}
