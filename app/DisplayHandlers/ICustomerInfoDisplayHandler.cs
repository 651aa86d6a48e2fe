/*
 * Raises the selected customer info as a string.
 */
using System;
using MITEVEX.PaintScale.Domain;

namespace MITEVEX.PaintScale.DisplayHandlers
{
    public interface ICustomerInfoDisplayHandler
    {
        event EventHandler<string> CustomerInfoSelected;
    }
}
