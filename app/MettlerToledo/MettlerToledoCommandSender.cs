/*
 * Turns command types into the scale's text commands and sends them through the serial adapter.
 * Plain commands map to fixed strings, while tare presets and display commands build their text
 * from the value argument. Secondary text longer than the cached maximum length is scrolled on a
 * separate thread. The application cache supplies the model and display width set during probing.
 * The _token field links the current scroll thread to later calls, so a new secondary message can
 * stop it.
 */
using System;
using System.Threading;
using MITEVEX.PaintScale.Common;
using MITEVEX.PaintScale.Domain;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.MettlerToledo.MettlerToledoCommands;
using CancellationToken = MITEVEX.PaintScale.Common.CancellationToken;

namespace MITEVEX.PaintScale.MettlerToledo
{
    public class MettlerToledoCommandSender : IScaleCommandSender
    {
        private readonly IScaleSerialAdapter _serialAdapter;
        private readonly IDisplayScrollTaskBuilder _displayScrollTaskBuilder;
        private readonly IApplicationCache _applicationCache;
        private Thread _scrollDisplayThread;
        private CancellationToken _token;
        /// <summary>
        /// Milliseconds between scroll steps of an overlong secondary message.
        /// </summary>
        private const int _scrollingInterval = 350;

        public MettlerToledoCommandSender(IScaleSerialAdapter serialAdapter, 
            IDisplayScrollTaskBuilder displayScrollTaskBuilder,
            IApplicationCache applicationCache)
        {
            _serialAdapter = serialAdapter;
            _displayScrollTaskBuilder = displayScrollTaskBuilder;
            _applicationCache = applicationCache;
            _token = new CancellationToken();
        }

        /// <summary>
        /// Only PresetTareValue, DisplayText and DisplaySecondaryText use value; the other command
        /// types ignore it.
        /// </summary>
        public void HandleMettlerCommands(MettlerToledoCommands.CommandType comm, string value = "")
        {
            switch (comm)
            {
                case MettlerToledoCommands.CommandType.DisplayWeight:
                case MettlerToledoCommands.CommandType.ShowZeroCounter:
                case MettlerToledoCommands.CommandType.ActualNetWeightDisplay:
                    _serialAdapter.Send("DW");
                    break;
                case MettlerToledoCommands.CommandType.SendStableWeightValue:
                    _serialAdapter.Send("S");
                    break;
                case MettlerToledoCommands.CommandType.SendWeightAndRepeat:
                case MettlerToledoCommands.CommandType.StableWeightUpdates:
                    _serialAdapter.Send("SIR");
                    break;
                case MettlerToledoCommands.CommandType.ZeroScale:
                case MettlerToledoCommands.CommandType.ZeroSetAdvanced:
                    _serialAdapter.Send("Z");
                    break;
                case MettlerToledoCommands.CommandType.ResetScale:
                    _serialAdapter.Send("@");
                    break;
                case MettlerToledoCommands.CommandType.EnterKeyMode:
                    _serialAdapter.Send("K 3");
                    break;
                case MettlerToledoCommands.CommandType.Tare:
                case MettlerToledoCommands.CommandType.IssueTareCommand:
                case MettlerToledoCommands.CommandType.RequestTareWeight:
                    _serialAdapter.Send("T");
                    break;
                case MettlerToledoCommands.CommandType.RequestSerialNumber:
                    _serialAdapter.Send("I4");
                    break;
                case MettlerToledoCommands.CommandType.PresetTareValue:
                    PresetTareValue(value);
                    break;
                case MettlerToledoCommands.CommandType.ClearDisplay:
                    ClearDisplay();
                    break;
                case MettlerToledoCommands.CommandType.DisplayText:
                case MettlerToledoCommands.CommandType.BoxFlash:
                    DisplayText(value);
                    break;
                case MettlerToledoCommands.CommandType.SendMessageWithZ:
                    DisplayText(value);
                    _serialAdapter.Send("Z");
                    break;
                case MettlerToledoCommands.CommandType.ClearUpAndDown:
                    ClearDisplay();
                    DisplaySecondaryText("");
                    break;
                case MettlerToledoCommands.CommandType.DisplaySecondaryText:
                    DisplaySecondaryText(value);
                    break;
                case MettlerToledoCommands.CommandType.SendWeightValueImmediately:
                    break;
                case MettlerToledoCommands.CommandType.SendWeightImmediatelyAndRepeat:
                    break;
                case MettlerToledoCommands.CommandType.ZeroImmediately:
                    break;
                case MettlerToledoCommands.CommandType.Display:
                    break;
                case MettlerToledoCommands.CommandType.DisplaySecondary:
                    break;
                case MettlerToledoCommands.CommandType.KeyExecuteFunction:
                    break;
                case MettlerToledoCommands.CommandType.KeyCancelExecuteFunction:
                    break;
                case MettlerToledoCommands.CommandType.KeyExecuteFunctionSendCode:
                    break;
                case MettlerToledoCommands.CommandType.SendTareWeightValue:
                    break;
                case MettlerToledoCommands.CommandType.ClearTareValue:
                    break;
                case MettlerToledoCommands.CommandType.TareImmediately:
                    break;
                case MettlerToledoCommands.CommandType.Beep:
                    break;
                case MettlerToledoCommands.CommandType.TriggerMotion:
                    break;
                case MettlerToledoCommands.CommandType.EXIT:
                    break;
            }
        }

        public void ClearDisplay()
        {
            var cmd = BuildDisplayCommand("");
            _serialAdapter.Send(cmd);
        }

        public void DisplayText(string message)
        {
            var cmd = BuildDisplayCommand(message);
            _serialAdapter.Send(cmd);
        }

        public void DisplaySecondaryText(string message)
        {
            // Clearing Continue on the token given to the previous scroll action tells it to stop,
            // and joining its thread lets its last frame go out before this message is shown.
            _token.Continue = false;
            _scrollDisplayThread?.Join();
            if (_applicationCache.ScaleModel == ScaleModel.Panda)
            {
                message = message.ToUpper(); //Panda uses uppercase secondary text display
            }

            // For example, on a Panda with a limit of 12, a 15-character label scrolls every 350
            // ms, and a 12-character label is sent directly.
            if (message.Length > _applicationCache.MaxSecondaryDisplayLength)
            {
                // Each scroll gets a new token, so the old thread's token stays cleared while the
                // new thread runs.
                _token = new CancellationToken() { Continue = true };
                var scrollingTask = _displayScrollTaskBuilder
                    .BuildScrollingAction(message, _applicationCache.MaxSecondaryDisplayLength,
                        TimeSpan.FromMilliseconds(_scrollingInterval), SendSecondaryDisplayMessage, _token);

                // The scroll runs on its own thread, so this call returns immediately.
                _scrollDisplayThread = new Thread(()=>scrollingTask());
                _scrollDisplayThread.Start();
            }
            else
            {
                SendSecondaryDisplayMessage(message);
            }
        }

        private void SendSecondaryDisplayMessage(string message)
        {
            // Produces D2 followed by the quoted text, e.g. MIX becomes D2 "MIX".
            var cmd = "D2 \"" + message + "\"";
            _serialAdapter.Send(cmd);
        }

        public void PresetTareValue(string weight)
        {
            // The weight string is sent as given with a gram unit added, so 12.5 becomes TA 12.5
            // g.
            var cmd = "TA " + weight +" g";
            _serialAdapter.Send(cmd);
        }

        /// <summary>
        /// DisplayText and ClearDisplay both use this; it puts the text in quotes after the D
        /// command.
        /// </summary>
        private static string BuildDisplayCommand(string textToDisplay)
        {
            return "D \"" + textToDisplay + "\"";
        }
    }
}
