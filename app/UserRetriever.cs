/*
 * Fetches the user list and user count from the scale-services API through IDataRetriever, and
 * returns null or an empty string when a call fails. RegisterEventHandler ties user selection on
 * the main display to the obsolete UsersAvailable event, which is raised only when the fetched
 * list is not blank.
 */
using System;
using MITEVEX.PaintScale.API;
using MITEVEX.PaintScale.Interfaces;

namespace MITEVEX.PaintScale
{
    public class UserRetriever : IUserRetriever
    {
        private readonly IDataRetriever
            _dataRetriever;

        public UserRetriever(IDataRetriever
            dataRetriever)
        {
            _dataRetriever = dataRetriever;
        }

        public void RegisterEventHandler(IMainDisplayHandler mainDisplayHandler)
        {
            mainDisplayHandler.EnterUserSelectionMode += GetUserEvent;
        }

        [Obsolete]
        public event EventHandler<string> UsersAvailable;

        public int? GetUserCount()
        {
            var userCountResult = _dataRetriever.Retrieve("/api/scaleservices/getusercount");
            if (userCountResult.WebResult != WebResult.DataAvailable)
            {
                return null;
            }

            // A successful call whose text does not parse as an integer also gives null, so a
            // missing count and a bad one look the same.
            return int.TryParse(userCountResult.Data, out var count) ? count : (int?)null;
        }

        public string GetUsers()
        {
            var usersResult = _dataRetriever.Retrieve("/api/scaleservices/getusers");

            return usersResult.WebResult == WebResult.DataAvailable ? usersResult.Data : string.Empty;
        }

        [Obsolete]
        private void GetUserEvent()
        {
            var users = GetUsers();
            if (string.IsNullOrWhiteSpace(users))
            {
                return;
            }

            UsersAvailable?.Invoke(this, users);
        }
    }
}
