/*
 * Detects a scale device and returns the probe result.
 */
namespace MITEVEX.PaintScale.Interfaces
{
    public interface IScaleDeviceDetector
    {
        ProbeResult DetectDevice();
    }
}
