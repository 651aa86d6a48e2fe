/*
 * A stop flag shared between the code that starts a long-running action and the action itself:
 * the action runs while Continue holds.
 */
namespace MITEVEX.PaintScale.Common
{
    public class CancellationToken
    {
        public bool Continue { get; set; }
    }
}
