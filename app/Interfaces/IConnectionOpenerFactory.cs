/*
 * Supplies the available connection openers.
 */
using System.Collections.Generic;

namespace MITEVEX.PaintScale.Interfaces
{
    public interface IConnectionOpenerFactory
    {
        IEnumerable<IConnectionOpener> GetOpeners();
    }
}
