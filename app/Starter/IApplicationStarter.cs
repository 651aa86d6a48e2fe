/*
 * Contract for booting the station and for restarting the program.
 */
namespace MITEVEX.PaintScale.Starter
{
    public interface IApplicationStarter
    {
        void Start(System.Threading.CancellationToken token = default);

        void Restart(System.Threading.CancellationToken token = default);
    }
}
