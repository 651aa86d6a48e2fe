/*
 * Stand-in for Sartorius's scale driver library (scal_net), a device driver that can't be had
 * here. It holds only the calls the program makes and finds no Sartorius: ScaleOpen answers -1,
 * which the program reads as no scale on that port. The program's own FakeSartoriusWrapper (option
 * UseFakeSartorius) is how the Sartorius path runs without one.
 */
using System.Text;

namespace scal_net
{
    public static class Scal_cli
    {
        public static int ScaleOpen(string comPort, string settings)
        {
            return -1;
        }

        public static int ScaleClose(int handle)
        {
            return -1;
        }

        public static int ScaleCommand(int handle, string command, StringBuilder reply)
        {
            return -1;
        }
    }
}
