/*
 * Resets the scale by sending a RESET command and then an EXIT command, both with an empty
 * argument. It then waits half a second through the delay coordinator, so the caller's next
 * command comes at least 500 ms after EXIT.
 */
namespace MITEVEX.PaintScale.Starter
{
    using System;

    using MITEVEX.PaintScale.Common;
    using MITEVEX.PaintScale.MettlerToledo;
    using MettlerToledoCommands = MITEVEX.PaintScale.MettlerToledo.MettlerToledoCommands;

    public class ScaleResetter : IScaleResetter
    {
        private readonly IDelayCoordinator _delayCoordinator;

        private readonly IScaleCommandSender _scaleCommandSender;

        public ScaleResetter(IScaleCommandSender scaleCommandSender, IDelayCoordinator delayCoordinator)
        {
            _scaleCommandSender = scaleCommandSender;
            _delayCoordinator = delayCoordinator;
        }

        public void ResetScale()
        {
            _scaleCommandSender.HandleMettlerCommands(MettlerToledoCommands.CommandType.ResetScale, string.Empty);
            _scaleCommandSender.HandleMettlerCommands(MettlerToledoCommands.CommandType.EXIT, string.Empty);
            _delayCoordinator.Delay(TimeSpan.FromMilliseconds(500));
        }
    }
}
