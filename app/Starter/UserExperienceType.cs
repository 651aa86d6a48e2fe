/*
 * Lists two user experience types: ScaleUI and ScaleScreen.
 */
namespace MITEVEX.PaintScale.Starter
{
    public enum UserExperienceType
    {
        ScaleUI,

        ScaleScreen
    }
}
