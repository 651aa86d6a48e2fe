/*
 * Builds the user-selection menu from user JSON: one entry per user name with its open-batch
 * count. An all-users entry carrying the total goes first, and the list is raised through
 * UserMenuItemsAvailable.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MITEVEX.PaintScale.Domain;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.WebAdapters;

namespace MITEVEX.PaintScale.MenuItemsBuilder
{
    public class UserMenuItemsBuilder : IUserMenuItemsBuilder
    {
        private readonly IUserRetriever _userRetriever;
        private readonly IJsonSerializerAdapter _jsonSerializerAdapter;

        public event EventHandler<LinkedList<IMenuItem>> UserMenuItemsAvailable;

        /// <summary>
        /// The latest per-user items, replaced on each event. The published list is a copy of them
        /// with the all-users entry added.
        /// </summary>
        private List<IMenuItem> userMenuItems = new List<IMenuItem>();

        public UserMenuItemsBuilder(IUserRetriever userRetriever, IJsonSerializerAdapter jsonSerializerAdapter)
        {
            _userRetriever = userRetriever;
            _jsonSerializerAdapter = jsonSerializerAdapter;
            _userRetriever.UsersAvailable += OnUsersAvailable;
        }

        private void OnUsersAvailable(object sender, string jsonUserData)
        {
            var userBatchCounts = _jsonSerializerAdapter.DeserializeUsers(jsonUserData).ToList();
            userMenuItems = userBatchCounts.Select(MapUserBatchCountToMenuItem()).ToList();

            var returningUserMenuItems = new LinkedList<IMenuItem>(userMenuItems);
            var allBatchCount = userBatchCounts.Select(b => b.OpenBatchCount).Sum();
            // The all-users entry goes ahead of the users; for example, 2 and 0 open batches give
            // a total of 2.
            returningUserMenuItems.AddFirst(new AllUsers(allBatchCount));

            UserMenuItemsAvailable?.Invoke(this, returningUserMenuItems);
        }

        private static Func<UserNameWithOpenBatchCount, IMenuItem> MapUserBatchCountToMenuItem()
        {
            // A user with 0 open batches still gets an entry, shown as "name (0)". UserName holds
            // the plain name.
            return u => new UserBatchCount
            {
                DisplayName = $"{u.Name} ({u.OpenBatchCount})",
                UserName = u.Name
            };
        }
    }
}
