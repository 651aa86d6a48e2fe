/*
 * The service's lists of users, order numbers and customer info, each with how many open batches
 * it has.
 */
namespace MITEVEX.PaintScale.Domain
{
    public class UserNameWithOpenBatchCount
    {
        public string Name { get; set; }
        public int OpenBatchCount { get; set; }
    }

    public class OrderNumberWithOpenBatchCount
    {
        public string OrderNumber { get; set; }
        public int OpenBatchCount { get; set; }
    }

    public class CustomerInfoWithOpenBatchCount
    {
        public string CustomerInfo { get; set; }
        public int OpenBatchCount { get; set; }
    }
}
