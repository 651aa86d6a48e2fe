/*
 * Builds the action that scrolls a message too long for a display: it sends the message window by
 * window, moving one character per interval and starting over at the end, while the token's
 * Continue holds.
 */
using System;
using System.Threading;

namespace MITEVEX.PaintScale.Common
{
    public interface IDisplayScrollTaskBuilder
    {
        Action BuildScrollingAction(string message, int windowLength, TimeSpan interval, Action<string> send, CancellationToken token);
    }

    public class DisplayScrollTaskBuilder : IDisplayScrollTaskBuilder
    {
        public Action BuildScrollingAction(string message, int windowLength, TimeSpan interval, Action<string> send, CancellationToken token)
        {
            return () =>
            {
                var steps = Math.Max(message.Length - windowLength, 0) + 1;
                for (var start = 0; token.Continue; start = (start + 1) % steps)
                {
                    send(message.Substring(start, Math.Min(windowLength, message.Length)));
                    Thread.Sleep(interval);
                }
            };
        }
    }
}
