/*
 * Runs whole mixing workflows through a station driven by desktop UI commands, checking the
 * events, the weights the scale is told to pour and the actuals posted at the end. Most tests use
 * a substitute scale whose readings come from a list: the first reading is the container, and each
 * later one is added to the weight the workflow asks about. So an offset of -10 on a 40 g
 * ingredient means 30 g was poured. One test uses the fake scale from its connection opener, one
 * reads a chunked label, and the last exercises the queue of completed batches that fail to post.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MITEVEX.PaintScale.Common;
using MITEVEX.PaintScale.Domain;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.Sartorius;
using MITEVEX.PaintScale.Tests.Support;
using MITEVEX.PaintScale.UserInterface;
using Newtonsoft.Json.Linq;
using NSubstitute;
using NUnit.Framework;

namespace MITEVEX.PaintScale.Tests.Workflows
{
    public class BatchMixTests
    {
        [Test]
        public void WholeMix_WithTheFakeSartorius_PostsWhatWasPoured()
        {
            // The instructions give the fake scale's readings: a 300 g container, then offsets 0,
            // 0 and -0.5. With targets 10, 249 and 200, the posted actuals are therefore 10, 249
            // and 199.5.
            var opened = new SartoriusConnectionOpener(new SartoriusWrapper(), Substitute.For<ILogger>(),
                new RuntimeOptions { UseFakeSartorius = true, Instructions = "300,0,0,-0.5" }).Open("/dev/ttyUSB7");
            using var station = new MixStation(opened.DeviceState.ScaleClient, id => MixStation.BatchJson(id, 10, 249, 200)).Start();

            station.Next("BatchRequestedComplete");
            station.Send("SelectBatchCommand", new { BatchId = 101 });
            Assert.That(station.Next("BatchMixStartedEvent")["BatchId"].Value<int>(), Is.EqualTo(101));
            // Each tare ends the container or the current ingredient and starts the next, so three
            // tares give indexes 1 to 3, and the fourth closes the batch.
            for (var place = 1; place <= 3; place++)
            {
                station.Send("TareWeightCommand", new { BatchId = 101 });
                Assert.That(station.Next("PourIngredientEvent")["CurrentIngredientIndex"].Value<int>(), Is.EqualTo(place));
            }
            station.Send("TareWeightCommand", new { BatchId = 101 });

            station.Next("BatchClosedEvent");
            var posted = station.Posted.Take();
            Assert.That(posted["Id"].Value<int>(), Is.EqualTo(101));
            Assert.That(MixStation.Actuals(posted), Is.EqualTo(new[] { 10m, 249m, 199.5m }));
            // The label fetched for the batch is printed under a file name made from the batch id,
            // holding the text served for that batch.
            station.Printer.Received(1).Print("101-DymoTicket.pdf", Arg.Is<byte[]>(b => System.Text.Encoding.UTF8.GetString(b) == "LABEL 101"));
            opened.ScaleDevice.Dispose();
        }

        [Test]
        public void Label_SentInChunks_IsReadWhole()
        {
            // The service sends the body in chunks, and the executor must join them into the whole
            // label text.
            using var service = new HttpService(_ => (200, "LABEL 101"), chunked: true);
            var cache = Substitute.For<IApplicationCache>();
            cache.BaseUrl.Returns(service.BaseUrl);
            var executor = new WebAdapters.WebRequestExecutor(cache, new WebRequestBuilder(), new ApiTokenHeaderBuilder(cache), Substitute.For<ILogger>());

            var label = executor.Get("/api/scaleservices/getlabelforbatch/101");

            Assert.That(System.Text.Encoding.UTF8.GetString(label.Content), Is.EqualTo("LABEL 101"));
        }

        /// <summary>A scale whose stable readings come from the list, on a pan that holds 7500 g.</summary>
        private static IScaleInterface Scale(params decimal[] readings)
        {
            var queue = new Queue<decimal>(readings);
            var scale = Substitute.For<IScaleInterface>();
            scale.MaxWeight().Returns(7500m);
            // Each call returns the weight asked about plus the next reading. Once the list runs
            // out, it returns the weight itself, which reads as an exact pour.
            scale.GetChangeInWeight(Arg.Any<decimal>()).Returns(call => call.Arg<decimal>() + (queue.Count > 0 ? queue.Dequeue() : 0));
            return scale;
        }

        /// <summary>Presses tare on the desktop UI and takes the next event, which must be of the given type.</summary>
        private static JObject Tare(MixStation station, string next)
        {
            station.Send("TareWeightCommand", new { BatchId = 7 });
            return station.Next(next);
        }

        /// <summary>
        /// Starts a station, selects batch 7 with the given targets and tares the container; the
        /// caller then takes the first PourIngredientEvent.
        /// </summary>
        private static MixStation Mixing(IScaleInterface scale, params decimal[] targets)
        {
            var station = new MixStation(scale, id => MixStation.BatchJson(id, targets)).Start();
            station.Next("BatchRequestedComplete");
            station.Send("SelectBatchCommand", new { BatchId = 7 });
            station.Next("BatchMixStartedEvent");
            station.Send("TareWeightCommand", new { BatchId = 7 });
            return station;
        }

        [Test]
        public void Overpour_RecalculatesByTheLargestFactor_OrCarriesOn()
        {
            // Container 300. Ingredient 1 pours 50 exactly, then ingredient 2 pours 22 against 20,
            // an overpour. Recalculating scales by 22/20 = 1.1, so ingredient 1 is topped up by 5
            // g to 55, ingredient 3 becomes 33, and ingredient 2 already matches.
            var scale = Scale(300, 0, 2, 0, 0);
            using (var station = Mixing(scale, 50, 20, 30))
            {
                station.Next("PourIngredientEvent");
                Tare(station, "PourIngredientEvent");
                Tare(station, "OverpourEvent");

                station.Send("OverpourCommand", new { BatchId = 7, ShouldRecalculate = true });

                // Recalculation goes back to ingredient 1 for its 5 g top-up. Ingredient 2 is then
                // passed over, since its 22 g already meets the new target.
                Assert.That(station.Next("PourIngredientEvent")["CurrentIngredientIndex"].Value<int>(), Is.EqualTo(1));
                scale.Received(1).SetIngredientWeight(5m);
                Assert.That(Tare(station, "PourIngredientEvent")["CurrentIngredientIndex"].Value<int>(), Is.EqualTo(3));
                scale.Received(1).SetIngredientWeight(33m);
                Tare(station, "BatchClosedEvent");
                Assert.That(MixStation.Actuals(station.Posted.Take()), Is.EqualTo(new[] { 55m, 22m, 33m }));
            }

            scale = Scale(300, 0, 2, 0);
            using (var station = Mixing(scale, 50, 20, 30))
            {
                station.Next("PourIngredientEvent");
                Tare(station, "PourIngredientEvent");
                Tare(station, "OverpourEvent");

                // Declining keeps the targets: the 22 g stays, and ingredient 3 is asked for its
                // original 30 g.
                station.Send("OverpourCommand", new { BatchId = 7, ShouldRecalculate = false });

                Assert.That(station.Next("PourIngredientEvent")["CurrentIngredientIndex"].Value<int>(), Is.EqualTo(3));
                scale.Received(1).SetIngredientWeight(30m);
            }
        }

        [Test]
        public void Underpour_RecalculatesOnTheFirstIngredientOnly()
        {
            // Ingredient 1 pours 40 - 10 = 30, an underpour; recalculating by 30/40 = 0.75 makes
            // ingredient 2 15 g. Ingredient 2 then pours 15 - 5 = 10, and a second recalculation
            // ends the workflow with NotImplementedException before anything is posted.
            var scale = Scale(300, -10, -5);
            using (var station = Mixing(scale, 40, 20))
            {
                station.Next("PourIngredientEvent");
                Tare(station, "UnderpourEvent");

                station.Send("UnderpourCommand", new { BatchId = 7, ShouldRecalculate = true, ShouldAdvance = false });

                Assert.That(station.Next("PourIngredientEvent")["CurrentIngredientIndex"].Value<int>(), Is.EqualTo(2));
                scale.Received(1).SetIngredientWeight(15m);

                Tare(station, "UnderpourEvent");
                station.Send("UnderpourCommand", new { BatchId = 7, ShouldRecalculate = true, ShouldAdvance = false });

                Assert.Throws<AggregateException>(() => station.Running.Wait(10000));
                Assert.That(station.Running.Exception.InnerException, Is.InstanceOf<NotImplementedException>());
                Assert.That(station.Posted, Is.Empty);
            }

            // With neither recalculation nor advancing, the underpoured ingredient 2 (15 of 20 g)
            // is asked again for the 5 g still missing. An exact top-up then moves on to
            // ingredient 3.
            scale = Scale(300, 0, -5, 0);
            using (var station = Mixing(scale, 40, 20, 10))
            {
                station.Next("PourIngredientEvent");
                Tare(station, "PourIngredientEvent");
                Tare(station, "UnderpourEvent");

                station.Send("UnderpourCommand", new { BatchId = 7, ShouldRecalculate = false, ShouldAdvance = false });
                Assert.That(station.Next("PourIngredientEvent")["CurrentIngredientIndex"].Value<int>(), Is.EqualTo(2));
                scale.Received(1).SetIngredientWeight(5m);
                Assert.That(Tare(station, "PourIngredientEvent")["CurrentIngredientIndex"].Value<int>(), Is.EqualTo(3));
            }
        }

        [Test]
        public void SkipAndAbort_SkipMovesOn_AbortCanBeDeclinedOrConfirmed()
        {
            // An offset of -40 on 40 g means nothing was poured, which asks for a skip rather than
            // an underpour. After the skip, the confirmed abort reads ingredient 2 once more (20 +
            // 3 = 23), so the posted actuals are 0 and 23.
            var scale = Scale(300, -40, 3);
            using var station = Mixing(scale, 40, 20);
            station.Next("PourIngredientEvent");
            Tare(station, "SkipIngredientEvent");
            station.Send("SkipCommand", new { BatchId = 7, ShouldSkip = true });
            Assert.That(station.Next("PourIngredientEvent")["CurrentIngredientIndex"].Value<int>(), Is.EqualTo(2));

            station.Send("RequestAbortCommand", new { BatchId = 7 });
            station.Next("RequestAbortEvent");
            // A declined abort returns to the ingredient being poured.
            station.Send("AbortBatchCommand", new { BatchId = 7, ShouldAbort = false });
            Assert.That(station.Next("PourIngredientEvent")["CurrentIngredientIndex"].Value<int>(), Is.EqualTo(2));

            station.Send("RequestAbortCommand", new { BatchId = 7 });
            station.Next("RequestAbortEvent");
            station.Send("AbortBatchCommand", new { BatchId = 7, ShouldAbort = true });
            station.Next("ProcessingBatchMixEvent");
            station.Next("BatchAbortedEvent");
            var posted = station.Posted.Take();
            Assert.That(posted["Aborted"].Value<bool>(), Is.True);
            Assert.That(MixStation.Actuals(posted), Is.EqualTo(new[] { 0m, 23m }));
        }

        [Test]
        public void Abort_AfterADeclinedUnderpour_KeepsWhatWasPouredBefore()
        {
            // Ingredient 1 pours 30 and is recalculated; ingredient 2 pours 10 of its 15 g and is
            // left to finish with 5 g. The abort then reads 5 - 2 = 3 more, so ingredient 2 posts
            // 10 + 3 = 13.
            var scale = Scale(300, -10, -5, -2);
            using var station = Mixing(scale, 40, 20);
            station.Next("PourIngredientEvent");
            Tare(station, "UnderpourEvent");
            station.Send("UnderpourCommand", new { BatchId = 7, ShouldRecalculate = true, ShouldAdvance = false });
            station.Next("PourIngredientEvent");
            Tare(station, "UnderpourEvent");
            station.Send("UnderpourCommand", new { BatchId = 7, ShouldRecalculate = false, ShouldAdvance = false });
            station.Next("PourIngredientEvent");
            scale.Received(1).SetIngredientWeight(5m);

            station.Send("AbortBatchCommand", new { BatchId = 7, ShouldAbort = true });
            station.Next("ProcessingBatchMixEvent");
            station.Next("BatchAbortedEvent");
            Assert.That(MixStation.Actuals(station.Posted.Take()), Is.EqualTo(new[] { 30m, 13m }));
        }

        [Test]
        public void Select_RefusesTooBigQueuedAndUnknownBatches_AndMixLaterPutsABatchOff()
        {
            // Batch 8 asks for 7600 g on a 7500 g scale, batch 404 is served as null, and batch 5
            // is already in the completed queue, so all three are refused. Putting off batch 9
            // posts nothing, and only queued batch 5 is ever posted.
            using var station = new MixStation(Scale(), id => id == 404 ? "null" : MixStation.BatchJson(id, id == 8 ? 7600 : 100), saveStatus: 500);
            station.Queue.AddBatchToQueueAndProcess(new Batch { Id = 5 });
            station.Start().Next("BatchRequestedComplete");

            station.Send("SelectBatchCommand", new { BatchId = 8 });
            station.Next("BatchTooBigEvent");
            station.Send("SelectBatchCommand", new { BatchId = 404 });
            station.Next("BatchNotFoundEvent");
            station.Send("SelectBatchCommand", new { BatchId = 5 });
            station.Next("BatchNotFoundEvent");
            station.Send("SelectBatchCommand", new { BatchId = 9 });
            station.Next("BatchMixStartedEvent");
            station.Send("MixLaterBatchCommand", new { BatchId = 9 });
            station.Next("MixLaterBatchEvent");
            Assert.That(station.Posted.Select(b => b["Id"].Value<int>()), Is.EqualTo(new[] { 5 }));
        }

        [Test]
        public void ContainerAndSubtotal_TooHeavyForTheScale_AreReported()
        {
            // A 7450 g container plus 40 g and 20 g of ingredients gives a subtotal of 7510 g,
            // over the 7500 g the scale holds.
            using var station = Mixing(Scale(7450), 40, 20);

            Assert.That(station.Next("BatchSubtotalOutOfRangeEvent")["BatchSubtotal"].Value<decimal>(), Is.EqualTo(7510m));
        }

        [Test]
        public void AbortBeforeTheContainerIsTared_PutsTheBatchOffAndFreesTheStation()
        {
            using var station = new MixStation(Scale(300), id => MixStation.BatchJson(id, 10)).Start();
            station.Next("BatchRequestedComplete");
            station.Send("SelectBatchCommand", new { BatchId = 7 });
            station.Next("BatchMixStartedEvent");

            // An abort before the container tare is handled as mix later rather than as an abort.
            // Nothing is posted, and the station accepts the next selection.
            station.Send("AbortBatchCommand", new { BatchId = 7, ShouldAbort = true });
            station.Next("ProcessingBatchMixEvent");
            station.Next("MixLaterBatchEvent");

            station.Send("SelectBatchCommand", new { BatchId = 8 });
            Assert.That(station.Next("BatchMixStartedEvent")["BatchId"].Value<int>(), Is.EqualTo(8));
            Assert.That(station.Posted, Is.Empty);
        }

        [Test]
        public void CompletedBatches_ABatchThatFailsToPostThreeTimesIsWrittenToAFile()
        {
            // Every post answers 500, so only the queue is exercised. Each addition tries every
            // queued batch again: adding 1, 2 and 3 makes 1 + 2 + 3 = 6 posts, and batch 1's third
            // failure writes it to its file and drops it from the queue.
            using var station = new MixStation(Scale(), id => "null", saveStatus: 500);
            Batch Batch(int id) => new Batch { Id = id, Ingredients = new List<Ingredient> { new Ingredient { ActualAmountInGrams = -1 } } };

            station.Queue.AddBatchToQueueAndProcess(Batch(1));
            station.Queue.AddBatchToQueueAndProcess(Batch(2));
            Assert.That(station.Queue.Batches.Select(b => b.Id), Is.EqualTo(new[] { 1, 2 }));
            station.Files.DidNotReceiveWithAnyArgs().WriteAllText(default, default);

            station.Queue.AddBatchToQueueAndProcess(Batch(3));

            // The written batch's -1 g actual is saved as 0.0.
            station.Files.Received(1).WriteAllText("failed-actual-1.json", Arg.Is<string>(json => json.Contains("\"ActualAmountInGrams\":0.0")));
            Assert.That(station.Queue.Batches.Select(b => b.Id), Is.EqualTo(new[] { 2, 3 }));
            Assert.That(station.Posted.Count, Is.EqualTo(6));
        }
    }
}
