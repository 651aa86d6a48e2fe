/*
 * Contract for the component that holds detected scale devices and starts the workflows.
 */
namespace MITEVEX.PaintScale.Starter
{
    using System.Collections.Generic;

    using MITEVEX.PaintScale.Interfaces;

    public interface IApplicationManager
    {
        List<IScaleDevice> Devices { get; }

        void Start(System.Threading.CancellationToken token = default);
    }
}
