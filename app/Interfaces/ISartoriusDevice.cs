/*
 * Disposable scale device that is initialized, writes commands, and reports a nullable disposed
 * state.
 */
using System;

namespace MITEVEX.PaintScale.Interfaces
{
    public interface ISartoriusDevice : IScaleDevice
    {
        bool? Disposed { get; }

        ScaleWriteResult Write(ScaleCommand command);

        void Initialize();
    }
}
