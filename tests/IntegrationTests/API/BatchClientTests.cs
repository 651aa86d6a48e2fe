/*
 * Fetches batches from the live mixing web service and checks that the list and the single-batch
 * lookup agree. A substituted cache and token builder provide the base URL and the Api-Token
 * header for DataRetriever, which BatchClient uses with a JSON serializer.
 */
using System.Collections.Generic;
using System.Linq;
using NSubstitute;
using NUnit.Framework;
using MITEVEX.PaintScale.API;
using MITEVEX.PaintScale.Interfaces;

namespace MITEVEX.PaintScale.IntegrationTests.API
{
    [TestFixture]
    public class BatchClientTests
    {
        private string ApiTokenToUse = "<api-token>";
        private IApplicationCache _applicationCache;
        private IApiTokenHeaderBuilder _apiTokenHeaderBuilder;

        [Test]
        public void GetBatchesAndGetBatchReturnSameData()
        {
            _applicationCache = Substitute.For<IApplicationCache>();
            _apiTokenHeaderBuilder = Substitute.For<IApiTokenHeaderBuilder>();
            _applicationCache.BaseUrl.Returns("http://dev-www.mixing-portal.example");
            _apiTokenHeaderBuilder.Build().Returns(n => new KeyValuePair<string, string>("Api-Token", ApiTokenToUse));
            var batchClient = new BatchClient(new DataRetriever(new System.Net.Http.HttpClient(), Substitute.For<ILogger>(), _applicationCache, _apiTokenHeaderBuilder), new JsonSerializerAdapter());
            
            // ToList enumerates GetBatches once, so the emptiness check and First read the same
            // list.
            var batches = batchClient.GetBatches().ToList();

            Assert.IsNotEmpty(batches);

            var firstBatch = batches.First();
            var batchResult = batchClient.TryGetBatchResult(firstBatch.Id);
            
            Assert.AreEqual(WebResult.Success, batchResult.WebResult);
            // Only the ingredient counts of the two results are compared, not their contents.
            Assert.AreEqual(firstBatch.Ingredients.Count, batchResult.Data.Ingredients.Count);
        }
    }
}
