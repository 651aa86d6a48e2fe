/*
 * Recalculation outcome. Completed is the zero value, so an unassigned status reads as Completed.
 */
namespace MITEVEX.PaintScale.Interfaces
{
    public enum RecalculationStatus
    {
        Completed,
        Cancelled,
        Unknown
    }
}
