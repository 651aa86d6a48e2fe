/*
 * Named opener that opens a COM port and returns a probe result.
 */
namespace MITEVEX.PaintScale.Interfaces
{
    public interface IConnectionOpener
    {
         ProbeResult Open(string comPort);

        string Name { get; }
    }
}
