/*
 * Contract for handling the no-batches state: the scale-unregister event, manual-mode exit and
 * batch-selection state.
 */
using System;

namespace MITEVEX.PaintScale
{
    public interface INoBatchesAvailableHandler
    {
        event Action UnRegisterScale;
        void OnManualModeExit();
        bool BatchWasSelected { get; }
        bool ActLikeBatchIsSelected();
        void ActLikeBatchIsComplete();
    }
}
