/*
 * Fetches order numbers and their count from the scale-services API through IDataRetriever, and
 * maps a failed call to an empty or null result instead of throwing. The obsolete event path
 * fetches the order numbers when the main display enters order-number selection, and raises
 * OrderNumbersAvailable only if the text is not blank.
 */
using System;
using MITEVEX.PaintScale.API;
using MITEVEX.PaintScale.Interfaces;

namespace MITEVEX.PaintScale
{
    public class OrderNumberRetriever : IOrderNumberRetriever
    {
        private readonly IDataRetriever _dataRetriever;

        public OrderNumberRetriever(IDataRetriever dataRetriever)
        {
            _dataRetriever = dataRetriever;
        }

        [Obsolete]
        public void RegisterEventHandler(IMainDisplayHandler mainDisplayHandler)
        {
            mainDisplayHandler.EnterOrderNumberSelectionMode += OrderNumbersEvent;
        }

        [Obsolete]
        public event EventHandler<string> OrderNumbersAvailable;

        public int? OrderNumbersCount()
        {
            var orderNumberCountResult = _dataRetriever.Retrieve("/api/scaleservices/getordernumbercount");
            if (orderNumberCountResult.WebResult != WebResult.DataAvailable)
            {
                return null;
            }

            // A successful call with a non-numeric body also yields null, so "12" gives 12 but an
            // empty body gives null.
            if (!int.TryParse(orderNumberCountResult.Data, out var orderNumberCount))
            {
                return null;
            }

            return orderNumberCount;
        }

        public string OrderNumbers()
        {
            var orderNumberResult = _dataRetriever.Retrieve("/api/scaleservices/getordernumbers");

            // Callers cannot tell a failed call from an empty list, since both give an empty
            // string.
            return orderNumberResult.WebResult == WebResult.DataAvailable ? orderNumberResult.Data : string.Empty;
        }

        [Obsolete]
        private void OrderNumbersEvent()
        {
            var orderNumbers = OrderNumbers();
            if (!string.IsNullOrWhiteSpace(orderNumbers))
            {
                OrderNumbersAvailable?.Invoke(this, orderNumbers);
            }
        }
    }
}
