/*
 * Contract for running an action again and again, with no limit, until it succeeds.
 */
using System;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.Logger;
using MITEVEX.PaintScale.Properties;
using Polly;
using ILogger = MITEVEX.PaintScale.Interfaces.ILogger;

namespace MITEVEX.PaintScale.Commands
{
    public interface IRetryExecutor
    {
        void RetryCommandForeverUntilSuccessful(Action command);
    }
}
