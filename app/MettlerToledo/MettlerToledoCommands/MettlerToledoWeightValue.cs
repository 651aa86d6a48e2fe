/*
 * Parses the first parameter as the weight and keeps the second as its unit text.
 */
using System.Globalization;
using System.IO;

namespace MITEVEX.PaintScale.MettlerToledo.MettlerToledoCommands
{
    public class MettlerToledoWeightValue : MettlerToledoResponse
    {
        public double Value { get; }
        public string Unit { get; }

        public MettlerToledoWeightValue(ResponseType type, string[] parameters) : base(type, parameters)
        {
            if (parameters.Length < 2)
                throw new InvalidDataException("Response parameters do not contain weight data.");
            // The invariant culture keeps the dot as decimal separator whatever the machine
            // locale; non-numeric text throws FormatException.
            Value = double.Parse(parameters[0], CultureInfo.InvariantCulture);
            Unit = parameters[1];
        }
    }
}
