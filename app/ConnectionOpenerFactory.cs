/*
 * Hands on the scale connection openers the container registers, in their registration order:
 * Mettler, then Sartorius.
 */
using System.Collections.Generic;
using MITEVEX.PaintScale.Interfaces;

namespace MITEVEX.PaintScale
{
    public class ConnectionOpenerFactory : IConnectionOpenerFactory
    {
        private readonly IEnumerable<IConnectionOpener> _openers;

        public ConnectionOpenerFactory(IEnumerable<IConnectionOpener> openers)
        {
            _openers = openers;
        }

        public IEnumerable<IConnectionOpener> GetOpeners()
        {
            return _openers;
        }
    }
}
