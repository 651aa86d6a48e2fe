/*
 * Marks a failure by class alone and adds nothing to the base response.
 */
namespace MITEVEX.PaintScale.MettlerToledo.MettlerToledoCommands
{
    public class MettlerToledoError : MettlerToledoResponse
    {
        public MettlerToledoError(ResponseType type, string[] parameters = null) : base(type, parameters)
        {
        }
    }
}
