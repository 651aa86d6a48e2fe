/*
 * Scale keys. None is the zero value, so an unassigned key press reads as None.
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
        Next,
        Previous,
        Transfer,
        Start,
        Clear,
        Zero,
        Tare,
        Continue,
        Select,
        KeyboardSelect,
        Yes,
        No,
        Print,
        MainDisplayMenu,
        F5,
        Abort,
        ConfirmRecalc,
        CancelRecalc,
        Cancel
    }
}
