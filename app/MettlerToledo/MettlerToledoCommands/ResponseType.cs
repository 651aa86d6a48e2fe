/*
 * Lists every outcome FromString can produce, including Unknown for unrecognized replies and
 * Closed for the literal closed reply.
 */
namespace MITEVEX.PaintScale.MettlerToledo.MettlerToledoCommands {
    public enum ResponseType {
        /// <summary>
        /// Only the two negative values are explicit; later members are numbered implicitly from
        /// zero in declaration order, so inserting or reordering one renumbers everything after it
        /// wherever the number is stored or compared.
        /// </summary>
        Unknown = -2,
        Closed = -1,
        SerialNumberReceived,
        StableWeightValueReceived,
        DynamicWeightValueReceived,
        SendStableWeightValueNotExecutable,
        WeightValueOverload,
        WeightValueUnderload,
        ZeroAccepted,
        ZeroNotExecutable,
        ZeroUpperLimitExceeded,
        ZeroLowerLimitExceeded,
        ZeroImmediatelyDynamicAccepted,
        ZeroImmediatelyStableAccepted,
        ZeroImmediatelyNotExecutable,
        ZeroImmediatelyUpperLimitExceeded,
        ZeroImmediatelyLowerLimitExceeded,
        DisplayAccepted,
        DisplayNotExecutable,
        DisplayInvalidParam,
        DisplayWeightAccepted,
        DisplayWeightNotExecutable,
        KeyCommandAccepted,
        KeyCommandNotExecutable,
        KeyCommandInvalidParam,
        /// <summary>
        /// Only KeyLongPress and KeyRelease come back as MettlerToledoKeyPress objects with a
        /// parsed key.
        /// </summary>
        KeyLongPress,
        KeyRelease,
        KeyFunctionStarted,
        TareWeightValueReceived,
        TareNotExecutable,
        TareUpperLimitExceeded,
        TareLowerLimitExceeded,
        SendTareWeightValueReceived,
        SendTareWeightValueNotExecutable,
        SendTareWeightInvalidParam,
        ClearTareValueAccepted,
        ClearTareValueNotExecutable,
        TareImmediatelyStaticWeightValueReceived,
        TareImmediatelyDynamicWeightValueReceived,
        TareImmediatelyNotPreformed,
        TareImmediatelyNotExecutable,
        TareImmediatelyUpperLimitExceeded,
        TareImmediatelyLowerLimitExceeded,
        DisplaySecondaryAccepted,
        DisplaySecondaryNotExecutable,
        DisplaySecondaryInvalidParam
    }
}
