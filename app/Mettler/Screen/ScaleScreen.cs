/*
 * Turns each mixing event into what the balance should show and what its two upper keys should do.
 * GetScreenForEvent picks prompt text by event type, and for the Panda or Mettler model where the
 * wording differs. Each key is bound to a command carrying the event's BatchId. HandleKeyPress
 * later looks up a pressed key in that map. Keys that are not mapped, or screens without a map,
 * yield a new DoNothingCommand.
 */
using MITEVEX.PaintScale.Domain;
using MITEVEX.PaintScale.Mettler.ScaleStrings;
using MITEVEX.PaintScale.UserInterface;
using System.Collections.Generic;
using System.Linq;
using static MITEVEX.PaintScale.Mettler.ScaleStrings.KeyPress;

namespace MITEVEX.PaintScale.Mettler.Screen
{
    public class ScaleScreen : IScaleScreen
    {
        /// <summary>
        /// Null when a screen has no key bindings. HandleKeyPress checks HandlesKeyPress first, so
        /// it never reads a null map.
        /// </summary>
        private readonly Dictionary<ScaleKeyPress, IUserCommand> _keyPressMappingsForScreen;

        /// <summary>
        /// Sets no HandlesKeyPress, so it stays false and HandleKeyPress returns DoNothingCommand
        /// even when a map is passed.
        /// </summary>
        public ScaleScreen(string displayScreen, string displaySecondaryScreen,
            Dictionary<ScaleKeyPress, IUserCommand> keyPressMappingsForScreen = null)
        {
            DisplayScreen = displayScreen;
            DisplaySecondaryScreen = displaySecondaryScreen;
            _keyPressMappingsForScreen = keyPressMappingsForScreen;
        }

        /// <summary>
        /// Leaves DisplayScreen null, which makes IsWeightScreen true. HandlesKeyPress is true only
        /// for a non-null, non-empty map.
        /// </summary>
        public ScaleScreen(string displaySecondaryScreen,
            Dictionary<ScaleKeyPress, IUserCommand> keyPressMappingsForScreen = null)
        {
            DisplaySecondaryScreen = displaySecondaryScreen;
            _keyPressMappingsForScreen = keyPressMappingsForScreen;
            HandlesKeyPress = _keyPressMappingsForScreen?.Any() ?? false;
        }

        public string DisplayScreen { get; }
        public string DisplaySecondaryScreen { get; }

        public bool IsWeightScreen => DisplayScreen == null;
        public bool HandlesKeyPress { get; }
        /// <summary>
        /// Returns the exact command instance stored in the map, so repeated presses of one key on
        /// the same screen return the same object.
        /// </summary>
        public IUserCommand HandleKeyPress(ScaleKeyPress keyPress)
        {
            if (!HandlesKeyPress)
            {
                return new DoNothingCommand();
            }

            if (_keyPressMappingsForScreen.ContainsKey(keyPress))
            {
                return _keyPressMappingsForScreen[keyPress];
            }

            return new DoNothingCommand();
        }

        public static ScaleScreen GetScreenForEvent(IUserEvent batchEvent, ScaleModel scaleModel)
        {
            switch (batchEvent)
            {
                //recipe scan occurs
                case BatchMixStartedEvent e:
                    // At the start of a batch, the upper left key tares the placed container and
                    // the upper right key puts the batch off for later.
                    return new ScaleScreen(Constants.PlaceContainer, new Dictionary<ScaleKeyPress, IUserCommand>
                    {
                        {ScaleKeyPress.UpperLeft, new TareWeightCommand(e?.BatchId ?? default)},
                        {ScaleKeyPress.UpperRight, new MixLaterBatchCommand(e?.BatchId ?? default)}
                    });
                
                // Uses the two-text constructor with no keys, so the code is shown as a non-weight
                // screen and key presses do nothing.
                case ShowRegistrationCode e:
                    return new ScaleScreen(e.RegistrationCode, e.Label);

                case PourIngredientEvent e:
                    // CurrentIngredientIndex counts from 1, so index 1 reads Ingredients[0]. A
                    // null display name is shown as an empty string.
                    var displayName = e.Ingredients[e.CurrentIngredientIndex - 1].DisplayName ?? "";
                    return new ScaleScreen(displayName, new Dictionary<ScaleKeyPress, IUserCommand>
                    {
                        {ScaleKeyPress.UpperLeft, new TareWeightCommand(e?.BatchId ?? default)},
                        {ScaleKeyPress.UpperRight, new RequestAbortCommand(e?.BatchId ?? default)}
                    });
                case OverpourEvent e:
                    // Recalculation wording depends on the model. The upper left key sends
                    // OverpourCommand with true and the upper right key sends it with false.
                    var prompt = scaleModel == ScaleModel.Panda ? Constants.PandaRecalcText : Constants.MettlerRecalcText;
                    return new ScaleScreen(prompt, new Dictionary<ScaleKeyPress, IUserCommand>
                    {
                        {ScaleKeyPress.UpperLeft, new OverpourCommand(e?.BatchId ?? default, true)},
                        {ScaleKeyPress.UpperRight, new OverpourCommand(e?.BatchId ?? default, false)}
                    });
                case UnderpourEvent e:
                    // Only when the first ingredient is underpoured and nothing has been recorded
                    // yet does the upper left key lead to UnderpourConfirmCommand. In every other
                    // underpour case both keys send UnderpourCommand.
                    if (e.CurrentIngredientIndex == 1 && !e.Ingredients.Any(i => i.ActualRecorded))
                    {
                        var actualContinuePromptText = scaleModel == ScaleModel.Panda
                            ? Constants.PandaUnderpourPrompt
                            : Constants.MettlerUnderpourPrompt;

                        return new ScaleScreen(actualContinuePromptText, new Dictionary<ScaleKeyPress, IUserCommand>
                        {
                            {ScaleKeyPress.UpperLeft, new UnderpourConfirmCommand(e?.BatchId ?? default, true)},
                            {ScaleKeyPress.UpperRight, new UnderpourCommand(e?.BatchId ?? default, false, false)}
                        });
                    }

                    // In this later case both keys send UnderpourCommand with false as the first
                    // flag, and they differ only in the last flag.
                    var continuePromptText = scaleModel == ScaleModel.Panda
                        ? Constants.PandaUnderpourContinuePrompt
                        : Constants.MettlerUnderpourContinuePrompt;

                    return new ScaleScreen(continuePromptText, new Dictionary<ScaleKeyPress, IUserCommand>
                    {
                        {ScaleKeyPress.UpperLeft, new UnderpourCommand(e?.BatchId ?? default, false, true)},
                        {ScaleKeyPress.UpperRight, new UnderpourCommand(e?.BatchId ?? default, false, false)}
                    });

                // Reuses the overpour recalculation text. The two keys send UnderpourCommand with
                // the flags (true, false) and (false, true).
                case UnderpourConfirmEvent e:
                    var confirmText = scaleModel == ScaleModel.Panda ? Constants.PandaRecalcText : Constants.MettlerRecalcText;
                    return new ScaleScreen(confirmText, new Dictionary<ScaleKeyPress, IUserCommand>
                    {
                        {ScaleKeyPress.UpperLeft, new UnderpourCommand(e?.BatchId ?? default, true, false)},
                        {ScaleKeyPress.UpperRight, new UnderpourCommand(e?.BatchId ?? default, false, true)},
                    });

                // The upper left key sends AbortBatchCommand with true and the upper right key
                // sends it with false. The wording depends on the model.
                case RequestAbortEvent e:
                    var abortPrompt = scaleModel == ScaleModel.Panda ? Constants.PandaRequestAbortPrompt : Constants.MettlerRequestAbortPrompt;
                    return new ScaleScreen(abortPrompt, new Dictionary<ScaleKeyPress, IUserCommand>
                    {
                        {ScaleKeyPress.UpperLeft, new AbortBatchCommand(e?.BatchId ?? default, true)},
                        {ScaleKeyPress.UpperRight, new AbortBatchCommand(e?.BatchId ?? default, false)}
                    });

                // Shows the same continue prompt as a later underpour, but its keys send
                // SkipCommand.
                case SkipIngredientEvent e:
                    var skipPrompt = scaleModel == ScaleModel.Panda ? Constants.PandaUnderpourContinuePrompt : Constants.MettlerUnderpourContinuePrompt;
                    return new ScaleScreen(skipPrompt, new Dictionary<ScaleKeyPress, IUserCommand>
                    {
                        {ScaleKeyPress.UpperLeft, new SkipCommand(e?.BatchId ?? default, true)},
                        {ScaleKeyPress.UpperRight, new SkipCommand(e?.BatchId ?? default, false)}
                    });

                // Any other event gives a weight screen with empty secondary text and no keys.
                default:
                    return new ScaleScreen(string.Empty, null);
            }
        }

    }
}
