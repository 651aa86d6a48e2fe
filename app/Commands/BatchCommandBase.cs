/*
 * Base for one step in a chain of batch commands. Each step runs its setup, its own work and its
 * teardown, then marks the current ingredient as recorded and calls the next step with the same
 * payload. The whole chain therefore runs nested inside the first step's Execute call.
 */
using System;
using System.Threading;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.MettlerToledo;

namespace MITEVEX.PaintScale.Commands
{
	public abstract class BatchCommandBase : IBatchFlowCommand
	{
		protected IScaleCommandSender _commandSender;
		protected IScaleResponseDispatcher _dispatcher;
		/// <summary>
		/// Per-command gate that the default key handler opens on any key press.
		/// </summary>
		protected AutoResetEvent _keyPressWaitHandle = new AutoResetEvent(false);
		protected ILogger _logger;

		public event Action BatchCompleted;
		public event Action BatchCancelled;
		protected BatchCommandBase(IScaleCommandSender commandSender, IScaleResponseDispatcher dispatcher, ILogger logger)
		{
			_commandSender = commandSender;
			_dispatcher = dispatcher;
			_logger = logger;
		}

		/// <summary>
		/// Marking runs after TearDown, whether or not the subclass work touched the ingredient. A
		/// null CurrentIngredient is skipped.
		/// </summary>
		public void Execute(ICommandPayload commandPayload)
		{
			CommandPayload = commandPayload;
			Setup();
			OnCommandExecute();
			TearDown();
			MarkIngredientDone();
			NextCommand?.Execute(commandPayload);
		}
		/// <summary>
		/// Walks forward through the chain, cleaning each later step and cutting the link, then
		/// tears this step down.
		/// </summary>
		public void Cleanup()
		{
			if (NextCommand != null)
			{
				NextCommand.Cleanup();
				NextCommand = null;
			}
			TearDown();
		}
		public IBatchFlowCommand NextCommand { get; set; }
		protected ICommandPayload CommandPayload { get; set; }
		protected abstract void Setup();
		protected abstract void TearDown();
		protected abstract void OnCommandExecute();
		protected virtual void OnBatchCancelled()
		{
			BatchCancelled?.Invoke();
		}
		protected virtual void OnBatchCompleted()
		{
			BatchCompleted?.Invoke();
		}
		/// <summary>
		/// Blocks until some key press sets the handle; subclasses override the handler to filter
		/// keys.
		/// </summary>
		protected virtual void WaitForKeyPress()
		{
			_keyPressWaitHandle.WaitOne();
		}
		protected virtual void OnKeyPressed(object sender, ScaleKeyPress key)
		{
			_keyPressWaitHandle.Set();
		}
		private void MarkIngredientDone()
		{
			if (CommandPayload.CurrentIngredient != null)
			{
				CommandPayload.CurrentIngredient.ActualRecorded = true;
			}
		}
	}
}
