/*
 * Scale command with a publicly settable command string.
 */
namespace MITEVEX.PaintScale.Interfaces
{
    public interface IScaleCommand
    {
        string Command { get; set; }
    }
}
