/*
 * Builds command objects by looking up each type's format string and filling in its placeholder.
 * Types without an entry throw KeyNotFoundException from the dictionary lookup.
 */
using System.Collections.Generic;
using System.Globalization;

namespace MITEVEX.PaintScale.Sartorius
{
    public static class SartoriusCommands
    {
        public static SartoriusCommand Build(SartoriusCommandType type, params object[] arguments)
        {
            // Formats without placeholders, like "W;S", ignore any extra arguments.
            return new SartoriusCommand(string.Format(Formats[type], arguments));
        }

        /// <summary>
        /// Chosen over the params overload for decimal amounts and formatted with the invariant
        /// culture, so 12.5 always yields "TP;W;12.5" whatever the machine's locale.
        /// </summary>
        public static SartoriusCommand Build(SartoriusCommandType type, decimal argument)
        {
            return new SartoriusCommand(string.Format(Formats[type],
                argument.ToString(CultureInfo.InvariantCulture)));
        }

        public static Dictionary<SartoriusCommandType, string> Formats = new Dictionary<SartoriusCommandType, string>
        {
            {SartoriusCommandType.GetSerialNumber, @"SI;N"},
            {SartoriusCommandType.PresetTareValue, "TP;W;{0}"},
            {SartoriusCommandType.PresetTareZero, "TP;W;0.0"},
            {SartoriusCommandType.DisplayText, "DS;W;{0}"},
            {SartoriusCommandType.Tare, "T;S"},
            {SartoriusCommandType.ClearTare, "T;C"},
            {SartoriusCommandType.SendStableWeightValue, "W;S"},
            {SartoriusCommandType.Reset, "SD;R"},
        };
    }
}
