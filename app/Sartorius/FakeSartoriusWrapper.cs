/*
 * Stands in for the serial-port scale library by answering each command string with a canned
 * reply. Write picks a command type from the first four characters of the command and returns that
 * type's default reply. Stable-weight requests are the exception: while scripted weights remain,
 * each one pops the next weight from a queue. The constructor fills that queue from a
 * comma-separated list of decimals, so a test can script a sequence of readings and afterwards
 * always get a zero reading.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MITEVEX.PaintScale.Sartorius
{
    public class FakeSartoriusWrapper : ISartoriusWrapper
    {
        /// <summary>
        /// Replies for every recognised command type, used whenever no scripted weight applies.
        /// </summary>
        private Dictionary<SartoriusCommandType, string> _defaultResponses;
        /// <summary>
        /// Scripted weights, consumed in order, one per stable-weight request.
        /// </summary>
        private Queue<decimal> _weightResponses;

        public FakeSartoriusWrapper(string instructions)
        {
            _weightResponses = new Queue<decimal>();
            ArrangeDefaultResponses();
            Console.WriteLine(instructions);
            if (instructions != null)
            {
                // For example "10,-3" queues 10 then -3, so the first two weight requests return
                // "W;S;+10.0g" and then "W;S;-3.0g".
                SetInstructions(instructions.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries)
                    .Select(weight => Convert.ToDecimal(weight, CultureInfo.InvariantCulture)));
            }
        }

        public int Close(int handle)
        {
            return 0;
        }

        public int Open(string comPort)
        {
            // Any non-negative handle counts as a found scale for the connection opener, so the
            // simulated scale is always found.
            return 1;
        }

        public string Write(int handle, string command)
        {
            var commandType = DetermineCommandType(command);
            return GetFakeResponse(commandType);
        }

        private SartoriusCommandType DetermineCommandType(string command)
        {
            // Commands shorter than four characters, such as "T;S", are compared whole and longer
            // ones by prefix, so the zero preset "TP;W;0.0" is answered as a preset tare value.
            var firstFourCharacters = command.Substring(0, command.Length < 4 ? command.Length : 4);
            switch (firstFourCharacters)
            {
                case "SI;N":
                    return SartoriusCommandType.GetSerialNumber;

                case "TP;W":
                    return SartoriusCommandType.PresetTareValue;

                case "DS;W":
                    return SartoriusCommandType.DisplayText;

                case "T;S":
                    return SartoriusCommandType.Tare;

                case "T;C":
                    return SartoriusCommandType.ClearTare;

                // This is probably the only command this implementation needs to worry about getting right.
                // each one is a call to sartorius code to get the weight. We can tell the fake wrapper the results of each it is
                // queries and when
                case "W;S":
                    return SartoriusCommandType.SendStableWeightValue;

                case "SD;R":
                    return SartoriusCommandType.Reset;

                case "DS;C":
                    return SartoriusCommandType.ClearDisplay;
            }

            throw new Exception("Unknown command " + command);
        }

        private void SetInstructions(IEnumerable<decimal> weights)
        {
            _weightResponses.Clear();
            foreach (var weight in weights)
            {
                _weightResponses.Enqueue(weight);
            }
        }

        private string GetFakeResponse(SartoriusCommandType commandType)
        {
            // The queue only affects weight requests, and once it is empty they fall back to the
            // zero reading.
            if (commandType == SartoriusCommandType.SendStableWeightValue &&
                _weightResponses.Count > 0)
            {
                return GetNextWeightResponse();
            }

            return _defaultResponses[commandType];
        }

        private string GetNextWeightResponse()
        {
            var weight = _weightResponses.Dequeue();
            // Positive weights get an explicit plus, negatives carry their own minus from
            // formatting, and zero gets no sign.
            var operatorSign = weight > 0 ? "+" : "";
            // One decimal place, so -3 becomes "W;S;-3.0g", which matches the weight pattern the
            // client parses.
            return $@"W;S;{operatorSign}{weight.ToString("0.0", CultureInfo.InvariantCulture)}g";
        }

        private void ArrangeDefaultResponses()
        {
            _defaultResponses = new Dictionary<SartoriusCommandType, string>
            {
                {SartoriusCommandType.GetSerialNumber, "SI;9999999999"},
                {SartoriusCommandType.PresetTareValue, "TP"},
                {SartoriusCommandType.PresetTareZero, "TP"},
                {SartoriusCommandType.DisplayText, "DS"},
                {SartoriusCommandType.Tare, "T"},
                {SartoriusCommandType.SendStableWeightValue, "W;S;0.0g"},
                {SartoriusCommandType.ClearTare, "T"},
                {SartoriusCommandType.ClearDisplay, "DS"},
                {SartoriusCommandType.Reset, "SD"},
            };
        }
    }
}
