/*
 * Retrieves customer info as a string, with a nullable count. The event-handler registration and
 * CustomerInfoAvailable event are marked Obsolete.
 */
using MITEVEX.PaintScale.Domain;

using System;

namespace MITEVEX.PaintScale.Interfaces
{
    public interface ICustomerInfoRetriever
    {
        [Obsolete]
        void RegisterEventHandler(IMainDisplayHandler mainDisplayHandler);

        [Obsolete]
        event EventHandler<string> CustomerInfoAvailable;

        int? GetCustomerInfoCount();

        string GetCustomerInfo();
    }
}
