/*
 * Shows a message as a prompt and returns the operator's Confirm answer.
 */
namespace MITEVEX.PaintScale.Interfaces
{
    public interface IConfirmationManager
    {
        Confirm PromptForConfirm(string message);
    }

}
