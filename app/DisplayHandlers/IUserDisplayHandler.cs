/*
 * Raises the selected user as a string.
 */
using System;
using MITEVEX.PaintScale.Domain;

namespace MITEVEX.PaintScale.DisplayHandlers
{
    public interface IUserDisplayHandler
    {
        event EventHandler<string> UserSelected;
    }
}
