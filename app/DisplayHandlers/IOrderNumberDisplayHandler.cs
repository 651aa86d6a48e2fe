/*
 * Raises the selected order number as a string.
 */
using System;
using MITEVEX.PaintScale.Domain;

namespace MITEVEX.PaintScale.DisplayHandlers
{
    public interface IOrderNumberDisplayHandler
    {
        event EventHandler<string> OrderNumberSelected;
    }
}
