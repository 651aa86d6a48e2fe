/*
 * Scale keys. None is the zero value, so an unassigned key press reads as None. The legacy
 * terminal's keys (MettlerToledoKeyPress: 1 Next, 2 Previous, 3 Transfer, 4 Start, 5 Clear,
 * 6 Zero, 7 and 8 Tare) carry the other names the flow waits for: Next and Previous move down and
 * up, Start confirms, Clear cancels and Transfer opens the menu.
 */
namespace MITEVEX.PaintScale.Interfaces
{
    public enum ScaleKeyPress
    {
        None,
        Enter,
        Escape,
        DownArrow,
        UpArrow,
        Menu,
        Factor,
        OnOff,
        Transfer,
        Zero,
        Tare,
        Next = DownArrow,
        Previous = UpArrow,
        Start = Enter,
        Continue = Enter,
        Select = Enter,
        KeyboardSelect = Enter,
        Yes = Enter,
        ConfirmRecalc = Enter,
        F5 = Enter,
        Clear = Escape,
        No = Escape,
        Abort = Escape,
        CancelRecalc = Escape,
        Cancel = Escape,
        Print = Transfer,
        MainDisplayMenu = Transfer
    }
}
