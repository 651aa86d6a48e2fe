/*
 * Updates the application asynchronously; callers await the returned task.
 */
using System.Threading.Tasks;

namespace MITEVEX.PaintScale.Interfaces
{
    public interface IProgramUpdater
    {
        Task UpdateApp();
    }
}
