/*
 * Fetches customer information from the scale web service through the data retriever, using a
 * count endpoint and a content endpoint. Both return fallback values on any non-success web
 * result. An older path hooks the main display's customer-info mode and re-raises non-blank
 * content through CustomerInfoAvailable, and it is marked Obsolete.
 */
using System;
using MITEVEX.PaintScale.API;
using MITEVEX.PaintScale.Interfaces;

namespace MITEVEX.PaintScale
{
    public class CustomerInfoRetriever : ICustomerInfoRetriever
    {
        private readonly IDataRetriever _dataRetriever;

        public CustomerInfoRetriever(IDataRetriever dataRetriever)
        {
            _dataRetriever = dataRetriever;
        }
        public void RegisterEventHandler(IMainDisplayHandler mainDisplayHandler)
        {
            mainDisplayHandler.EnterCustomerInfoSelectionMode += GetCustomerInfoEvent;
        }

        [Obsolete]
        public event EventHandler<string> CustomerInfoAvailable;

        /// <summary>
        /// Null means the request failed or the body was not an integer. For example, "12" gives 12
        /// and "abc" gives null.
        /// </summary>
        public int? GetCustomerInfoCount()
        {
            var retrieveResult = _dataRetriever.Retrieve("/api/scaleservices/getcustomerinfocount");
            if (retrieveResult.WebResult != WebResult.DataAvailable)
                return null;
            
            if(int.TryParse(retrieveResult.Data,out var count))
                return count;

            return null;
        }

        public string GetCustomerInfo()
        {
            var retrieveResult = _dataRetriever.Retrieve("/api/scaleservices/getcustomerinfo");
            if (retrieveResult.WebResult == WebResult.DataAvailable)
                return retrieveResult.Data;

            // A failure and an empty body both come back as an empty string.
            return string.Empty;
        }

        [Obsolete]
        private void GetCustomerInfoEvent()
        {
            var result = GetCustomerInfo();
            // Blank results, including failures, raise no event.
            if (string.IsNullOrWhiteSpace(result))
                return;
            CustomerInfoAvailable?.Invoke(this, result);
        }
    }
}
