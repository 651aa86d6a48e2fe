/*
 * Contract for a disposable scale device: key presses arrive on a blocking queue, and
 * WriteResponse sends a command and returns a reply filtered by expected types.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.Mettler.ScaleStrings;

namespace MITEVEX.PaintScale.Mettler.BackgroundWorker
{
    public interface IMettlerDevice : IScaleDevice, IDisposable
    {
        BlockingCollection<KeyPress> KeyPresses { get; }

        Response WriteResponse(Command command, ResponseType[] expectedResponses,CancellationToken token = default(CancellationToken));
    }
}
