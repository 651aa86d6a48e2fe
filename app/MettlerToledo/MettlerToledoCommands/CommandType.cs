/*
 * Lists the commands a caller can request, passed with a string value to HandleMettlerCommands.
 */
namespace MITEVEX.PaintScale.MettlerToledo.MettlerToledoCommands
{
    /// <summary>
    /// Values are numbered implicitly from zero in declaration order, so reordering members changes
    /// their values.
    /// </summary>
    public enum CommandType {
        ResetScale,
        SendStableWeightValue,
        SendWeightValueImmediately,
        SendWeightImmediatelyAndRepeat,
        ZeroScale,
        ZeroImmediately,
        Display,
        DisplaySecondary,
        DisplayWeight,
        KeyExecuteFunction,
        KeyCancelExecuteFunction,
        EnterKeyMode,
        KeyExecuteFunctionSendCode,
        SendWeightAndRepeat,
        Tare,
        SendTareWeightValue,
        ClearTareValue,
        TareImmediately,
        DisplaySecondaryText,
        RequestSerialNumber,
        PresetTareValue,
        ClearDisplay,
        DisplayText,
        EXIT,
        ZeroSetAdvanced,
        ShowZeroCounter,
        SendMessageWithZ,
        StableWeightUpdates,
        ActualNetWeightDisplay,
        IssueTareCommand,
        BoxFlash,
        Beep,
        RequestTareWeight,
        TriggerMotion,
        ClearUpAndDown,
    }
}
