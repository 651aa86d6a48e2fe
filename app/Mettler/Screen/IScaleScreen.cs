/*
 * Contract for one scale screen: its main and secondary text, whether it shows weight, and
 * optional mapping of key presses to user commands.
 */
using static MITEVEX.PaintScale.Mettler.ScaleStrings.KeyPress;
using MITEVEX.PaintScale.UserInterface;

namespace MITEVEX.PaintScale.Mettler.Screen
{
    public interface IScaleScreen
    {
        string DisplayScreen { get; }

        string DisplaySecondaryScreen { get; }

        bool IsWeightScreen { get; }

        bool HandlesKeyPress { get; }

        IUserCommand HandleKeyPress(ScaleKeyPress keyPress);
    }
}
