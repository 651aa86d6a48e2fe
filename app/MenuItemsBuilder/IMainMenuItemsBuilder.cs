/*
 * Raises the main menu's items as a linked list once they are available.
 */
using System;
using System.Collections.Generic;
using MITEVEX.PaintScale.Domain;

namespace MITEVEX.PaintScale.MenuItemsBuilder
{
    public interface IMainMenuItemsBuilder
    {
        event EventHandler<LinkedList<IMenuItem>> MenuItemsAvailable;
    }
}
