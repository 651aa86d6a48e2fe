/*
 * Lists the replies the scale can give. Most are grouped by the command they answer: accepted, not
 * executable, invalid parameter, or upper or lower limit exceeded. Weight and identity readings
 * come alongside those groups.
 */
namespace MITEVEX.PaintScale.Mettler.ScaleStrings
{
    public enum ResponseType
    {
        /// <summary>
        /// Both sentinels are negative, so real replies start at 0. As a result,
        /// default(ResponseType) is SerialNumberReceived, not Unknown.
        /// </summary>
        Unknown = -2,
        Closed = -1,
        SerialNumberReceived = 0,
        ScaleModelFound=1,
        /// <summary>
        /// Settled and moving readings get separate values, so a caller can tell them apart.
        /// </summary>
        StableWeightValueReceived = 2,
        DynamicWeightValueReceived = 3,        
        SendStableWeightValueNotExecutable = 4,
        WeightValueOverload = 5,
        WeightValueUnderload = 6,
        ZeroAccepted = 7,
        ZeroNotExecutable = 8,
        ZeroUpperLimitExceeded = 9,
        ZeroLowerLimitExceeded = 10,
        /// <summary>
        /// Unlike the plain Zero group, immediate zeroing splits acceptance into dynamic and
        /// stable.
        /// </summary>
        ZeroImmediatelyDynamicAccepted = 11,
        ZeroImmediatelyStableAccepted = 12,
        ZeroImmediatelyNotExecutable = 13,
        ZeroImmediatelyUpperLimitExceeded = 14,
        ZeroImmediatelyLowerLimitExceeded = 15,
        DisplayAccepted = 16,
        DisplayNotExecutable = 17,
        DisplayInvalidParam = 18,
        DisplayWeightAccepted = 19,
        DisplayWeightNotExecutable = 20,
        KeyCommandAccepted = 21,
        KeyCommandNotExecutable = 22,
        KeyCommandInvalidParam = 23,
        KeyLongPress = 24,
        KeyRelease = 25,
        KeyFunctionStarted = 26,
        TareWeightValueReceived = 27,
        TareNotExecutable = 28,
        TareUpperLimitExceeded = 29,
        TareLowerLimitExceeded = 30,
        SendTareWeightValueReceived = 31,
        SendTareWeightValueNotExecutable = 32,
        SendTareWeightInvalidParam = 33,
        ClearTareValueAccepted = 34,
        ClearTareValueNotExecutable = 35,
        /// <summary>
        /// Immediate tare likewise splits its reading into static and dynamic.
        /// </summary>
        TareImmediatelyStaticWeightValueReceived = 36,
        TareImmediatelyDynamicWeightValueReceived = 37,
        TareImmediatelyNotPreformed = 38,
        TareImmediatelyNotExecutable = 39,
        TareImmediatelyUpperLimitExceeded = 40,
        TareImmediatelyLowerLimitExceeded = 41,
        DisplaySecondaryAccepted = 42,
        DisplaySecondaryNotExecutable = 43,
        DisplaySecondaryInvalidParam = 44,
        /// <summary>
        /// Belongs to no single command group.
        /// </summary>
        ErrorSyntax = 45
    }
}
