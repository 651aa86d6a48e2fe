/*
 * Values run from -2 to 3; an unset FilterBy reads as Queued, value 0.
 */
namespace MITEVEX.PaintScale.UserInterface
{
	public enum FilterBy
	{
		Current = -2,
		Unknown =-1,
		Queued,
		User,
		OrderNo,
		CustomerInfo
	}
}
