/*
 * Statuses shared by read and post results; only posts set DataAccepted.
 */
namespace MITEVEX.PaintScale.API
{
    public enum WebResult
    {
        NoDataAvailable,
        Unauthorized,
        DataAvailable,
        DataAccepted,
        BadRequest
    }
}
