/*
 * Starts a batch by waiting for the operator to place a container. F5 or Tare confirms the
 * placement and Abort cancels the batch. The command then requests the tare weight and stores it
 * as the payload's cumulative tare, which the pour presets build on. Both waits poll flags that
 * scale event handlers set, sleeping 35 ms between checks.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.MettlerToledo;
using MettlerToledoCommands = MITEVEX.PaintScale.MettlerToledo.MettlerToledoCommands;
using MITEVEX.PaintScale.Properties;

namespace MITEVEX.PaintScale.Commands
{
    public class PlaceContainerCommand : BatchCommandBase
    {
        /// <summary>
        /// Set before the tare request and cleared by OnTareWeightReceived.
        /// </summary>
        private bool _waitingForContainerTare;
        private bool _waitingForContainerPlacement;
        /// <summary>
        /// Set by the Abort key and checked on every pass of the placement loop.
        /// </summary>
        private bool _batchShouldBeCancelled;

        public PlaceContainerCommand(IScaleCommandSender commandSender, IScaleResponseDispatcher dispatcher, ILogger logger)
            : base(commandSender, dispatcher, logger)
        {
        }

        protected override void Setup()
        {
            _dispatcher.KeyPressed += OnContainerPlacedKeyPress;
            _dispatcher.TareWeightReceived += OnTareWeightReceived;
        }

        protected override void OnCommandExecute()
        {

            _commandSender.HandleMettlerCommands(MettlerToledoCommands.CommandType.ClearUpAndDown);
            _commandSender.HandleMettlerCommands(MettlerToledoCommands.CommandType.DisplayText, "Place container");
            if (!ContainerWasPlaced())
            {
                Cleanup();
                // Cancellation is raised on a separate task after Cleanup, so this method returns
                // without waiting for the handlers.
                Task.Run(() => OnBatchCancelled());
                return;
            }
            WaitForContainerTare();

            // Sent only after the tare weight has been stored.
            _commandSender.HandleMettlerCommands(MettlerToledoCommands.CommandType.TriggerMotion);
        }

        private bool ContainerWasPlaced()
        {
            _waitingForContainerPlacement = true;
            while (_waitingForContainerPlacement && !_batchShouldBeCancelled)
            {
                Thread.Sleep(35);
            }

            // Abort wins even if a placement key also arrived before the loop checked.
            if (_batchShouldBeCancelled)
            {
                return false;
            }

            return true;
        }

        protected virtual void OnContainerPlacedKeyPress(object sender, ScaleKeyPress key)
        {
            if (key == ScaleKeyPress.F5 || key == ScaleKeyPress.Tare) _waitingForContainerPlacement = false;
            if (key == ScaleKeyPress.Abort) _batchShouldBeCancelled = true;
        }

        protected override void TearDown()
        {
            _dispatcher.TareWeightReceived -= OnTareWeightReceived;
            _dispatcher.KeyPressed -= OnContainerPlacedKeyPress;
        }

        private void WaitForContainerTare()
        {
            _waitingForContainerTare = true;
            // The flag is raised before the request is sent, so a quick reply that clears it
            // cannot be overwritten, which would leave the loop spinning.
            _commandSender.HandleMettlerCommands(MettlerToledoCommands.CommandType.RequestTareWeight);
            while (_waitingForContainerTare)
            {
                Thread.Sleep(35);
            }
        }

        private void OnTareWeightReceived(object sender, string weight)
        {
            // Parsed with the invariant culture, so the reply is read with a period as the decimal
            // separator whatever the machine locale.
            CommandPayload.CumulativeTareValue = decimal.Parse(weight, CultureInfo.InvariantCulture);
            _waitingForContainerTare = false;
            Console.WriteLine("Tare stable weight received: " + weight.ToString(CultureInfo.InvariantCulture));
        }
    }
}
