/*
 * Configures Squirrel updating from an auto-update URL.
 */
namespace MITEVEX.PaintScale.Interfaces
{
    public interface ISquirrelConfigurationManager
    {
        void Configure(string autoUpdateUrl);
    }
}
