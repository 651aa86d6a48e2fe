/*
 * Registration state. Registered is the zero value, so an unassigned status reads as Registered.
 */
namespace MITEVEX.PaintScale.Interfaces
{
    public enum ScaleRegistrationStatus
    {
        Registered,
        NotRegistered,
        ScaleNotConnected,
        Disabled,
        InProgress,
        Failed
    }
}
