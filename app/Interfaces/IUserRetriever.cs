/*
 * Retrieves users as a string, with a nullable count. The event-handler registration and
 * UsersAvailable event are marked Obsolete.
 */
using MITEVEX.PaintScale.Domain;

using System;

namespace MITEVEX.PaintScale.Interfaces
{
    public interface IUserRetriever
    {
        [Obsolete]
        void RegisterEventHandler(IMainDisplayHandler mainDisplayHandler);

        [Obsolete]
        event EventHandler<string> UsersAvailable;

        int? GetUserCount();

        string GetUsers();
    }
}
