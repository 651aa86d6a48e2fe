/*
 * Checks web registration through a facade, waiting five seconds between retries by default.
 */
namespace MITEVEX.PaintScale.Interfaces
{
    public interface IScaleWebRegistration
    {
        void CheckRegistration(IScaleRegistrationFacade facade, int timeToWaitBetweenRetriesInSeconds = 5);
    }
}
