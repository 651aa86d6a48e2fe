/*
 * Repeats a scale action until it completes without a ScaleUnstableException, keeping the operator
 * in the loop. Each retry shows "Retrying..." on the display. Every third retry first shows
 * "Unstable - Enter" and waits for the operator to press Enter.
 */
using System;
using System.Runtime.Serialization;
using System.Threading;
using Polly;
using Polly.Retry;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.MettlerToledo;
using MITEVEX.PaintScale.MettlerToledo.MettlerToledoCommands;

namespace MITEVEX.PaintScale.Commands
{
	public class RetryExecutor : IRetryExecutor
	{
		private readonly IScaleResponseDispatcher _dispatcher;
		private readonly IScaleCommandSender _commandSender;
		/// <summary>
		/// Released by an Enter press and reset automatically once the waiting thread passes it.
		/// </summary>
		private readonly AutoResetEvent _keyPressWaitHandle = new AutoResetEvent(false);
		public RetryExecutor(IScaleCommandSender commandSender, IScaleResponseDispatcher dispatcher)
		{
			_dispatcher = dispatcher;
			_commandSender = commandSender;
		}
		public void RetryCommandForeverUntilSuccessful(Action commandToExecute)
		{
			var retryPolicy = CreateRetryForeverPolicy();
			// Exceptions other than ScaleUnstableException are not handled by the policy and reach
			// the caller.
			retryPolicy.Execute(commandToExecute);
		}
        private RetryPolicy CreateRetryForeverPolicy()
		{
			// Captured by the callback, so the count starts again at zero for every new policy,
			// one per call.
			var retryCount = 0;
			return Policy
				.Handle<ScaleUnstableException>()
				.RetryForever(
					exception =>
					{
						retryCount++;
						// With the count running 1, 2, 3, the pause happens at 3, 6, 9 and so on.
						if (ForEveryThreeRetries(retryCount))
						{
							PauseUntilUserConfirms();
						}
						_commandSender.HandleMettlerCommands(CommandType.DisplayText, "Retrying...");
					});
		}
		private static bool ForEveryThreeRetries(int retryCount)
		{
			return retryCount % 3 == 0;
		}
		/// <summary>
		/// Subscribes only for the duration of the pause, so an Enter pressed outside it never
		/// signals the handle.
		/// </summary>
		private void PauseUntilUserConfirms()
		{
			_commandSender.HandleMettlerCommands(CommandType.DisplayText, "Unstable - Enter");
			_dispatcher.KeyPressed += OnKeyPressedReceived;
			WaitForEnterKeyPress();
			_dispatcher.KeyPressed -= OnKeyPressedReceived;
		}
		private void WaitForEnterKeyPress()
		{
			_keyPressWaitHandle.WaitOne();
		}
		private void OnKeyPressedReceived(object sender, ScaleKeyPress key)
		{
			if (key == ScaleKeyPress.Enter)
			{
				_keyPressWaitHandle.Set();
			}
		}
	}
	/// <summary>
	/// Thrown by the tare and stable-weight attempts to signal an unstable scale; it is the only
	/// exception the retry policy repeats.
	/// </summary>
	[Serializable]
	internal class ScaleUnstableException : Exception
	{
		public ScaleUnstableException()
		{
		}
		public ScaleUnstableException(string message) : base(message)
		{
		}
		public ScaleUnstableException(string message, Exception innerException) : base(message, innerException)
		{
		}
		protected ScaleUnstableException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
