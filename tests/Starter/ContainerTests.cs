using MITEVEX.PaintScale.Ioc;
using NUnit.Framework;

namespace MITEVEX.PaintScale.Tests.Starter
{
    public class ContainerTests
    {
        [Test]
        public void Container_BuildsEveryRegisteredService()
        {
            Assert.DoesNotThrow(() => IoC.Container.AssertConfigurationIsValid());
        }
    }
}
