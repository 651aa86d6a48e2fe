/*
 * An entry of the scale's menu: what the display shows for it.
 */
namespace MITEVEX.PaintScale.Domain
{
    public interface IMenuItem
    {
        string DisplayName { get; set; }
    }
}
