/*
 * Reads one configuration value by string key.
 */
namespace MITEVEX.PaintScale.Interfaces
{
    public interface IConfiguration
    {
        string ReadValue(string key);
    }
}
