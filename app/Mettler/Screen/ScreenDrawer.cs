/*
 * Draws a scale screen by sending its display commands through the device and, for screens that
 * handle keys, turns key presses into a user command. DrawScreenUntilCommand alternates one
 * display step with a wait of up to 250 ms for a key, handing each key to the screen until it
 * returns something other than DoNothingCommand. DrawScreenUntilCancel steps the scroll every 250
 * ms until the sequence ends or the token is cancelled. Every write goes through WriteResponse, so
 * each step waits for the scale's reply before the next one.
 */
using MITEVEX.PaintScale.Mettler.BackgroundWorker;
using MITEVEX.PaintScale.Mettler.Screen;
using MITEVEX.PaintScale.Mettler.ScaleStrings;
using MITEVEX.PaintScale.UserInterface;

namespace MITEVEX.PaintScale.Mettler.Screen
{
    public class ScreenDrawer : IScreenDrawer
    {
        private readonly IMettlerDevice _mettlerDevice;

        public ScreenDrawer(IMettlerDevice mettlerDevice)
        {
            _mettlerDevice = mettlerDevice;
        }

        public IUserCommand DrawScreenUntilCommand(IScaleScreen screenToDraw, bool isPanda = false, System.Threading.CancellationToken token = default(System.Threading.CancellationToken))
        {
            // Screens that ignore keys are drawn until the sequence ends or the token is
            // cancelled, then reported as DoNothingCommand.
            if (screenToDraw.HandlesKeyPress == false)
            {
                DrawScreenUntilCancel(screenToDraw, isPanda, token);
                return new DoNothingCommand();
            }

            using (var commands = new ScrollScreenCommands(screenToDraw, isPanda))
            {
                while (!token.IsCancellationRequested)
                {
                    // After the sequence ends, MoveNext keeps returning false, so nothing more is
                    // sent while keys are still polled.
                    if (commands.MoveNext())
                    {
                        var currentDrawCommand = commands.Current;
                        SendDisplayCommandToScale(currentDrawCommand);
                    }

                    // The timeout also sets the scroll pace. This TryTake overload throws
                    // OperationCanceledException if the token is cancelled during the wait.
                    if (!_mettlerDevice.KeyPresses.TryTake(out var keyPress, 250, token)) continue;
                    var command = screenToDraw.HandleKeyPress(keyPress.Key);
                    // A key the screen maps to DoNothingCommand is consumed, and the loop goes on.
                    if (!(command is DoNothingCommand)) return command;
                }
                return new DoNothingCommand();
            }
        }

        public void DrawScreenUntilCancel(IScaleScreen screenToDraw, bool isPanda = false, System.Threading.CancellationToken token = default(System.Threading.CancellationToken))
        {
            using (var commands = new ScrollScreenCommands(screenToDraw, isPanda))
            {
                while (!token.IsCancellationRequested && commands.MoveNext())
                {
                    var currentDrawCommand = commands.Current;
                    SendDisplayCommandToScale(currentDrawCommand);
                    // The token is checked only between steps, so cancelling can take up to this
                    // sleep plus a reply wait.
                    System.Threading.Thread.Sleep(250);
                }
            }
        }

        private void SendDisplayCommandToScale(Command displayCommand)
        {
            // Only ClearDisplay, DisplayText, DisplayWeight and DisplaySecondaryText are sent; any
            // other command type is skipped.
            if (displayCommand.CommandType == CommandType.ClearDisplay || displayCommand.CommandType == CommandType.DisplayText)
            {
                // The returned Response is not used. The call serves as the wait that keeps
                // display writes in step with replies.
                _mettlerDevice.WriteResponse(displayCommand, WriteDisplayExpectedResponses);
            }
            else if (displayCommand.CommandType == CommandType.DisplayWeight)
            {
                // Closed and Unknown are not listed, so a failed DisplayWeight write is logged and
                // replaced by a new Unknown.
                _mettlerDevice.WriteResponse(displayCommand, new[] {ResponseType.DisplayWeightAccepted, ResponseType.DisplayWeightNotExecutable});
            }

            if (displayCommand.CommandType == CommandType.DisplaySecondaryText)
            {
                _mettlerDevice.WriteResponse(displayCommand, WriteSecondaryDisplayResponseTypes);
            }
        }

        /// <summary>
        /// Listing Closed and Unknown means those outcomes come back as they are, without the log
        /// line and replacement.
        /// </summary>
        public static ResponseType[] WriteDisplayExpectedResponses = new[]
        {
                ResponseType.DisplayAccepted,
                ResponseType.DisplayNotExecutable,
                ResponseType.DisplayInvalidParam,
                ResponseType.Closed,
                ResponseType.Unknown
        };

        public static ResponseType[] WriteSecondaryDisplayResponseTypes = new[]
        {
                ResponseType.DisplaySecondaryAccepted,
                ResponseType.DisplaySecondaryNotExecutable,
                ResponseType.DisplaySecondaryInvalidParam,
                ResponseType.Closed,
                ResponseType.Unknown
        };
    }
}
