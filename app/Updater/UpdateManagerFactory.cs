/*
 * Wraps construction of Squirrel's UpdateManager behind an interface, so callers get a manager for
 * a given update source and package name.
 */
using Squirrel;

namespace MITEVEX.PaintScale.Updater
{
    public interface IUpdateManagerFactory
    {
        IUpdateManager Create(string updatePath, string applicationName);
    }

    public class UpdateManagerFactory : IUpdateManagerFactory
    {
        public IUpdateManager Create(string updatePath, string applicationName)
        {
            return new UpdateManager(updatePath, applicationName);
        }
    }
}
