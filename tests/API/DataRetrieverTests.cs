/*
 * Tests DataRetriever against a fake HttpMessageHandler that answers from a queue of canned status
 * and body pairs and records every request it sees. Each test builds the retriever with
 * substitutes for the cache, which supplies the base URL, and for the token builder, which
 * supplies the Api-Token header. The tests then check how an answer is classified, how many
 * attempts were made and what was sent. Retrieve retries failing statuses and stops at once on
 * Unauthorized, while PostData throws on a failing status.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MITEVEX.PaintScale.API;
using MITEVEX.PaintScale.Interfaces;
using NSubstitute;
using NUnit.Framework;

namespace MITEVEX.PaintScale.Tests.API
{
    public class DataRetrieverTests
    {
        /// <summary>Answers every request from a queue of status and body pairs, recording the requests.</summary>
        private class ServiceHandler : HttpMessageHandler
        {
            /// <summary>
            /// The last answer in the queue is never dequeued, so a single answer serves every
            /// request and a list of answers ends on a repeating one.
            /// </summary>
            private readonly Queue<(HttpStatusCode Status, string Body)> _answers;
            public List<HttpRequestMessage> Requests { get; } = new List<HttpRequestMessage>();

            public ServiceHandler(params (HttpStatusCode, string)[] answers)
            {
                _answers = new Queue<(HttpStatusCode, string)>(answers);
            }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                Requests.Add(request);
                // With BadGateway, BadGateway, OK queued, the first two requests dequeue the
                // gateway errors and every later request peeks at OK; an empty queue would throw
                // on Peek.
                var (status, body) = _answers.Count > 1 ? _answers.Dequeue() : _answers.Peek();
                return Task.FromResult(new HttpResponseMessage(status) { Content = new StringContent(body ?? "") });
            }
        }

        /// <summary>
        /// The cache substitute fixes the base URL that Retrieve prefixes to the path, and the
        /// builder substitute fixes the one header the request must carry.
        /// </summary>
        private static DataRetriever Retriever(ServiceHandler handler)
        {
            var cache = Substitute.For<IApplicationCache>();
            cache.BaseUrl.Returns("http://127.0.0.1:5080");
            var builder = Substitute.For<IApiTokenHeaderBuilder>();
            builder.Build().Returns(new KeyValuePair<string, string>("Api-Token", "00AA-1234"));
            return new DataRetriever(new HttpClient(handler), Substitute.For<ILogger>(), cache, builder);
        }

        /// <summary>
        /// The literal null in either case and an object whose Batches array is empty all count as
        /// no data, and only a data answer hands the body back in Data.
        /// </summary>
        [TestCase("[{\"Id\":1}]", WebResult.DataAvailable)]
        [TestCase("null", WebResult.NoDataAvailable)]
        [TestCase("NULL", WebResult.NoDataAvailable)]
        [TestCase("{\"Batches\":[]}", WebResult.NoDataAvailable)]
        public void Retrieve_ClassifiesAnOkBody(string body, WebResult expected)
        {
            var handler = new ServiceHandler((HttpStatusCode.OK, body));

            var result = Retriever(handler).Retrieve("/api/scaleservices/getbatches");

            Assert.That(result.WebResult, Is.EqualTo(expected));
            Assert.That(result.Data, Is.EqualTo(expected == WebResult.DataAvailable ? body : null));
            Assert.That(handler.Requests, Has.Count.EqualTo(1));
            // The path is appended to the base URL unchanged, with no slash added or removed.
            Assert.That(handler.Requests[0].RequestUri.ToString(), Is.EqualTo("http://127.0.0.1:5080/api/scaleservices/getbatches"));
            Assert.That(handler.Requests[0].Headers.GetValues("Api-Token"), Is.EqualTo(new[] { "00AA-1234" }));
        }

        [Test]
        public void Retrieve_Unauthorized_StopsAtOnce()
        {
            var handler = new ServiceHandler((HttpStatusCode.Unauthorized, ""));

            var result = Retriever(handler).Retrieve("/api/scaleservices/getusers");

            Assert.That(result.WebResult, Is.EqualTo(WebResult.Unauthorized));
            Assert.That(handler.Requests, Has.Count.EqualTo(1));
        }

        [Test]
        public void Retrieve_FailingStatus_TriesFiveTimesAndSignalsRetryingOnce()
        {
            var handler = new ServiceHandler((HttpStatusCode.InternalServerError, "boom"));
            var retriever = Retriever(handler);
            var retrying = 0;
            retriever.Retrying += () => retrying++;

            var result = retriever.Retrieve("/api/scaleservices/getbatches");

            Assert.That(result.WebResult, Is.EqualTo(WebResult.NoDataAvailable));
            Assert.That(handler.Requests, Has.Count.EqualTo(5));
            Assert.That(retrying, Is.EqualTo(1));
        }

        [Test]
        public void Retrieve_SucceedsOnALaterAttempt()
        {
            // Two gateway errors followed by OK need three requests, which proves the retries stop
            // at the first success.
            var handler = new ServiceHandler((HttpStatusCode.BadGateway, ""), (HttpStatusCode.BadGateway, ""), (HttpStatusCode.OK, "[1]"));

            var result = Retriever(handler).Retrieve("/x");

            Assert.That(result.WebResult, Is.EqualTo(WebResult.DataAvailable));
            Assert.That(handler.Requests, Has.Count.EqualTo(3));
        }

        [Test]
        public void PostData_ReturnsTheBodyOrThrowsOnAFailingStatus()
        {
            var accepted = Retriever(new ServiceHandler((HttpStatusCode.OK, "ok"))).PostData("/api/scaleservices/savebatchactuals", "{}");
            Assert.That(accepted.WebResult, Is.EqualTo(WebResult.DataAccepted));
            Assert.That(System.Text.Encoding.UTF8.GetString(accepted.Data), Is.EqualTo("ok"));

            var failing = Retriever(new ServiceHandler((HttpStatusCode.InternalServerError, "")));
            Assert.Throws<HttpRequestException>(() => failing.PostData("/api/scaleservices/savebatchactuals", "{}"));
        }
    }
}
