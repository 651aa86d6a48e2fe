/*
 * Boots the whole program in HeadlessMode through its own container, against a local HTTP service
 * and a simulated scale reached over a pseudo-terminal. The service answers the check-in, batch
 * list, count, batch and label requests, and queues any posted actuals. The test then plays the
 * operator: it waits for lines the scale receives, types keys and weights, and finally checks the
 * posted actuals and the unregister call that follows a long press.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.Ioc;
using MITEVEX.PaintScale.MettlerToledo;
using MITEVEX.PaintScale.Starter;
using MITEVEX.PaintScale.Tests.Support;
using Newtonsoft.Json.Linq;
using NUnit.Framework;
using StructureMap;

namespace MITEVEX.PaintScale.Tests.Headless
{
    public class HeadlessFlowTests
    {
        /// <summary>A container built by the program's own registrations, with the serial port on the pseudo-terminal.</summary>
        private static IContainer Container(PseudoTerminalPort port)
        {
            // DefaultContainer is non-public, so reflection is used to get the program's real
            // registrations, with only the serial port replaced afterwards.
            var container = (IContainer)typeof(IoC).GetMethod("DefaultContainer", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            container.Configure(x => x.For<ISerialPort>().Use(port));
            return container;
        }

        [Test]
        public void HeadlessMode_FromBootToTheBatchsActualsPosted()
        {
            var posted = new BlockingCollection<JObject>();
            // The tare presets awaited below follow from this batch and the 300 g container: 300 +
            // 10 = 310, then 310 + 249 = 559.
            var batch = MixStation.BatchJson(101, 10, 249);
            using var service = new HttpService(request =>
            {
                var path = request.Url.AbsolutePath;
                if (path.EndsWith("/checkin")) return (200, "");
                if (path.EndsWith("/getbatches")) return (200, "{\"Batches\":[" + batch + "]}");
                // Any path ending in "count" answers 1, whichever count endpoint is asked.
                if (path.EndsWith("count")) return (200, "1");
                if (path.EndsWith("/getbatch")) return (200, batch);
                if (path.Contains("/getlabelforbatch/")) return (200, "LABEL");
                if (!path.EndsWith("/savebatchactuals")) return (404, "");
                posted.Add(JObject.Parse(new System.IO.StreamReader(request.InputStream).ReadToEnd()));
                return (200, "");
            });
            // Both variables are set before Boot so the program's configuration finds them when it
            // starts.
            Environment.SetEnvironmentVariable("MOSAIC_SCALE_SERVICES_BASE_URL", service.BaseUrl);
            Environment.SetEnvironmentVariable("MOSAIC_SCALE_AUTO_UPDATE_URL", "http://localhost/releases");
            using var scale = new SimulatedScale("B123456789", "BBA242");

            var port = new PseudoTerminalPort(scale.PortName);
            Program.Boot(Container(port), new[] { "HeadlessMode" });

            scale.WaitFor("<< @");
            Assert.That(service.Requests.Take(), Does.StartWith("GET /api/scaleservices/checkin"));
            scale.WaitFor("display [Batch 101]");
            // The pause gives the program time to start listening for keys after it updates the
            // display, before the key is typed.
            System.Threading.Thread.Sleep(500);
            scale.Type("key 4");
            scale.WaitFor("display [Place container]");
            scale.Type("put 300");
            System.Threading.Thread.Sleep(500);
            scale.Type("key 7");
            scale.WaitFor("display [Ingredient 1]");
            scale.WaitFor("<< TA 310 g");
            scale.Type("put 310");
            System.Threading.Thread.Sleep(500);
            scale.Type("key 7");
            scale.WaitFor("<< TA 559 g");
            // Putting 558.5 g on the scale against the 310 g tare gives the 248.5 g actual
            // asserted below, against the 249 g target.
            scale.Type("put 558.5");
            System.Threading.Thread.Sleep(500);
            scale.Type("key 7");

            Assert.That(posted.TryTake(out var actuals, 30000), Is.True, "no actuals posted");
            Assert.That((int)actuals["Id"], Is.EqualTo(101));
            // The second ingredient's actual is 558.5 − 310 = 248.5 g, not its 249 g target, so
            // the posted values come from the readings.
            Assert.That(actuals["Ingredients"].Select(i => (decimal)i["ActualAmountInGrams"]), Is.EqualTo(new[] { 10m, 248.5m }));

            scale.WaitFor("display [Batch 101]");
            System.Threading.Thread.Sleep(500);
            // A long press of key 5 on the batch screen ends the session, which is followed by the
            // Z line at the scale and the unregister request at the service.
            scale.Type("longkey 5");
            scale.WaitFor("<< Z");
            Assert.That(SpinWait.SpinUntil(() => service.Requests.Any(r => r.StartsWith("DELETE /api/scaleservices/unregister")), 10000), Is.True, "unregistered at the service");
            // The scale goes away under the open port only once the program has stopped reading it.
            port.StopReading();
            Thread.Sleep(1000);
        }
    }
}
