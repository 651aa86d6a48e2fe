/*
 * Turns a batch-retrieval result into the main selection menu and publishes it through
 * MenuItemsAvailable. The handler subscribed in the constructor parses the batch JSON, stores
 * every parsed batch in the application cache, drops batches whose ids are in the
 * completed-batches queue, and wraps the rest with command entries. Filter entries for users,
 * order numbers and customers appear only when their retriever reports more than one. Manual Mode
 * and Refresh entries bracket the list at both ends. The menu is rebuilt from scratch on every
 * event.
 */
using MITEVEX.PaintScale.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using MITEVEX.PaintScale.Domain;
using MITEVEX.PaintScale.Interfaces;

using MITEVEX.PaintScale.WebAdapters;

namespace MITEVEX.PaintScale.MenuItemsBuilder
{
    public class MainMenuItemsBuilder : IMainMenuItemsBuilder
    {
        private readonly ICompletedBatchesQueue _batchesQueue;
        private readonly IJsonSerializerAdapter _jsonSerializer;
        private readonly ILogger _logger;
        private readonly IOrderNumberRetriever _orderNumberRetriever;
        private readonly IUserRetriever _userRetriever;
        private readonly ICustomerInfoRetriever _customerInfoRetriever;
        private readonly IApplicationCache _applicationCache;

        /// <summary>
        /// Holds the latest menu. It is replaced on each result, and this same instance is handed
        /// to subscribers.
        /// </summary>
        private LinkedList<IMenuItem> _menuItems;

        public MainMenuItemsBuilder(IBatchRetriever batchRetriever,
            ICompletedBatchesQueue batchesQueue,
            IJsonSerializerAdapter jsonSerializer,
            ILogger logger, 
            IOrderNumberRetriever orderNumberRetriever,
            IUserRetriever userRetriever,
            ICustomerInfoRetriever customerInfoRetriever,
            IApplicationCache applicationCache)
        {
            _batchesQueue = batchesQueue;
            _jsonSerializer = jsonSerializer;
            _logger = logger;
            _orderNumberRetriever = orderNumberRetriever;
            _userRetriever = userRetriever;
            _customerInfoRetriever = customerInfoRetriever;
            _applicationCache = applicationCache;

            // The retriever is not stored. This subscription is the only link to it, so a menu is
            // built only when it raises results.
            batchRetriever.GetBatchesResultsAvailable += OnGetBatchesResultsAvailable;
        }

        public event EventHandler<LinkedList<IMenuItem>> MenuItemsAvailable;

        private void OnGetBatchesResultsAvailable(object sender, BatchDataAvailableEventArgs batchDataAvailableEventArgs)
        {
            _logger.WriteLine("Received batches");
            _logger.WriteLine("Batch Data=" + batchDataAvailableEventArgs.BatchData);

            // A blank reply to a subset request yields a single NoBatchFound for that subset and
            // leaves the cache untouched. A blank reply to a full request falls through: it parses
            // to an empty array, empties the cache and also ends as NoBatchFound.
            if (string.IsNullOrWhiteSpace(batchDataAvailableEventArgs.BatchData) &&
                batchDataAvailableEventArgs.BatchRequestWasForSubset)
            {
                _menuItems = new LinkedList<IMenuItem>(new[] {new NoBatchFound(batchDataAvailableEventArgs.BatchesForWho)});
            }
            else
            {
                var batches = ParseBatches(batchDataAvailableEventArgs.BatchData).ToList();
                // The cache gets every parsed batch, including those still in the queue; only the
                // menu is filtered.
                _applicationCache.Batches = batches.ToList();

                _menuItems = BatchToMenuItems(batches.ToArray(), batchDataAvailableEventArgs.BatchesForWho);
            }

            // Each AddFirst goes ahead of the earlier ones. With every filter active, the head
            // order is Refresh, Manual Mode, Customer, Order Number, User, then the batches, then
            // Manual Mode and Refresh at the tail. A null count or a count of one skips that
            // entry.
            var userCount = _userRetriever.GetUserCount();
            if (userCount.HasValue && userCount.Value > 1)
            {
                AddUserSelectionCommandsToList(_menuItems, batchDataAvailableEventArgs.BatchesForUser);
            }

            var ordernumberCount = _orderNumberRetriever.OrderNumbersCount();
            if (ordernumberCount.HasValue && ordernumberCount.Value > 1)
            {
                AddOrderNumberCommandsToList(_menuItems);
            }

            var customerInfoCount = _customerInfoRetriever.GetCustomerInfoCount();
            if (customerInfoCount.HasValue && customerInfoCount.Value > 1)
            {
                AddCustomerInfoCommandsToList(_menuItems);
            }

            AddManualModeCommandsToList(_menuItems);
            AddRefreshCommandsToList(_menuItems);

            MenuItemsAvailable?.Invoke(this, _menuItems);
        }

        private void AddOrderNumberCommandsToList(LinkedList<IMenuItem> menuItems)
        {
            menuItems.AddFirst(new OrderNumberSelection(Resources.MainMenuAllOrderNumbers));
        }

        private void AddCustomerInfoCommandsToList(LinkedList<IMenuItem> menuItems)
        {
            menuItems.AddFirst(new CustomerInfoSelection(Resources.MainMenuAllCustomerInfo));
        }

        private void AddRefreshCommandsToList(LinkedList<IMenuItem> filteredList)
        {
            filteredList.AddFirst(new RefreshBatch());
            filteredList.AddLast(new RefreshBatch());
        }

        private void AddManualModeCommandsToList(LinkedList<IMenuItem> filteredList)
        {
            filteredList.AddFirst(new ManualMode());
            filteredList.AddLast(new ManualMode());
        }

        /// <summary>
        /// The entry is labelled with the user the batches were for, or with the all-users caption
        /// when that is null or empty.
        /// </summary>
        private void AddUserSelectionCommandsToList(LinkedList<IMenuItem> filteredList, string batchDataForUser)
        {
            var batchesForUser = "";
            if (string.IsNullOrEmpty(batchDataForUser))
            {
                batchesForUser = Resources.MainMenuAllUsers;
            }
            else
            {
                batchesForUser = batchDataForUser;
            }
            filteredList.AddFirst(new UserSelection(batchesForUser));
        }

        /// <summary>
        /// The ids are copied into an array, so the queue is read once per call. The Where stays
        /// lazy and runs when the linked list is built, comparing each batch against every
        /// in-process id.
        /// </summary>
        private IEnumerable<Batch> ExcludeInProcessBatches(IEnumerable<Batch> currentBatches)
        {
            var inProcessBatchIds = _batchesQueue.Batches.ToList().Select(b => b.Id).ToArray();

            return currentBatches
                .Where(b => inProcessBatchIds.All(ip => ip != b.Id));
        }

        private LinkedList<IMenuItem> BatchToMenuItems(Batch[] batches, string batchDataForUser)
        {
            // If batches exist but all of them are in the queue, the result is an empty list
            // rather than NoBatchFound.
            if (batches.Any())
            {
                return new LinkedList<IMenuItem>(
                    ExcludeInProcessBatches(batches)
                    );
            }

            return new LinkedList<IMenuItem>(new[] { new NoBatchFound(batchDataForUser) });            
        }

        /// <summary>
        /// Blank or whitespace data returns an empty array without calling the deserializer.
        /// </summary>
        private IEnumerable<Batch> ParseBatches(string batchData)
        {
            if (string.IsNullOrWhiteSpace(batchData))
            {
                return new Batch[] { };
            }

            _logger.WriteLine("before deserialize batches");
            return _jsonSerializer.DeserializeBatches(batchData);
        }
    }
}
