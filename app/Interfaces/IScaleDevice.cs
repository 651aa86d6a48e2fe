/*
 * Disposable scale device exposing a nullable Disposed flag.
 */
using System;

namespace MITEVEX.PaintScale.Interfaces
{
    public interface IScaleDevice : IDisposable
    {
        bool? Disposed { get; }
    }
}
