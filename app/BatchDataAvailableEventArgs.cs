/*
 * Carries fetched batch data, plus the filter it was fetched for, if any.
 */
namespace MITEVEX.PaintScale {
    public class BatchDataAvailableEventArgs
    {
        public bool BatchRequestWasForSubset => !string.IsNullOrWhiteSpace(BatchesForUser) || !string.IsNullOrWhiteSpace(BatchesForOrderNumber) || !string.IsNullOrWhiteSpace(BatchesForCustomerInfo);
        public string BatchesForUser { get; set; }
        public string BatchesForOrderNumber { get; set; }
        public string BatchesForCustomerInfo { get; set; }
        /// <summary>
        /// Picks the first non-blank filter in the order user, customer info, order number, or else
        /// empty. A blank user, customer X and order 42 give X.
        /// </summary>
        public string BatchesForWho => string.IsNullOrWhiteSpace(BatchesForUser) ? string.IsNullOrWhiteSpace(BatchesForCustomerInfo) ? string.IsNullOrWhiteSpace(BatchesForOrderNumber) ? string.Empty : BatchesForOrderNumber : BatchesForCustomerInfo : BatchesForUser;
        public string BatchData { get; set; }
    }
}
