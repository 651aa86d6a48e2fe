/*
 * Turns one text reply from the scale into a typed response object. FromString first has the
 * nested token class split the reply into an id, a status and parameters, then picks a result by
 * that id and status pair. Weight replies become MettlerToledoWeightValue, key events become
 * MettlerToledoKeyPress, failures mostly become MettlerToledoError, and other acknowledgements
 * become a plain MettlerToledoResponse. A pair that is not listed yields a response of type
 * Unknown instead of an exception. Results are fixed once built, and no state is shared between
 * calls.
 */
using System;
using System.Linq;

namespace MITEVEX.PaintScale.MettlerToledo.MettlerToledoCommands
{
    public class MettlerToledoResponse
    {
        /// <summary>
        /// Fixed at construction; callers branch on it and cast to the subclasses to reach a parsed
        /// weight or key.
        /// </summary>
        public ResponseType Type { get; }
        /// <summary>
        /// Never null, because the constructor swaps a null argument for an empty array; holds
        /// every token after the id and status, e.g. ["12.34", "g"] for a weight reply.
        /// </summary>
        public string[] Params { get; }

        public MettlerToledoResponse(ResponseType type, string[] parameters = null)
        {
            Type = type;
            Params = parameters ?? new string[0];
        }



        /// <summary>
        /// A null reply throws a NullReferenceException inside the tokenizer. Matching is exact and
        /// case-sensitive, so status "s" does not match "S". An unlisted pair returns Unknown, but
        /// the weight and key-press constructors throw InvalidDataException, and double.Parse
        /// throws FormatException, straight out of this method when a listed reply has too few or
        /// malformed parameters.
        /// </summary>
        public static MettlerToledoResponse FromString(string response)
        {
            var tokens = MettlerToledoResponseTokens.FromString(response);
            switch (tokens.Id)
            {
                case "Closed":  // response is literally the string, "Closed"
                    return new MettlerToledoResponse(ResponseType.Closed);

                // Only status "A" counts as a serial number reply; its parameters pass through as
                // raw strings.
                case "I4":
                    if (!tokens.Status.Equals("A"))
                        return Unknown();
                    return new MettlerToledoResponse(ResponseType.SerialNumberReceived, tokens.Params);

                // Example: "S S 12.34 g" splits into id "S", status "S" and params ["12.34", "g"],
                // and becomes a stable weight of 12.34 in "g"; "S +" carries no weight and maps to
                // the overload error.
                case "S":
                    switch (tokens.Status)
                    {
                        case "S":
                            return new MettlerToledoWeightValue(ResponseType.StableWeightValueReceived, tokens.Params);
                        case "D":
                            return new MettlerToledoWeightValue(ResponseType.DynamicWeightValueReceived, tokens.Params);
                        case "I":
                            return new MettlerToledoError(ResponseType.SendStableWeightValueNotExecutable);
                        case "+":
                            return new MettlerToledoError(ResponseType.WeightValueOverload);
                        case "-":
                            return new MettlerToledoError(ResponseType.WeightValueUnderload);
                    }
                    // Reached when the id matches but the status does not, e.g. "S X".
                    return Unknown();

                case "Z":
                    switch (tokens.Status)
                    {
                        case "A":
                            return new MettlerToledoResponse(ResponseType.ZeroAccepted);
                        case "I":
                            return new MettlerToledoResponse(ResponseType.ZeroNotExecutable);
                        case "+":
                            return new MettlerToledoError(ResponseType.ZeroUpperLimitExceeded);
                        case "-":
                            return new MettlerToledoError(ResponseType.ZeroLowerLimitExceeded);
                    }
                    return Unknown();

                case "ZI":
                    switch (tokens.Status)
                    {
                        case "D":
                            return new MettlerToledoResponse(ResponseType.ZeroImmediatelyDynamicAccepted);
                        case "S":
                            return new MettlerToledoResponse(ResponseType.ZeroImmediatelyStableAccepted);
                        case "I":
                            return new MettlerToledoError(ResponseType.ZeroImmediatelyNotExecutable);
                        case "+":
                            return new MettlerToledoError(ResponseType.ZeroImmediatelyUpperLimitExceeded);
                        case "-":
                            return new MettlerToledoError(ResponseType.ZeroImmediatelyLowerLimitExceeded);
                    }
                    return Unknown();

                case "D":
                    switch (tokens.Status)
                    {
                        case "A":
                            return new MettlerToledoResponse(ResponseType.DisplayAccepted);
                        case "I":
                            return new MettlerToledoError(ResponseType.DisplayNotExecutable);
                        case "L":
                            return new MettlerToledoError(ResponseType.DisplayInvalidParam);

                    }
                    return Unknown();
                case "D2":
                    switch (tokens.Status)
                    {
                        case "A":
                            return new MettlerToledoResponse(ResponseType.DisplaySecondaryAccepted);
                        case "I":
                            return new MettlerToledoError(ResponseType.DisplaySecondaryNotExecutable);
                        case "L":
                            return new MettlerToledoError(ResponseType.DisplaySecondaryInvalidParam);

                    }
                    return Unknown();

                case "DW":
                    switch (tokens.Status)
                    {
                        case "A":
                            return new MettlerToledoResponse(ResponseType.DisplayWeightAccepted);
                        case "I":
                            return new MettlerToledoError(ResponseType.DisplayWeightNotExecutable);
                    }
                    return Unknown();

                // Release and long press need a key code as the first parameter and parse it; the
                // other key statuses keep their parameters unparsed.
                case "K":
                    switch (tokens.Status)
                    {
                        case "C":
                            return new MettlerToledoKeyPress(ResponseType.KeyRelease, tokens.Params);
                        case "R":
                            return new MettlerToledoKeyPress(ResponseType.KeyLongPress, tokens.Params);
                        case "A":
                            return new MettlerToledoResponse(ResponseType.KeyCommandAccepted, tokens.Params);
                        case "B":
                            return new MettlerToledoResponse(ResponseType.KeyFunctionStarted, tokens.Params);
                        case "I":
                            return new MettlerToledoError(ResponseType.KeyCommandNotExecutable, tokens.Params);
                        case "L":
                            return new MettlerToledoError(ResponseType.KeyCommandInvalidParam, tokens.Params);
                    }
                    return Unknown();

                // The weights in "T S", "TA A" and "TI" replies go through the same parsing as a
                // stable reading, so they need a number and a unit after the status.
                case "T":
                    switch (tokens.Status)
                    {
                        case "S":
                            return new MettlerToledoWeightValue(ResponseType.TareWeightValueReceived, tokens.Params);
                        case "I":
                            return new MettlerToledoError(ResponseType.TareNotExecutable);
                        case "+":
                            return new MettlerToledoError(ResponseType.TareUpperLimitExceeded);
                        case "-":
                            return new MettlerToledoError(ResponseType.TareLowerLimitExceeded);
                    }
                    return Unknown();

                case "TA":
                    switch (tokens.Status)
                    {
                        case "A":
                            return new MettlerToledoWeightValue(ResponseType.SendTareWeightValueReceived, tokens.Params);
                        case "I":
                            return new MettlerToledoError(ResponseType.SendTareWeightValueNotExecutable);
                        case "L":
                            return new MettlerToledoError(ResponseType.SendTareWeightInvalidParam);
                    }
                    return Unknown();

                case "TAC":
                    switch (tokens.Status)
                    {
                        case "A":
                            return new MettlerToledoResponse(ResponseType.ClearTareValueAccepted);
                        case "I":
                            return new MettlerToledoResponse(ResponseType.ClearTareValueNotExecutable);
                    }
                    return Unknown();

                case "TI":
                    switch (tokens.Status)
                    {
                        case "S":
                            return new MettlerToledoWeightValue(ResponseType.TareImmediatelyStaticWeightValueReceived, tokens.Params);
                        case "D":
                            return new MettlerToledoWeightValue(ResponseType.TareImmediatelyDynamicWeightValueReceived, tokens.Params);
                        case "I":
                            return new MettlerToledoError(ResponseType.TareImmediatelyNotPreformed);
                        case "L":
                            return new MettlerToledoError(ResponseType.TareImmediatelyNotExecutable);
                        case "+":
                            return new MettlerToledoError(ResponseType.TareImmediatelyUpperLimitExceeded);
                        case "-":
                            return new MettlerToledoError(ResponseType.TareImmediatelyLowerLimitExceeded);
                    }
                    return Unknown();
            }
            // Also reached for a blank reply, whose token list is empty and leaves the id at its
            // default.
            return Unknown();
        }

        /// <summary>
        /// Builds a new instance on each call, so compare results by Type, not by reference.
        /// </summary>
        public static MettlerToledoResponse Unknown() => new MettlerToledoResponse(ResponseType.Unknown);

        /// <summary>
        /// Holds the raw split of one reply; each property keeps its default when the reply has too
        /// few tokens, so none is ever null.
        /// </summary>
        public class MettlerToledoResponseTokens
        {
            public static MettlerToledoResponseTokens FromString(string response)
            {
                // Quotes are stripped before splitting, so quoted text with spaces becomes several
                // parameters: X Y "a b" gives params ["a", "b"]. Runs of spaces make empty parts
                // that the filter drops, and Trim removes a trailing line break, so "S S 12.34
                // g\r\n" still ends with unit "g".
                var parts = response
                    .Replace("\"", string.Empty)
                    .Split(' ')
                    .Where(part => !string.IsNullOrWhiteSpace(part))
                    .Select(part => part.Trim())
                    .ToArray();

                var result = new MettlerToledoResponseTokens();
                if (parts.Length >= 1)
                    result.Id = parts[0];
                if (parts.Length >= 2)
                    result.Status = parts[1];
                // Every token from the third on becomes a parameter; with exactly two tokens
                // Params keeps its empty default.
                if (parts.Length >= 3)
                    result.Params = parts.Skip(2).Take(parts.Length - 2).ToArray();
                return result;
            }

            public string Id { get; set; } = string.Empty;
            public string Status { get; set; } = string.Empty;
            public string[] Params { get; set; } = new string[0];
        }
    }
}
