/*
 * Feeds raw reply lines to the legacy parser, MettlerToledoResponse.FromString, and to the new
 * one, Response.FromString, and checks the reply type and, for weights and keys, the parsed
 * fields. Both namespaces define ResponseType, so the LegacyType and NewType aliases keep the two
 * apart.
 */
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.MettlerToledo.MettlerToledoCommands;
using MITEVEX.PaintScale.Mettler.ScaleStrings;
using NUnit.Framework;
using LegacyType = MITEVEX.PaintScale.MettlerToledo.MettlerToledoCommands.ResponseType;
using NewType = MITEVEX.PaintScale.Mettler.ScaleStrings.ResponseType;

namespace MITEVEX.PaintScale.Tests.Mettler
{
    /// <summary>MT-SICS replies as the legacy (003) and the new (015) Mettler code read them.</summary>
    public class ResponseParsingTests
    {
        [TestCase("S S     12.35 g", LegacyType.StableWeightValueReceived)]
        [TestCase("S D     12.35 g", LegacyType.DynamicWeightValueReceived)]
        [TestCase("S I", LegacyType.SendStableWeightValueNotExecutable)]
        [TestCase("S +", LegacyType.WeightValueOverload)]
        [TestCase("T S    300.10 g", LegacyType.TareWeightValueReceived)]
        [TestCase("I4 A \"B123456789\"", LegacyType.SerialNumberReceived)]
        [TestCase("I4 I", LegacyType.Unknown)]
        [TestCase("XY A", LegacyType.Unknown)]
        [TestCase("Closed", LegacyType.Closed)]
        public void Legacy_ReplyTypes(string reply, LegacyType expected)
        {
            Assert.That(MettlerToledoResponse.FromString(reply).Type, Is.EqualTo(expected));
        }

        [Test]
        public void Legacy_WeightsAndKeys()
        {
            // The padding before the value is skipped and the sign is kept, and the value is
            // compared with a double literal here but with a decimal one in the new test.
            var weight = (MettlerToledoWeightValue)MettlerToledoResponse.FromString("S S    -12.35 g");
            Assert.That(weight.Value, Is.EqualTo(-12.35));
            Assert.That(weight.Unit, Is.EqualTo("g"));

            // In the legacy parser K C is a key release and K R a long press, key 7 is Tare, and
            // an unmapped 99 falls back to None.
            var key = (MettlerToledoKeyPress)MettlerToledoResponse.FromString("K C 7");
            Assert.That(key.Type, Is.EqualTo(LegacyType.KeyRelease));
            Assert.That(key.Key, Is.EqualTo(ScaleKeyPress.Tare));
            Assert.That(((MettlerToledoKeyPress)MettlerToledoResponse.FromString("K R 1")).Type, Is.EqualTo(LegacyType.KeyLongPress));
            Assert.That(((MettlerToledoKeyPress)MettlerToledoResponse.FromString("K C 99")).Key, Is.EqualTo(ScaleKeyPress.None));
        }

        [TestCase("S S     12.35 g", NewType.StableWeightValueReceived)]
        [TestCase("S I", NewType.SendStableWeightValueNotExecutable)]
        [TestCase("S -", NewType.WeightValueUnderload)]
        [TestCase("D2 L", NewType.DisplaySecondaryInvalidParam)]
        [TestCase("TA A    290.00 g", NewType.SendTareWeightValueReceived)]
        [TestCase("I2 A \"Panda\"", NewType.ScaleModelFound)]
        [TestCase("I2 I", NewType.Unknown)]
        [TestCase("ES", NewType.Unknown)]
        public void New_ReplyTypes(string reply, NewType expected)
        {
            Assert.That(Response.FromString(reply).Type, Is.EqualTo(expected));
        }

        [Test]
        public void New_WeightsErrorsAndKeys()
        {
            var weight = (WeightValue)Response.FromString("S S    -12.35 g");
            Assert.That(weight.Value, Is.EqualTo(-12.35m));
            // A Z reply with + comes back as an Error object.
            Assert.That(Response.FromString("Z +"), Is.InstanceOf<Error>());

            // Key numbers map differently from the legacy parser: 1 is UpperLeft and 2 UpperRight,
            // and K R sets IsLongPress.
            var key = (KeyPress)Response.FromString("K R 2");
            Assert.That(key.IsLongPress, Is.True);
            Assert.That(key.Key, Is.EqualTo(KeyPress.ScaleKeyPress.UpperRight));
            Assert.That(((KeyPress)Response.FromString("K C 1")).Key, Is.EqualTo(KeyPress.ScaleKeyPress.UpperLeft));
        }
    }
}
