/*
 * Converts between JSON text and domain objects with Newtonsoft.Json. Batch lists go through
 * BatchParser and expect the wrapped Batches shape, while single batches and the user, order and
 * customer count lists are read as bare JSON.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using MITEVEX.PaintScale.Domain;
using MITEVEX.PaintScale.Interfaces;

namespace MITEVEX.PaintScale {
    public class JsonSerializerAdapter : IJsonSerializerAdapter
    {
        /// <summary>
        /// Uses default serializer settings, unlike BatchParser.ToJson, which fixes the invariant
        /// culture.
        /// </summary>
        public string Serialize(object o)
        {
            var result = new StringBuilder();
            var writer = new StringWriter(result);
            var serializer = JsonSerializer.Create();
            serializer.Serialize(writer, o);
            writer.Flush();
            return result.ToString();
        }

        public IEnumerable<Batch> DeserializeBatches(string batchesList)
        {
            var batchParser = new BatchParser(batchesList);
            // Copied into a new list so the result is materialized; empty input gives an empty
            // list.
            return new List<Batch>(batchParser.Batches);
        }

        public Batch DeserializeBatch(string batch) {
            return JsonConvert.DeserializeObject<Batch>(batch);
        }

        public IEnumerable<UserNameWithOpenBatchCount> DeserializeUsers(string usersList) {
            return JsonConvert.DeserializeObject <List<UserNameWithOpenBatchCount>>(usersList);
        }

        public IEnumerable<OrderNumberWithOpenBatchCount> DeserializeOrderNumbers(string orderNumberList)
        {
            return JsonConvert.DeserializeObject <List<OrderNumberWithOpenBatchCount>>(orderNumberList);
        }

        public IEnumerable<CustomerInfoWithOpenBatchCount> DeserializeCustomerInfo(string customerInfo)
        {
            return JsonConvert.DeserializeObject <List<CustomerInfoWithOpenBatchCount>>(customerInfo);
        }
    }
}
