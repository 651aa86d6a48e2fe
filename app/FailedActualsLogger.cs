/*
 * Saves a batch that could not be posted as JSON, in a file named after its Id, so its actuals
 * outlast the failed post.
 */
using MITEVEX.PaintScale.Domain;
using MITEVEX.PaintScale.Interfaces;

namespace MITEVEX.PaintScale
{
    public class FailedActualsLogger : IFailedActualsLogger
    {
        private readonly IFileManager _fileManager;
        private IJsonSerializerAdapter _jsonSerializerAdapter;

        public FailedActualsLogger(IJsonSerializerAdapter jsonSerializerAdapter,
            IFileManager fileManager)
        {
            _jsonSerializerAdapter = jsonSerializerAdapter;
            _fileManager = fileManager;
        }

        public void LogFailedBatch(Batch batchFailedToPost)
        {
            var json = _jsonSerializerAdapter.Serialize(batchFailedToPost);

            // The name is relative, so the file lands in the current working directory. With
            // FileManager, a later failure of the same Id overwrites it.
            _fileManager.WriteAllText(string.Format("failed-actual-{0}.json",
                batchFailedToPost.Id), json);
        }
    }
}
