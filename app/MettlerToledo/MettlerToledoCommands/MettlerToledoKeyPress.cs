/*
 * Reads the key code from the first parameter of a key reply and maps it to a ScaleKeyPress.
 */
using System.IO;
using MITEVEX.PaintScale.Interfaces;

namespace MITEVEX.PaintScale.MettlerToledo.MettlerToledoCommands
{
    public class MettlerToledoKeyPress : MettlerToledoResponse
    {
        public ScaleKeyPress Key { get; }

        /// <summary>
        /// Exact string match: "7" and "8" both give Tare, and any code outside 1 to 8 gives
        /// None rather than throwing.
        /// </summary>
        private static ScaleKeyPress KeyPressFromString(string value)
        {
            switch (value)
            {
                case "1": return ScaleKeyPress.Next;
                case "2": return ScaleKeyPress.Previous;
                case "3": return ScaleKeyPress.Transfer;
                case "4": return ScaleKeyPress.Start;
                case "5": return ScaleKeyPress.Clear;
                case "6": return ScaleKeyPress.Zero;
                case "7": return ScaleKeyPress.Tare;
                case "8": return ScaleKeyPress.Tare;
                default: return ScaleKeyPress.None;
            }
        }

        public MettlerToledoKeyPress(ResponseType type, string[] parameters) : base(type, parameters)
        {
            // Throws when a key reply has no parameters; FromString does not catch this, so it
            // reaches the caller.
            if (parameters.Length < 1)
                throw new InvalidDataException("Response parameters do not contain key press data.");
            Key = KeyPressFromString(parameters[0]);
        }
    }
}
