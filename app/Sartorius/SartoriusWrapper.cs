/*
 * Passes open, close and command calls straight to the scal_net library, returning its handles and
 * reply text.
 */
using System.Text;
using DllWrapper = global::scal_net;

namespace MITEVEX.PaintScale.Sartorius
{
    public class SartoriusWrapper : ISartoriusWrapper
    {
        public int Open(string comPort)
        {
            return DllWrapper.Scal_cli.ScaleOpen(comPort, "");
        }

        public int Close(int handle)
        {
            return DllWrapper.Scal_cli.ScaleClose(handle);
        }

        public string Write(int handle, string command)
        {
            // Reply buffer with room for 80 characters, filled in by the library call.
            var builder = new StringBuilder(80);
            DllWrapper.Scal_cli.ScaleCommand(handle, command, builder);
            return builder.ToString();
        }
    }
}
