/*
 * Confirmation answer with a third Unknown value. Yes is the zero value, so an unassigned Confirm
 * reads as Yes, not Unknown.
 */
namespace MITEVEX.PaintScale.Interfaces
{
    public enum Confirm
    {
        Yes,
        No,
        Unknown
    }
}
