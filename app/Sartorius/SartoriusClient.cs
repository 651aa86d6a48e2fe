/*
 * Turns scale-level operations into Sartorius command strings, sends them through the device's
 * write queue and interprets the text replies. Reading the change in weight parses the stable
 * reading, then re-zeroes the preset and the tare before returning the adjusted amount. Reading
 * the serial number strips the reply prefix.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using MITEVEX.PaintScale.Domain;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.UserInterface;

namespace MITEVEX.PaintScale.Sartorius
{
    public class SartoriusClient : IScaleInterface
    {
        /// <summary>
        /// Requires a decimal point: an optional sign, digits, a dot, then digits, so a reply like
        /// "W;S;12g" would not match.
        /// </summary>
        private static readonly string WEIGHT_FORMAT_REGEX = @"[\-\+]?\d+[.]\d+";

        public SartoriusClient(ISartoriusDevice scaleDevice)
        {
            ScaleDevice = scaleDevice;
        }

        public ISartoriusDevice ScaleDevice { get; }

        public decimal GetChangeInWeight(decimal targetAmount)
        {
            var getChangeResponse =
                ScaleDevice
                    .Write(SartoriusCommands.Build(SartoriusCommandType.SendStableWeightValue))
                    .Response as SartoriusScaleResponse;

            var regex = new Regex(WEIGHT_FORMAT_REGEX);

            // The first signed decimal in the reply is taken, e.g. "-12.5" from "W;S;-12.5g".
            var match = regex.Match(getChangeResponse.ScaleResponseString);
            if (match.Success)
            {
                // Preset zero, clear tare and tare run only after a successful match and in this
                // order; a failed read leaves the tare settings untouched and throws.
                ScaleDevice.Write(SartoriusCommands.Build(SartoriusCommandType.PresetTareZero));
                ScaleDevice.Write(SartoriusCommands.Build(SartoriusCommandType.ClearTare));

                ScaleDevice.Write(SartoriusCommands.Build(SartoriusCommandType.Tare));
                var measuredAmount = decimal.Parse(match.Value, CultureInfo.InvariantCulture);
                // With a target of 50 and a reading of -12.5 this returns 37.5.
                var amountToPour = targetAmount + measuredAmount;
                return amountToPour;
            }

            throw new Exception(@"Cannot parse scale weight reading " + getChangeResponse.ScaleResponseString);
        }

        public void EnterKeyPressMode()
        {
        }

        public void SetIngredientWeight(decimal amount)
        {
            ScaleDevice.Write(
                SartoriusCommands.Build(SartoriusCommandType.PresetTareValue, amount));
        }

        public void ResetScaleDisplay()
        {
            ScaleDevice.Write(SartoriusCommands.Build(SartoriusCommandType.ClearTare));
            ScaleDevice.Write(SartoriusCommands.Build(SartoriusCommandType.PresetTareZero));
        }

        public string GetSerialNumber()
        {
            var response =
                ScaleDevice
                    .Write(SartoriusCommands.Build(SartoriusCommandType.GetSerialNumber))
                    .Response as SartoriusScaleResponse;

            // With the simulated scale's reply "SI;9999999999" this yields "9999999999".
            return response.ScaleResponseString.Replace("SI;", "").Trim();
        }

        public decimal MaxWeight()
        {
            return 7500;
        }

        public ScaleModel GetScaleModel()
        {
            return ScaleModel.Sartorius;
        }

        public string ClientSource { get; } = "Sartorius";
    }
}
