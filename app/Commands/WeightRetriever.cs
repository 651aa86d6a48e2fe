/*
 * Asks the scale for a stable weight and repeats the request through the retry executor until one
 * arrives. Each attempt sends the stable command, blocks until a stable or unstable response, and
 * throws to trigger a retry on an unstable one. The last weight string received is parsed into a
 * decimal after the retry loop ends.
 */
using System.Globalization;
using System.Threading;
using Polly;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.MettlerToledo;
using MITEVEX.PaintScale.MettlerToledo.MettlerToledoCommands;

namespace MITEVEX.PaintScale.Commands
{
	public class WeightRetriever : IWeightRetriever
	{
		private readonly IScaleCommandSender _commandSender;
		private AutoResetEvent _stableWeightCommandResponseHandle;
		private string _scaleStableWeight;
		private readonly IScaleResponseDispatcher _dispatcher;
		private bool _stableWeightReceived;
		private readonly IRetryExecutor _retryExecutor;

		public WeightRetriever(IScaleCommandSender commandSender, IScaleResponseDispatcher dispatcher, IRetryExecutor retryExecutor)
		{
			_dispatcher = dispatcher;
			_commandSender = commandSender;
			_retryExecutor = retryExecutor;
		}
		/// <summary>
		/// The weight text must use a period as decimal separator: "12.50" gives 12.50, while
		/// "12,50" makes Parse throw.
		/// </summary>
		public decimal MustGetStableWeight()
		{
			RegisterForScaleEvents();
			_retryExecutor.RetryCommandForeverUntilSuccessful(GetStableWeight);
			UnregisterScaleEvents();
			return decimal.Parse(_scaleStableWeight, CultureInfo.InvariantCulture);
		}
		/// <summary>
		/// The signal and flag are reset on every attempt, and the command carries an empty
		/// argument. The wait has no timeout, so only a dispatcher response ends it.
		/// </summary>
		private void GetStableWeight()
		{
			_stableWeightCommandResponseHandle = new AutoResetEvent(false);
			_stableWeightReceived = false;
			_commandSender.HandleMettlerCommands(CommandType.SendStableWeightValue, "");
			_stableWeightCommandResponseHandle.WaitOne();
			if (!_stableWeightReceived)
			{
				throw new ScaleUnstableException("Scale Unstable");
			}
		}
		private void RegisterForScaleEvents()
		{
			_dispatcher.UnstableScaleReceived += OnUnstableScaleReceived;
			_dispatcher.StableWeightReceived += OnStableWeightReceived;
		}
		private void UnregisterScaleEvents()
		{
			_dispatcher.StableWeightReceived -= OnStableWeightReceived;
			_dispatcher.UnstableScaleReceived -= OnUnstableScaleReceived;
		}
        /// <summary>
        /// Stores the raw text before releasing the waiting attempt, so the parse after the loop
        /// sees the value from the successful attempt.
        /// </summary>
        private void OnStableWeightReceived(object sender, string scaleStableWeight)
        {
            _stableWeightReceived = true;
            _scaleStableWeight = scaleStableWeight;
            _stableWeightCommandResponseHandle.Set();
        }
        private void OnUnstableScaleReceived()
        {
	        _stableWeightReceived = false;
            _stableWeightCommandResponseHandle.Set();
        }
	}
}
