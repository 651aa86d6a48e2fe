/*
 * JSON conversion for service data. It serializes any object and deserializes strings into
 * batches, a single batch, or lists of users, order numbers and customer info, each paired with an
 * open batch count.
 */
using MITEVEX.PaintScale.Domain;
using System.Collections.Generic;

namespace MITEVEX.PaintScale.Interfaces
{
    public interface IJsonSerializerAdapter
    {
        string Serialize(object o);

        IEnumerable<Batch> DeserializeBatches(string batchesList);

        Batch DeserializeBatch(string batch);

        IEnumerable<UserNameWithOpenBatchCount> DeserializeUsers(string usersList);

        IEnumerable<OrderNumberWithOpenBatchCount> DeserializeOrderNumbers(string orderNumberList);

        IEnumerable<CustomerInfoWithOpenBatchCount> DeserializeCustomerInfo(string customerInfo);
    }
}
