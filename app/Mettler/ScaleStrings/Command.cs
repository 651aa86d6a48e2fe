/*
 * Describes one outgoing scale command: a CommandType plus an optional argument, turned on demand
 * into the text the device writes to the port. The Response property is the hand-off slot that the
 * background writer fills and WriteResponse polls.
 */
using System.IO;
using MITEVEX.PaintScale.Interfaces;

namespace MITEVEX.PaintScale.Mettler.ScaleStrings
{
    public class Command : ScaleCommand
    {
        /// <summary>
        /// A parameterless Command has type Unknown, and its ScaleString throws
        /// InvalidDataException.
        /// </summary>
        public Command() : this(CommandType.Unknown)
        {
        }

        public Command(CommandType type, string argument = null)
        {
            CommandType = type;
            Argument = argument;
        }

        public CommandType CommandType { get; }

        public string Argument { get; }

        /// <summary>
        /// Set from the device's background task; null until a reply or a write failure is
        /// recorded.
        /// </summary>
        public Response Response { get; set; }

        /// <summary>
        /// Recomputed on every read; throws for any type with no mapping below.
        /// </summary>
        public string ScaleString => GetScaleString(CommandType, Argument);

        public override string ToString()
        {
            return ScaleString;
        }

        private static string GetScaleString(CommandType type, string data)
        {
            switch (type)
            {
                case CommandType.ResetScale:
                    return "@";
                case CommandType.RequestSerialNumber:
                    return "I4";
                case CommandType.RequestScaleModel:
                    return "I2";
                case CommandType.DisplayWeight:
                    return "DW";
                case CommandType.SendStableWeightValue:
                    return "S";
                case CommandType.ZeroScale:
                    return "Z";
                case CommandType.ClearDisplay:
                    return "D \"\"";
                case CommandType.DisplayText:
                    // The argument is placed between quotes without escaping. For example,
                    // DisplayText with MIX 3 gives D "MIX 3", and a null argument gives D "".
                    return "D \"" + data + "\"";
                case CommandType.DisplaySecondaryText:
                    return "D2 \"" + data + "\"";
                case CommandType.EnterKeyMode:
                    return "K 3";
                case CommandType.PresetTareValue:
                    // PresetTareValue with argument 12.5 becomes TA 12.5 g.
                    return "TA " + data + " g";
                case CommandType.ClearTareValue:
                    return "TAC";
                case CommandType.Tare:
                    return "T " + data;
                case CommandType.TareImmediately:
                    return "TI " + data;
                case CommandType.KeyExecuteFunction:
                    return "K " + data;
                default:
                    throw new InvalidDataException("An Invalid Scale Event was Selected");
            }
        }
    }
}
