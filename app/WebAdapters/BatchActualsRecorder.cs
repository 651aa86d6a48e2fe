/*
 * Saves a weighed batch's actual values by posting its JSON to the backend. Only when the post
 * succeeds does it fetch and print that batch's label. Record's return value reflects the post
 * alone; a printing failure never changes it.
 */
using MITEVEX.PaintScale.Domain;
using MITEVEX.PaintScale.Interfaces;

namespace MITEVEX.PaintScale.WebAdapters
{
    public class BatchActualsRecorder : IBatchActualsRecorder
    {
        public const string RecordActualsBatchUrl = "/api/scaleservices/savebatchactuals";
        private readonly IWebRequestExecutor _webRequestExecutor;
        private readonly IJsonSerializerAdapter _jsonSerializer;
        private readonly IPrintWrapper _printWrapper;
        private readonly ILogger _logger;

        public BatchActualsRecorder(IWebRequestExecutor webRequestExecutor, IJsonSerializerAdapter jsonSerializer, IPrintWrapper printWrapper, ILogger logger)
        {
            _webRequestExecutor = webRequestExecutor;
            _jsonSerializer = jsonSerializer;
            _printWrapper = printWrapper;
            _logger = logger;
        }

        public bool Record(Batch batch)
        {
            var jsonData = _jsonSerializer.Serialize(batch);
            // A failed post skips printing entirely and returns false.
            var batchPostResult = _webRequestExecutor.Post(RecordActualsBatchUrl, jsonData);

            if (batchPostResult)
            {
                Print(batch);
            }

            return batchPostResult;
        }

        private void Print(Batch batch)
        {
            _logger.WriteLine($"Printing batch with id: {batch.Id}");
            // The label is requested by batch id. A failed request, or null or empty content,
            // means nothing is printed and nothing more is logged.
            var batchPrintResult = _webRequestExecutor.Get($"/api/scaleservices/getlabelforbatch/{batch.Id}");

            if (batchPrintResult.Success &&
                batchPrintResult.Content != null &&
                batchPrintResult.Content.Length > 0)
            {
                // Exceptions from printing are logged and swallowed, so Record still returns true.
                // Exceptions from the Get call are not caught here.
                try
                {
                    // The file name is built from the id; for example, id 42 gives
                    // "42-DymoTicket.pdf".
                    _printWrapper.Print(batch.Id + "-DymoTicket.pdf", batchPrintResult.Content);
                }
                catch (System.Exception ex)
                {
                    _logger.WriteLine($"Exception occurred while attempting to print batch with id: {batch.Id}");
                    _logger.LogError(ex);
                }
            }
        }
    }
}
