/*
 * Lists the commands the program can send to the scale, with Unknown as a value outside the
 * numbered set.
 */
namespace MITEVEX.PaintScale.Mettler.ScaleStrings
{
    public enum CommandType
    {
        /// <summary>
        /// Negative so it never clashes with a real command; default(CommandType) is ResetScale
        /// (0), not Unknown.
        /// </summary>
        Unknown = -1,
        ResetScale = 0,
        SendStableWeightValue = 1,
        SendWeightValueImmediately = 2,
        SendWeightImmediatelyAndRepeat = 3,
        ZeroScale = 4,
        ZeroImmediately = 5,
        Display = 6,
        DisplayWeight = 7,
        KeyExecuteFunction = 8,
        KeyCancelExecuteFunction = 9,
        EnterKeyMode = 10,
        KeyExecuteFunctionSendCode = 11,
        SendWeightAndRepeat = 12,
        Tare = 13,
        ClearTareValue = 14,
        TareImmediately = 15,
        DisplaySecondaryText = 16,
        RequestSerialNumber = 17,
        RequestScaleModel = 18,
        PresetTareValue = 19,
        ClearDisplay = 20,
        DisplayText = 21,
    }
}
