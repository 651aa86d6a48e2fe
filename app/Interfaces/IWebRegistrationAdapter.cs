/*
 * Checks the web registration, returning a string, or removes the registration.
 */
namespace MITEVEX.PaintScale.Interfaces
{
    public interface IWebRegistrationAdapter
    {
        string CheckRegistration();

        void RemoveRegistration();
    }
}
