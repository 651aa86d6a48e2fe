/*
 * Declares one method taking a command type and a string value.
 */
namespace MITEVEX.PaintScale.MettlerToledo
{
    public interface IScaleCommandSender
    {
        void HandleMettlerCommands(MettlerToledoCommands.CommandType comm, string value = "");
    }
}
