/*
 * Listens for customer-info JSON and turns each customer and its open-batch count into a menu
 * entry. It then raises CustomerInfoMenuItemsAvailable with an all-customers entry at the head.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MITEVEX.PaintScale.Domain;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.WebAdapters;

namespace MITEVEX.PaintScale.MenuItemsBuilder
{
    public class CustomerInfoMenuItemsBuilder : ICustomerInfoMenuItemsBuilder
    {
        private readonly IJsonSerializerAdapter _jsonSerializerAdapter;

        public event EventHandler<LinkedList<IMenuItem>> CustomerInfoMenuItemsAvailable;

        /// <summary>
        /// Overwritten on every event. Subscribers receive a new linked list copied from it, so
        /// changes they make to that list never reach this field.
        /// </summary>
        private List<IMenuItem> _customerInfoMenuItems = new List<IMenuItem>();

        public CustomerInfoMenuItemsBuilder(ICustomerInfoRetriever customerInfoRetriever, IJsonSerializerAdapter jsonSerializerAdapter)
        {
            _jsonSerializerAdapter = jsonSerializerAdapter;
            customerInfoRetriever.CustomerInfoAvailable += OnCustomerInfoAvailable;
        }

        private void OnCustomerInfoAvailable(object sender, string jsonCustomerInfoData)
        {
            var customerInfoBatchCounts = _jsonSerializerAdapter.DeserializeCustomerInfo(jsonCustomerInfoData).ToList();

            _customerInfoMenuItems = customerInfoBatchCounts.Select(MapCustomerInfoBatchCountToMenuItem()).ToList();

            var returningCustomerInfoMenuItems = new LinkedList<IMenuItem>(_customerInfoMenuItems);
            // The all-customers count is the sum of the per-customer counts; for example, 3 and 2
            // give 5. An empty list sums to 0 and still gets the all entry.
            var allBatchCount = customerInfoBatchCounts.Select(b => b.OpenBatchCount).Sum();
            returningCustomerInfoMenuItems.AddFirst(new AllCustomerInfo(allBatchCount));


            CustomerInfoMenuItemsAvailable?.Invoke(this, returningCustomerInfoMenuItems);
        }

        private static Func<CustomerInfoWithOpenBatchCount, IMenuItem> MapCustomerInfoBatchCountToMenuItem()
        {
            // The label shows the customer info followed by its count in parentheses, such as
            // "name (3)". The raw CustomerInfo value is kept separately from the label.
            return u => new CustomerInfoBatchCount
            {
                DisplayName = $"{u.CustomerInfo} ({u.OpenBatchCount})",
                CustomerInfo = u.CustomerInfo
            };
        }
    }
}
