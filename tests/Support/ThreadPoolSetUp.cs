using System.Threading;
using NUnit.Framework;

namespace MITEVEX.PaintScale.Tests
{
    /// <summary>
    /// The program's workflows block thread-pool threads while they wait for the operator, and
    /// serial-port events are raised on the pool; on a two-core machine the pool would grow too
    /// slowly for the tests that run one flow after another in one process.
    /// </summary>
    [SetUpFixture]
    public class ThreadPoolSetUp
    {
        [OneTimeSetUp]
        public void GiveThePoolRoom() => ThreadPool.SetMinThreads(64, 64);
    }
}
