namespace MITEVEX.PaintScale.Sartorius
{
    /// <summary>
    /// Names scale operations; only those with an entry in SartoriusCommands.Formats can be built into
    /// command strings.
    /// </summary>
    public enum SartoriusCommandType
    {
        Reset,
        SendStableWeightValue,
        SendWeightValueImmediately,
        ZeroScale,
        ZeroImmediately,
        ClearTare,
        Tare,
        PresetTareValue,
        PresetTareZero,
        SendTareWeightValue,
        ClearTareValue,
        TareImmediately,
        GetSerialNumber,
        ClearDisplay,
        DisplayText
    }
}
