/*
 * Carries the raw command text that the device hands unchanged to the wrapper's Write.
 */
using MITEVEX.PaintScale.Interfaces;

namespace MITEVEX.PaintScale.Sartorius
{
    public class SartoriusCommand : ScaleCommand
    {
        public SartoriusCommand(string commandText)
        {
            Command = commandText;
        }
    }
}
