/*
 * Retrieves order numbers as a string, with a nullable count. The event-handler registration and
 * OrderNumbersAvailable event are marked Obsolete.
 */
using MITEVEX.PaintScale.Domain;

using System;

namespace MITEVEX.PaintScale.Interfaces
{
    public interface IOrderNumberRetriever
    {
        [Obsolete]
        void RegisterEventHandler(IMainDisplayHandler mainDisplayHandler);

        [Obsolete]
        event EventHandler<string> OrderNumbersAvailable;

        int? OrderNumbersCount();

        string OrderNumbers();
    }
}
