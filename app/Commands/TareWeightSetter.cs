/*
 * Sends a preset tare command to the scale and repeats it through the retry executor until the scale
 * reports success. The response handlers stay attached for the whole retry sequence. Each attempt
 * blocks until one of the two tare responses arrives.
 */
using System.Threading;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.MettlerToledo;
using MITEVEX.PaintScale.MettlerToledo.MettlerToledoCommands;

namespace MITEVEX.PaintScale.Commands
{
	public class TareWeightSetter : ITareWeightSetter
	{
		private readonly IScaleCommandSender _commandSender;
		private AutoResetEvent _commandResponseHandle;
		private readonly IScaleResponseDispatcher _dispatcher;
		private bool _tareSucceeded;
		private IRetryExecutor _retryExecutor;

		public TareWeightSetter(IScaleCommandSender commandSender, IScaleResponseDispatcher dispatcher,
		    IRetryExecutor retryExecutor)
		{
			_dispatcher = dispatcher;
			_commandSender = commandSender;
			_retryExecutor = retryExecutor;
		}
		/// <summary>
		/// Attaches the response handlers before the first attempt and detaches them only after a
		/// successful tare, so every attempt uses the same handlers.
		/// </summary>
		public void MustSetTareWeight(string weight)
		{
			RegisterForResponseEvents();      
			_retryExecutor.RetryCommandForeverUntilSuccessful(() => TareWeight(weight));
			UnregisterResponseEvents();
		}
		/// <summary>
		/// Each attempt gets a fresh unsignalled handle and resets the flag. The wait has no
		/// timeout, so the attempt lasts until a success or unable-to-tare response arrives.
		/// Without a success, the exception makes the executor try again.
		/// </summary>
		private void TareWeight(string weight)
		{
			_commandResponseHandle = new AutoResetEvent(false);
			_tareSucceeded = false;
			_commandSender.HandleMettlerCommands(CommandType.PresetTareValue, weight);
            _commandResponseHandle.WaitOne();
            if (!_tareSucceeded)
            {
                throw new ScaleUnstableException("Scale Unstable");
            }
        }
		private void RegisterForResponseEvents()
		{
			_dispatcher.UnableToTareReceived += OnUnableToTare;
			_dispatcher.TareSuccessEvent += OnTareSuccess;
		}
		private void UnregisterResponseEvents()
		{
			_dispatcher.UnableToTareReceived -= OnUnableToTare;
			_dispatcher.TareSuccessEvent -= OnTareSuccess;
		}
        private void OnTareSuccess()
        {
            _tareSucceeded = true;
            _commandResponseHandle.Set();
        }

        /// <summary>
        /// Releases the waiting attempt while leaving the flag false, which turns into a retry.
        /// </summary>
        private void OnUnableToTare()
		{
            _commandResponseHandle.Set();
        }
	}
}
