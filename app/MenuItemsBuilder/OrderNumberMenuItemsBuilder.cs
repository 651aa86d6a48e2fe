/*
 * Converts order-number JSON from the retriever into menu entries labelled with their open-batch
 * counts. It publishes them through OrderNumberMenuItemsAvailable, headed by an all-orders entry
 * that carries the total. The retriever is kept in a field but is used only to subscribe to its
 * event.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MITEVEX.PaintScale.Domain;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.WebAdapters;

namespace MITEVEX.PaintScale.MenuItemsBuilder
{
    public class OrderNumberMenuItemsBuilder : IOrderNumberMenuItemsBuilder
    {
        private readonly IOrderNumberRetriever _orderNumberRetriever;
        private readonly IJsonSerializerAdapter _jsonSerializerAdapter;

        public event EventHandler<LinkedList<IMenuItem>> OrderNumberMenuItemsAvailable;

        /// <summary>
        /// Replaced, never appended to, each time order numbers arrive.
        /// </summary>
        private List<IMenuItem> orderNumberMenuItems = new List<IMenuItem>();

        public OrderNumberMenuItemsBuilder(IOrderNumberRetriever orderNumberRetriever, IJsonSerializerAdapter jsonSerializerAdapter)
        {
            _orderNumberRetriever = orderNumberRetriever;
            _jsonSerializerAdapter = jsonSerializerAdapter;

            _orderNumberRetriever.OrderNumbersAvailable += OnOrderNumbersAvailable;
        }

        private void OnOrderNumbersAvailable(object sender, string jsonOrderNumberData)
        {
            var orderNumberBatchCounts = _jsonSerializerAdapter.DeserializeOrderNumbers(jsonOrderNumberData).ToList();
            orderNumberMenuItems = orderNumberBatchCounts.Select(MapOrderNumberBatchCountToMenuItem()).ToList();

            var returningOrderNumberMenuItems = new LinkedList<IMenuItem>(orderNumberMenuItems);
            // For example, orders with 4 and 1 open batches give an all-orders entry with 5,
            // followed by entries labelled "number (4)" and "number (1)" in the order the
            // deserializer returned them.
            var allBatchCount = orderNumberBatchCounts.Select(b => b.OpenBatchCount).Sum();
            returningOrderNumberMenuItems.AddFirst(new AllOrderNumbers(allBatchCount));

            OrderNumberMenuItemsAvailable?.Invoke(this, returningOrderNumberMenuItems);
        }

        /// <summary>
        /// Select applies the returned delegate to each deserialized record. The order number
        /// itself stays unformatted on the item.
        /// </summary>
        private static Func<OrderNumberWithOpenBatchCount, IMenuItem> MapOrderNumberBatchCountToMenuItem()
        {
            return u => new OrderNumberBatchCount
            {
                DisplayName = $"{u.OrderNumber} ({u.OpenBatchCount})",
                OrderNumber = u.OrderNumber
            };
        }
  }
}
