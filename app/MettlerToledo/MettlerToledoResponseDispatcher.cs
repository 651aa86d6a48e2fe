/*
 * Turns each line received from the scale into one of the events that subscribers listen for.
 * Dispatch first checks for a reboot marker string. It then parses the line with
 * MettlerToledoResponse.FromString and raises CloseEventRaised for a closed response. Manual mode
 * is read from the application cache on every call; in it, only Escape and Tare key releases get
 * through. Otherwise each response type maps to its event, and weights are passed on as formatted
 * strings. Rejected commands are logged and thrown as ScaleResponseException to the caller of
 * Dispatch.
 */
using System;
using System.Globalization;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.MettlerToledo.MettlerToledoCommands;

namespace MITEVEX.PaintScale.MettlerToledo
{
    public class MettlerToledoResponseDispatcher : IScaleResponseDispatcher
    {
        private readonly IApplicationCache _applicationCache;
        private readonly ILogger _logger;

        public event Action CloseEventRaised;
        public event Action RebootEventRaised;

        public event EventHandler<string> TareWeightReceived;

        public event Action UnableToTareReceived;
        public event Action TareSuccessEvent;
        public event EventHandler<ScaleKeyPress> KeyPressed;
        public event EventHandler<ScaleKeyPress> LongKeyPressed;
        public event EventHandler<string> StableWeightReceived;
        public event Action UnstableScaleReceived;
        public event Action ScaleZeroed;
        public event Action ScaleReset;
        public event Action TextDisplayed;
        public event Action SecondaryTextDisplayed;
        public event Action DisplayingWeight;
        public event Action ManualModeTarePressed;
        public event Action ManualModeEscapePressed; 

        public MettlerToledoResponseDispatcher(IApplicationCache applicationCache, ILogger logger)
        {
            _applicationCache = applicationCache;
            _logger = logger;
        }

        public void Dispatch(object sender, string serialResponse)
        {
            // The comparison ignores case and runs before parsing, so this marker never reaches
            // FromString.
            if (string.Equals(serialResponse, "RebootEventRaised", StringComparison.CurrentCultureIgnoreCase))
            {
                RebootEventRaised?.Invoke();
                return;
            }
            var mtResponse = MettlerToledoResponse.FromString(serialResponse);
            if (mtResponse.Type == ResponseType.Closed)
            {
                // No return follows, so a closed response still goes through the manual-mode check
                // and the switch below.
                CloseEventRaised?.Invoke();
            }

            if (_applicationCache.ManualMode)
            {
                // In manual mode, weights, acknowledgements and errors are all dropped. Only
                // released keys count, and keys other than Escape and Tare are ignored too.
                if(mtResponse.Type != ResponseType.KeyRelease)
                    return;
                var releasedKey = (MettlerToledoKeyPress)mtResponse;
                switch (releasedKey.Key)
                {
                    case ScaleKeyPress.Escape:
                        OnManualModeEscapePressed();
                        break;
                    case ScaleKeyPress.Tare:
                        OnTareReceived();
                        break;
                }
                return;
            }

            switch (mtResponse.Type)
            {
                // A serial number reply is reported through ScaleReset.
                case ResponseType.SerialNumberReceived:
                    OnScaleResetReceived();
                    break;
                case ResponseType.StableWeightValueReceived:
                    // The cast relies on FromString returning a MettlerToledoWeightValue for this
                    // type; any other object throws InvalidCastException. The format keeps up to
                    // two decimals in the invariant culture that its listeners parse with, so
                    // 3.14159 becomes "3.14" and 7 becomes "7".
                    var stableWeightResponse = (MettlerToledoWeightValue)mtResponse;
                    OnStableWeightReceived(string.Format(CultureInfo.InvariantCulture, "{0:0.##}", stableWeightResponse.Value));
                    break;
                // Moving, overloaded, underloaded and rejected stable-weight replies all raise the
                // same unstable event, so subscribers get one signal for any reading they cannot
                // use.
                case ResponseType.DynamicWeightValueReceived:
                case ResponseType.SendStableWeightValueNotExecutable:
                case ResponseType.WeightValueOverload:
                case ResponseType.WeightValueUnderload:
                    OnScaleUnstableReceived();
                    break;
                case ResponseType.SendTareWeightValueReceived:
                    OnTareSuccess();
                    break;
                case ResponseType.SendTareWeightValueNotExecutable:
                    OnUnableToTareReceived();
                    break;
                case ResponseType.TareWeightValueReceived:
                    var tareWeightResponse = (MettlerToledoWeightValue) mtResponse;
                    OnTareWeightReceived(string.Format(CultureInfo.InvariantCulture, "{0:0.##}", tareWeightResponse.Value));
                    break;
                case ResponseType.KeyRelease:
                    var releasedKey = (MettlerToledoKeyPress)mtResponse;
                    OnKeyPressed(releasedKey.Key);
                    break;
                case ResponseType.KeyLongPress:
                    var longReleasedKey = (MettlerToledoKeyPress)mtResponse;
                    OnLongKeyPressed(longReleasedKey.Key);
                    break;
                case ResponseType.ZeroAccepted:
                    OnScaleZeroed();
                    break;
                case ResponseType.DisplayAccepted:
                    OnTextDisplayed();
                    break;
                case ResponseType.DisplaySecondaryAccepted:
                    OnSecondaryTextDisplayed();
                    break;
                case ResponseType.DisplayWeightAccepted:
                    OnDisplayingWeight();
                    break;
                case ResponseType.ZeroNotExecutable:
                case ResponseType.DisplayNotExecutable:
                case ResponseType.DisplayWeightNotExecutable:
                case ResponseType.KeyCommandNotExecutable:
                case ResponseType.KeyCommandInvalidParam:
                case ResponseType.TareNotExecutable:
                    // The error is logged before the throw because the exception leaves Dispatch,
                    // and whoever passed in the line must handle it. No event is raised for these
                    // cases.
                    _logger.LogError(new Exception("Received Response " + serialResponse + ". Command Not Executable."));
                    throw new ScaleResponseException("Command not executable");
                case ResponseType.SendTareWeightInvalidParam:
                    _logger.LogError(new Exception("Received Response " + serialResponse + ". Tare Command understood, parameter wrong. Weight could be too much."));
                    throw new ScaleResponseException("Command not executable");
                default:
                    // Unrecognised response types are only written to the console.
                    Console.WriteLine(@"Response: {0}", serialResponse);
                    break;
            }
        }

        /// <summary>
        /// The On helpers below use a null-conditional invoke, so raising an event that has no
        /// subscribers does nothing.
        /// </summary>
        private void OnManualModeEscapePressed()
        {
            ManualModeEscapePressed?.Invoke();
        }

        /// <summary>
        /// Only the manual-mode Tare key release calls this, and it raises ManualModeTarePressed.
        /// </summary>
        private void OnTareReceived()
        {
            ManualModeTarePressed?.Invoke();
        }

        private void OnScaleResetReceived()
        {
            ScaleReset?.Invoke();
        }

        private void OnScaleZeroed()
        {
            ScaleZeroed?.Invoke();
        }

        private void OnTextDisplayed()
        {
            TextDisplayed?.Invoke();
        }

        private void OnSecondaryTextDisplayed()
        {
            SecondaryTextDisplayed?.Invoke();
        }

        private void OnDisplayingWeight()
        {
            DisplayingWeight?.Invoke();
        }

        private void OnStableWeightReceived(string result)
        {
            StableWeightReceived?.Invoke(this, result);
        }

        private void OnScaleUnstableReceived()
        {
            UnstableScaleReceived?.Invoke();
        }

        private void OnTareSuccess()
        {
            TareSuccessEvent?.Invoke();
        }

        private void OnUnableToTareReceived()
        {
            UnableToTareReceived?.Invoke();
        }

        private void OnTareWeightReceived(string result)
        {
            TareWeightReceived?.Invoke(this, result);
        }

        /// <summary>
        /// Normal-mode key releases arrive here, and MettlerToledoClient's registration key handler
        /// listens to this event.
        /// </summary>
        private void OnKeyPressed(ScaleKeyPress scaleKeyPress)
        {
            KeyPressed?.Invoke(this, scaleKeyPress);
        }

        private void OnLongKeyPressed(ScaleKeyPress scaleKeyPress)
        {
            LongKeyPressed?.Invoke(this, scaleKeyPress);
        }
    }
}
