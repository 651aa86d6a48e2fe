/*
 * Connection opener whose Open hides the inherited IConnectionOpener.Open with the same signature.
 * Calls made through IConnectionOpener reach the base member.
 */
namespace MITEVEX.PaintScale.Interfaces
{
    public interface IMettlerConnectionOpener : IConnectionOpener
    {
        new ProbeResult Open(string comPort);
    }
}
