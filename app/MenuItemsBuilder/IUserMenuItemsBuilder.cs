/*
 * Raises a linked list of user menu items once they are available.
 */
using System;
using System.Collections.Generic;
using MITEVEX.PaintScale.Domain;

namespace MITEVEX.PaintScale.MenuItemsBuilder
{
    public interface IUserMenuItemsBuilder
    {
        event EventHandler<LinkedList<IMenuItem>> UserMenuItemsAvailable;
    }
}
