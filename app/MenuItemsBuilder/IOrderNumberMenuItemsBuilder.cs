/*
 * Raises a linked list of order-number menu items once they are available.
 */
using System;
using System.Collections.Generic;
using MITEVEX.PaintScale.Domain;

namespace MITEVEX.PaintScale.MenuItemsBuilder
{
    public interface IOrderNumberMenuItemsBuilder
    {
        event EventHandler<LinkedList<IMenuItem>> OrderNumberMenuItemsAvailable;
    }
}
