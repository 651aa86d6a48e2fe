/*
 * Drives the scale's main display menu. Menu items are held in a linked list, and selections are
 * handled either as a given item or as if an item were selected. Events signal switching to user,
 * order number or customer info selection, unregistering, waking, and choosing a batch. The
 * StartDisplayFor methods open the display for one user, order number or customer info.
 */
using MITEVEX.PaintScale.Domain;

using System;
using System.Collections.Generic;

namespace MITEVEX.PaintScale.Interfaces
{
    public interface IMainDisplayHandler
    {
        event Action EnterUserSelectionMode;

        event Action EnterOrderNumberSelectionMode;

        event Action EnterCustomerInfoSelectionMode;

        event Action UnRegisterScale;

        event Action ScaleWakesUp;

        event EventHandler<Batch> BatchSelected;

        LinkedList<IMenuItem> MenuItems { get; }

        void SignalCommandFinishedProcessing();

        void Start();

        void StartDisplayForUser(string user);

        void StartDisplayForOrderNumber(string orderNumber);

        void StartDisplayForCustomerInfo(string customerInfo);

        void HandleMenuItemSelected(IMenuItem menuItem);

        void ActLikeMenuItemSelected();
    }
}
