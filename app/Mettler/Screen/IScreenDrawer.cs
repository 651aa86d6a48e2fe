/*
 * Contract for drawing a scale screen and returning the user command it produces.
 */
using System.Threading;
using MITEVEX.PaintScale.UserInterface;

namespace MITEVEX.PaintScale.Mettler.Screen
{
    public interface IScreenDrawer
    {
        /// <summary>
        /// The default token is never cancelled.
        /// </summary>
        IUserCommand DrawScreenUntilCommand(IScaleScreen screenToDraw, bool isPanda = false, CancellationToken token = new CancellationToken());
    }
}
