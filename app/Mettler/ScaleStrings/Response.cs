/*
 * Parses one reply line from the scale into a typed Response. The line is split into an
 * identifier, a status and parameters. FromString switches on the identifier and then on the
 * status, building a plain Response, a WeightValue with a parsed decimal and unit, an Error, or a
 * KeyPress with the decoded key. Any identifier or status with no case falls through to Unknown.
 * Subclass constructors check their parameter counts and throw InvalidDataException, so a
 * malformed weight or key line makes FromString throw instead of returning Unknown.
 */
using System;
using System.IO;
using System.Linq;

namespace MITEVEX.PaintScale.Mettler.ScaleStrings
{
    /// <summary>
    /// Base reply type. Type names the case that matched, and the runtime subclass shows which
    /// extra payload is available.
    /// </summary>
    public class Response
    {
        public Response(ResponseType type, string[] parameters = null)
        {
            Type = type;
            // Params is never null, so callers can join it or check its length without a null
            // test.
            Params = parameters ?? new string[0];
        }

        public ResponseType Type { get; }

        public string[] Params { get; }

        public static Response FromString(string response)
        {
            // For example, "S S 12.34 g" gives Id S, Status S and Params [12.34, g].
            var tokens = MettlerToledoResponseTokens.FromString(response);
            switch (tokens.Id)
            {
                // Matches only a line whose first token is Closed. The device loop also creates
                // Closed directly when a write fails.
                case "Closed":
                    return new Response(ResponseType.Closed);
                case "I4":
                    // An Id-only line has Status equal to the empty string, so Equals is safe and
                    // the result is Unknown.
                    if (tokens.Status.Equals("A") == false) return Unknown();
                    return new Response(ResponseType.SerialNumberReceived, tokens.Params);
                case "I2":
                    if (tokens.Status.Equals("A") == false) return Unknown();
                    return new Response(ResponseType.ScaleModelFound, tokens.Params);
                case "S":
                    switch (tokens.Status)
                    {
                        case "S":
                            // WeightValue throws InvalidDataException if the value or unit is
                            // missing, and decimal.Parse throws FormatException for text that is
                            // not a number.
                            return new WeightValue(ResponseType.StableWeightValueReceived, tokens.Params);
                        case "D":
                            return new WeightValue(ResponseType.DynamicWeightValueReceived, tokens.Params);
                        case "I":
                            // The Error replies here carry no parameters, even if the line had
                            // some.
                            return new Error(ResponseType.SendStableWeightValueNotExecutable);
                        case "+":
                            return new Error(ResponseType.WeightValueOverload);
                        case "-":
                            return new Error(ResponseType.WeightValueUnderload);
                    }
                    // An unmatched status breaks out to the Unknown return at the end.
                    break;
                case "Z":
                    switch (tokens.Status)
                    {
                        case "A":
                            return new Response(ResponseType.ZeroAccepted);
                        case "I":
                            return new Response(ResponseType.ZeroNotExecutable);
                        case "+":
                            return new Error(ResponseType.ZeroUpperLimitExceeded);
                        case "-":
                            return new Error(ResponseType.ZeroLowerLimitExceeded);
                    }
                    break;
                case "ZI":
                    switch (tokens.Status)
                    {
                        case "D":
                            // For ZI, D and S select accepted variants with no weight payload,
                            // while for S, T and TI those letters produce WeightValue objects.
                            return new Response(ResponseType.ZeroImmediatelyDynamicAccepted);
                        case "S":
                            return new Response(ResponseType.ZeroImmediatelyStableAccepted);
                        case "I":
                            return new Error(ResponseType.ZeroImmediatelyNotExecutable);
                        case "+":
                            return new Error(ResponseType.ZeroImmediatelyUpperLimitExceeded);
                        case "-":
                            return new Error(ResponseType.ZeroImmediatelyLowerLimitExceeded);
                    }
                    break;
                case "D":
                    switch (tokens.Status)
                    {
                        case "A":
                            return new Response(ResponseType.DisplayAccepted);
                        case "I":
                            return new Error(ResponseType.DisplayNotExecutable);
                        case "L":
                            return new Error(ResponseType.DisplayInvalidParam);
                    }
                    break;
                case "D2":
                    switch (tokens.Status)
                    {
                        case "A":
                            return new Response(ResponseType.DisplaySecondaryAccepted);
                        case "I":
                            return new Error(ResponseType.DisplaySecondaryNotExecutable);
                        case "L":
                            return new Error(ResponseType.DisplaySecondaryInvalidParam);
                    }
                    break;
                case "DW":
                    switch (tokens.Status)
                    {
                        case "A":
                            return new Response(ResponseType.DisplayWeightAccepted);
                        case "I":
                            return new Error(ResponseType.DisplayWeightNotExecutable);
                    }
                    break;
                case "K":
                    switch (tokens.Status)
                    {
                        case "C":
                            // KeyPress throws InvalidDataException if no key number follows the
                            // status.
                            return new KeyPress(ResponseType.KeyRelease, tokens.Params);
                        case "R":
                            return new KeyPress(ResponseType.KeyLongPress, tokens.Params);
                        case "A":
                            return new Response(ResponseType.KeyCommandAccepted, tokens.Params);
                        case "B":
                            return new Response(ResponseType.KeyFunctionStarted, tokens.Params);
                        case "I":
                            return new Error(ResponseType.KeyCommandNotExecutable, tokens.Params);
                        case "L":
                            return new Error(ResponseType.KeyCommandInvalidParam, tokens.Params);
                    }
                    break;
                case "T":

                    switch (tokens.Status)
                    {
                        case "S":
                            // A tare reply with status S is parsed as a weight, so it needs value
                            // and unit parameters.
                            return new WeightValue(ResponseType.TareWeightValueReceived, tokens.Params);
                        case "I":
                            return new Error(ResponseType.TareNotExecutable);
                        case "+":
                            return new Error(ResponseType.TareUpperLimitExceeded);
                        case "-":
                            return new Error(ResponseType.TareLowerLimitExceeded);
                    }
                    break;
                case "TA":
                    switch (tokens.Status)
                    {
                        case "A":
                            // TA acceptance is also parsed as a weight, so an A line without value
                            // and unit throws.
                            return new WeightValue(ResponseType.SendTareWeightValueReceived, tokens.Params);
                        case "I":
                            return new Error(ResponseType.SendTareWeightValueNotExecutable);
                        case "L":
                            return new Error(ResponseType.SendTareWeightInvalidParam);
                    }
                    break;
                case "TAC":
                    switch (tokens.Status)
                    {
                        case "A":
                            return new Response(ResponseType.ClearTareValueAccepted);
                        case "I":
                            return new Response(ResponseType.ClearTareValueNotExecutable);
                    }
                    break;
                case "TI":
                    switch (tokens.Status)
                    {
                        case "S":
                            return new WeightValue(ResponseType.TareImmediatelyStaticWeightValueReceived, tokens.Params);
                        case "D":
                            return new WeightValue(ResponseType.TareImmediatelyDynamicWeightValueReceived, tokens.Params);
                        case "I":
                            return new Error(ResponseType.TareImmediatelyNotPreformed);
                        case "L":
                            return new Error(ResponseType.TareImmediatelyNotExecutable);
                        case "+":
                            return new Error(ResponseType.TareImmediatelyUpperLimitExceeded);
                        case "-":
                            return new Error(ResponseType.TareImmediatelyLowerLimitExceeded);
                    }
                    break;
            }

            return Unknown();
        }

        /// <summary>
        /// Each call creates a new Unknown response with empty Params.
        /// </summary>
        public static Response Unknown()
        {
            return new Response(ResponseType.Unknown);
        }

        /// <summary>
        /// Splits a raw line into Id, Status and Params. Missing parts keep their empty defaults,
        /// never null.
        /// </summary>
        public class MettlerToledoResponseTokens
        {
            public static MettlerToledoResponseTokens FromString(string response)
            {
                // Quotes are removed before splitting on spaces, so a quoted text with spaces
                // becomes several parameters. For example, I2 A "X Y" gives Params [X, Y].
                var bits = response.Replace("\"", string.Empty).Split(' ').Where(
                    part => !string.IsNullOrWhiteSpace(part)).Select(part => part.Trim()).ToArray();

                var returnTokens = new MettlerToledoResponseTokens();
                if (bits.Length >= 1) returnTokens.Id = bits[0];
                if (bits.Length >= 2) returnTokens.Status = bits[1];
                // For four tokens, Params holds tokens two and three; with two or fewer tokens it
                // stays empty.
                if (bits.Length > 2) returnTokens.Params = bits.Skip(2).Take(bits.Length - 2).ToArray();
                return returnTokens;
            }

            public string Id { get; set; } = string.Empty;

            public string Status { get; set; } = string.Empty;

            public string[] Params { get; set; } = new string[0];
        }
    }

    public class WeightValue : Response
    {
        public WeightValue(ResponseType type, string[] parameters)
            : base(type, parameters)
        {
            if (parameters.Length < 2)
                throw new InvalidDataException("Response parameters do not contain weight data.");
            // Invariant culture means a dot is the decimal separator whatever the machine's
            // locale: "12.34" parses to 12.34. The second parameter is kept as unit text.
            Value = decimal.Parse(parameters[0], System.Globalization.CultureInfo.InvariantCulture);
            Unit = parameters[1];
        }

        public decimal Value { get; }
        public string Unit { get; }
    }

    public class Error : Response
    {
        public Error(ResponseType type, string[] parameters = null) : base(type, parameters)
        {
        }
    }

    public class KeyPress : Response
    {
        /// <summary>
        /// Enter and Escape share their values with UpperLeft and UpperRight, so which name
        /// ToString prints for those values is not fixed.
        /// </summary>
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
            UpperLeft = Enter,
            UpperRight = Escape
        }

        public KeyPress(ResponseType type, string[] parameters) : base(type, parameters)
        {
            if (parameters.Length < 1) throw new InvalidDataException("Response parameters do not contain key press data.");
            Key = KeyPressFromString(parameters[0]);
            // True only for KeyLongPress; a KeyRelease gives false.
            IsLongPress = type == ResponseType.KeyLongPress;
        }

        public ScaleKeyPress Key { get; }

        public bool IsLongPress { get; }

        /// <summary>
        /// Both 7 and 8 map to OnOff, and any other text maps to None instead of throwing.
        /// </summary>
        private static ScaleKeyPress KeyPressFromString(string value)
        {
            switch (value)
            {
                case "1":
                    return ScaleKeyPress.Enter;
                case "2":
                    return ScaleKeyPress.Escape;
                case "3":
                    return ScaleKeyPress.DownArrow;
                case "4":
                    return ScaleKeyPress.UpArrow;
                case "5":
                    return ScaleKeyPress.Menu;
                case "6":
                    return ScaleKeyPress.Factor;
                case "7":
                    return ScaleKeyPress.OnOff;
                case "8":
                    return ScaleKeyPress.OnOff;
            }
            return ScaleKeyPress.None;
        }
    }
}
