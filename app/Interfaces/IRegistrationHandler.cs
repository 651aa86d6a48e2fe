/*
 * Listens for the request to unregister the scale and registers it again.
 */
namespace MITEVEX.PaintScale.Interfaces
{
    public interface IRegistrationHandler
    {
    }
}
