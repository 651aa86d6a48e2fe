/*
 * Raises a linked list of customer-info menu items once they are available.
 */
using System;
using System.Collections.Generic;
using MITEVEX.PaintScale.Domain;

namespace MITEVEX.PaintScale.MenuItemsBuilder
{
    public interface ICustomerInfoMenuItemsBuilder
    {
        event EventHandler<LinkedList<IMenuItem>> CustomerInfoMenuItemsAvailable;
    }
}
