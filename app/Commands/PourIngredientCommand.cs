/*
 * Guides the pour of one ingredient. It shows the ingredient's name on the scale, presets the tare
 * to the running tare plus the amount still needed, and blocks until a scale key arrives. The
 * stable weight read next is added to the ingredient's poured total and to the payload's
 * cumulative tare, so the next ingredient's preset starts from there. An Abort key leads to a
 * confirm prompt and a zero pour leads to a skip prompt. A completed pour ends with a
 * recalculation check, and that result, like skips and aborts, is raised through BatchEvent.
 */
using System;
using System.Globalization;
using MITEVEX.PaintScale.Domain;
using MITEVEX.PaintScale.Events;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.MettlerToledo;
using MettlerToledoCommands = MITEVEX.PaintScale.MettlerToledo.MettlerToledoCommands;
using MITEVEX.PaintScale.Properties;

namespace MITEVEX.PaintScale.Commands
{
    public class PourIngredientCommand : BatchCommandBase, IIngredientCommand, IBatchFlowCommand
    {
        public event EventHandler<BatchEventArgs> BatchEvent;

        private readonly IRecalcHandler _recalcHandler;
        private readonly IConfirmationManager _confirmationManager;
        /// <summary>
        /// The ingredient taken from the payload at the start of each execution, read by the helper
        /// methods.
        /// </summary>
        private Ingredient _currentIngredient;
        private readonly IWeightRetriever _weightRetriever;
        /// <summary>
        /// The key handler sets this when Abort is pressed. It is cleared before each wait, so only
        /// a key from the current wait counts.
        /// </summary>
        private bool _askForAbort;
        private ITareWeightSetter _tareWeightSetter;

        public PourIngredientCommand(IScaleCommandSender commandSender, IScaleResponseDispatcher dispatcher, ILogger logger, IRecalcHandler recalcHandler, IConfirmationManager confirmationManager, IWeightRetriever weightRetriever, ITareWeightSetter tareWeightSetter)
            : base(commandSender, dispatcher, logger)
        {
            _recalcHandler = recalcHandler;
            _confirmationManager = confirmationManager;
            _weightRetriever = weightRetriever;
            _tareWeightSetter = tareWeightSetter;
        }

        protected override void OnCommandExecute()
        {
            var ingredientsLeftToPour = true;
            var skippingCurrentIngredient = false;
            _currentIngredient = CommandPayload.GetNextIngredient();
            bool aborting = false;

            while (ingredientsLeftToPour)
            {
                _commandSender.HandleMettlerCommands(MettlerToledoCommands.CommandType.DisplayText, _currentIngredient.DisplayName);
                // Example: a cumulative tare of 250.0 with 40.0 remaining presets 290.0, so a
                // stable reading of 0 is later recorded as 40.0 poured.
                var presetTareWeight = CommandPayload.CumulativeTareValue + _currentIngredient.RemainingAmountInGrams;
                SetPresetTareWeight(presetTareWeight);

                _askForAbort = false;
                // Blocks on the base wait handle until OnIngredientKeyPressed releases it on any
                // scale key.
                WaitForKeyPress();

                if (_askForAbort)
                {
                    aborting = AskForAbortConfirmation();
                    // A declined abort returns to the top of the loop, which shows the name again
                    // and presets the tare again before waiting.
                    if (!aborting) continue;
                    // The weight already poured is recorded before Cleanup and the Abort event.
                    UpdateIngredientPouredWeights(_weightRetriever.MustGetStableWeight());
                    Cleanup();
                    OnBatchEvent(new BatchEventArgs { EventType = BatchEventType.Abort });
                    break;
                }

                var stableWeight = _weightRetriever.MustGetStableWeight();
                UpdateIngredientPouredWeights(stableWeight); //save this to the current ingredient
                // A null or zero total means nothing has been poured for this ingredient yet.
                if (_currentIngredient.ActualAmountInGrams.GetValueOrDefault(decimal.Zero) == decimal.Zero)
                {
                    // The handler is detached while prompting, so keys that answer the prompt
                    // neither set the abort flag nor release the wait handle.
                    _dispatcher.KeyPressed -= OnIngredientKeyPressed;
                    var confirm = _confirmationManager.PromptForConfirm(Resources.ContinueMessage);
                    _dispatcher.KeyPressed += OnIngredientKeyPressed;
                    // Only No keeps the loop waiting for a pour. Yes marks the ingredient as
                    // skipped and raises the skip event.
                    ingredientsLeftToPour = confirm == Confirm.No;
                    if (confirm == Confirm.Yes)
                    {
                        skippingCurrentIngredient = true;
                        OnBatchEvent(new BatchEventArgs {EventType = BatchEventType.IngredientSkipped, IngredientTargetAmountInGrams = _currentIngredient.TargetAmountInGrams, IngredientDisplayName = _currentIngredient.DisplayName, BatchId = CommandPayload.Batch.Id}); 
                    }
                }
                else
                {
                    ingredientsLeftToPour = false;
                }
            }

            // Every path that reaches this line has run UpdateIngredientPouredWeights, so
            // ActualAmountInGrams has a value for CheckForRecalc to read.
            if (!skippingCurrentIngredient && !aborting)
            {
                CheckForRecalc(_currentIngredient);
            }
        }

        private void SetPresetTareWeight(decimal weight)
        {
            // Rounds to one decimal and formats without trailing zeros, so 290.04 is sent as "290"
            // and 288.46 as "288.5".
            string weightString = FormattedWeight(Math.Round(weight, 1));

            _tareWeightSetter.MustSetTareWeight(weightString);
        }

        private static string FormattedWeight(decimal weight)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:0.##}", weight);
        }

        private void UpdateIngredientPouredWeights(decimal scaleStableWeight)
        {
            Console.WriteLine("Scale stable weight: {0}",scaleStableWeight);
            // The remaining amount is added to the reading. With 40.0 remaining, a stable reading
            // of -1.5 records 38.5 poured.
            var stableWeight = Math.Round(_currentIngredient.RemainingAmountInGrams + scaleStableWeight, 1);
            AddPouredWeightToActual(_currentIngredient, stableWeight);
            // Adding the poured weight to the cumulative tare makes the next preset build on the
            // new total, for example 250.0 + 38.5 = 288.5.
            CommandPayload.CumulativeTareValue = CommandPayload.CumulativeTareValue + Math.Round(stableWeight, 1);
            Console.WriteLine($"ingredient poured weight: {CommandPayload.CurrentIngredient.DisplayName}:{stableWeight}");

        }

        protected override void Setup()
        {
            _dispatcher.KeyPressed += OnIngredientKeyPressed;
        }

        /// <summary>
        /// Any key releases the waiting loop, and only Abort also sets the flag that the loop
        /// checks after it wakes.
        /// </summary>
        private void OnIngredientKeyPressed(object sender, ScaleKeyPress keyPressed)
        {
            if (keyPressed == ScaleKeyPress.Abort)
            {
                _askForAbort = true;
            }
            _keyPressWaitHandle.Set();
        }

        private bool AskForAbortConfirmation()
        {
            var shouldAbort = false;
            // The same detach and reattach as the skip prompt keeps confirmation keys out of the
            // ingredient handler. Only Yes confirms the abort.
            _dispatcher.KeyPressed -= OnIngredientKeyPressed;
            var confirm = _confirmationManager.PromptForConfirm(Resources.AbortMessage);
            _dispatcher.KeyPressed += OnIngredientKeyPressed;
            if (confirm == Confirm.Yes)
            {
                shouldAbort = true;
            }
            return shouldAbort;
        }

        protected override void TearDown()
        {
            _dispatcher.KeyPressed -= OnKeyPressed;
            _dispatcher.KeyPressed -= OnIngredientKeyPressed;
        }

        private void CheckForRecalc(Ingredient currentIngredient)
        {
            // Detached during the check, so keys pressed meanwhile are not taken as ingredient
            // keys.
            _dispatcher.KeyPressed -= OnIngredientKeyPressed;

            // Both weights are rounded to one decimal before comparison, so a target of 40.04 and
            // a pour of 39.96 both become 40.0.
            var target = Math.Round(currentIngredient.TargetAmountInGrams, 1);
            var poured = Math.Round(currentIngredient.ActualAmountInGrams.Value, 1);

            BatchEventType recalcType = _recalcHandler.CheckForRecalc(target, poured, currentIngredient.SortOrder, currentIngredient.ActualRecorded);

            // NoRecalcOrRetry raises nothing. Any other type is passed unchanged to BatchEvent
            // listeners.
            if (recalcType != BatchEventType.NoRecalc)
            {
                OnBatchEvent(new BatchEventArgs { EventType = recalcType });
            }
            _dispatcher.KeyPressed += OnIngredientKeyPressed;
        }

        private void OnBatchEvent(BatchEventArgs batchEventArgs)
        {
            BatchEvent?.Invoke(this, batchEventArgs);
        }

        private void AddPouredWeightToActual(Ingredient currentIngredient, decimal stableWeight)
        {
            // Adds to the previous total, where null counts as zero, so readings from repeated
            // waits for one ingredient accumulate.
            CommandPayload.CurrentIngredient.ActualAmountInGrams = currentIngredient.ActualAmountInGrams.GetValueOrDefault(decimal.Zero) + stableWeight;
        }
    }
}
