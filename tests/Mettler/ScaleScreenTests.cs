/*
 * Tests for the scale's screens: which screen ScaleScreen.GetScreenForEvent builds for each user
 * event on each scale model, which command each key press gives on that screen, and how
 * ScrollScreenCommands turns a screen's text into display strings. Prompts supplies each prompt
 * test case, with the text the screen must show and two predicates that the commands for keys 1
 * and 2 must satisfy. Press builds its key press by parsing a "K C n" reply, so keys go through
 * the same response parsing as scale traffic. Scroll collects at most 40 display strings from a
 * screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MITEVEX.PaintScale.Domain;
using MITEVEX.PaintScale.Mettler.BackgroundWorker;
using MITEVEX.PaintScale.Mettler.ScaleStrings;
using MITEVEX.PaintScale.Mettler.Screen;
using MITEVEX.PaintScale.UserInterface;
using NUnit.Framework;

namespace MITEVEX.PaintScale.Tests.Mettler
{
    public class ScaleScreenTests
    {
        /// <summary>
        /// The first ingredient is "Base Red" and the second "Toner Black". firstRecorded marks the
        /// first as already recorded; the "Underpour later" case passes true and expects an
        /// UnderpourCommand where "Underpour first" expects a confirm command.
        /// </summary>
        private static List<Ingredient> Ingredients(bool firstRecorded = false) => new List<Ingredient>
        {
            new Ingredient { DisplayName = "Base Red", TargetAmountInGrams = 10, ActualRecorded = firstRecorded },
            new Ingredient { DisplayName = "Toner Black", TargetAmountInGrams = 249 }
        };

        /// <summary>The command a press of key n on the scale yields on the event's screen.</summary>
        private static IUserCommand Press(IUserEvent userEvent, ScaleModel model, int key, out IScaleScreen screen)
        {
            // A new screen is built on every call, so each key press acts on a fresh screen and
            // earlier presses cannot affect it. Only the caller's first screen is kept through the
            // out parameter.
            screen = ScaleScreen.GetScreenForEvent(userEvent, model);
            // The cast assumes that Response.FromString returns a KeyPress for this string; any
            // other response type would make the cast throw.
            return screen.HandleKeyPress(((KeyPress)Response.FromString($"K C {key}")).Key);
        }

        private static IEnumerable<TestCaseData> Prompts()
        {
            // Each event case is produced once for each model, and the model goes into the test
            // name so that the two cases get different names.
            foreach (var model in new[] { ScaleModel.Panda, ScaleModel.Mettler })
            {
                // Panda prompts end in "Yes/No" while Mettler prompts name the keys. The Mettler
                // underpour text spells ENTR where the other prompts use ENTER, and the check
                // matches the exact text.
                var panda = model == ScaleModel.Panda;
                yield return new TestCaseData(new OverpourEvent(7, "RO", 1, Ingredients()), model,
                    panda ? "Recalculate? Yes/No" : "Recalc? ENTER(Y)/ESC(N)",
                    (Func<IUserCommand, bool>)(c => c is OverpourCommand { ShouldRecalculate: true }),
                    (Func<IUserCommand, bool>)(c => c is OverpourCommand { ShouldRecalculate: false })).SetName($"Overpour {model}");
                // An underpour on ingredient 1 with nothing recorded answers key 1 with a confirm
                // step (UnderpourConfirmCommand), not with a final UnderpourCommand.
                yield return new TestCaseData(new UnderpourEvent(7, "RO", 1, Ingredients()), model,
                    panda ? "Underpour? Yes/No" : "Underpour? ENTR(Y)/ESC(N)",
                    (Func<IUserCommand, bool>)(c => c is UnderpourConfirmCommand { Underpour: true }),
                    (Func<IUserCommand, bool>)(c => c is UnderpourCommand { ShouldRecalculate: false, ShouldAdvance: false })).SetName($"Underpour first {model}");
                // Same prompt as the first-ingredient case, but with ingredient 2 and the first
                // ingredient recorded, so key 1 gives an UnderpourCommand that advances.
                yield return new TestCaseData(new UnderpourEvent(7, "RO", 2, Ingredients(firstRecorded: true)), model,
                    panda ? "Underpour? Yes/No" : "Underpour? ENTR(Y)/ESC(N)",
                    (Func<IUserCommand, bool>)(c => c is UnderpourCommand { ShouldRecalculate: false, ShouldAdvance: true }),
                    (Func<IUserCommand, bool>)(c => c is UnderpourCommand { ShouldRecalculate: false, ShouldAdvance: false })).SetName($"Underpour later {model}");
                // The confirm event asks about recalculating: key 1 recalculates without
                // advancing, and key 2 advances without recalculating.
                yield return new TestCaseData(new UnderpourConfirmEvent(7), model,
                    panda ? "Recalculate? Yes/No" : "Recalc? ENTER(Y)/ESC(N)",
                    (Func<IUserCommand, bool>)(c => c is UnderpourCommand { ShouldRecalculate: true, ShouldAdvance: false }),
                    (Func<IUserCommand, bool>)(c => c is UnderpourCommand { ShouldRecalculate: false, ShouldAdvance: true })).SetName($"Underpour recalc {model}");
                yield return new TestCaseData(new RequestAbortEvent(7), model,
                    panda ? "Abort? Yes/No" : "Abort? ENTER(Y)/ESC(N)",
                    (Func<IUserCommand, bool>)(c => c is AbortBatchCommand { ShouldAbort: true }),
                    (Func<IUserCommand, bool>)(c => c is AbortBatchCommand { ShouldAbort: false })).SetName($"Abort {model}");
                // Skipping an ingredient shows the same underpour prompt text, but its keys give
                // SkipCommand.
                yield return new TestCaseData(new SkipIngredientEvent(7, "RO", 1, Ingredients()), model,
                    panda ? "Underpour? Yes/No" : "Underpour? ENTR(Y)/ESC(N)",
                    (Func<IUserCommand, bool>)(c => c is SkipCommand { ShouldSkip: true }),
                    (Func<IUserCommand, bool>)(c => c is SkipCommand { ShouldSkip: false })).SetName($"Skip {model}");
                // With ingredient index 2 the screen shows "Toner Black", the second ingredient,
                // so the index counts from 1. Key 1 tares and key 2 asks to abort, and both
                // commands carry batch 7.
                yield return new TestCaseData(new PourIngredientEvent(7, "RO", 2, Ingredients()), model, "Toner Black",
                    (Func<IUserCommand, bool>)(c => c is TareWeightCommand { BatchId: 7 }),
                    (Func<IUserCommand, bool>)(c => c is RequestAbortCommand { BatchId: 7 })).SetName($"Pour {model}");
            }
        }

        [TestCaseSource(nameof(Prompts))]
        public void Prompt_YesOnKey1_NoOnKey2(IUserEvent userEvent, ScaleModel model, string prompt,
            Func<IUserCommand, bool> yes, Func<IUserCommand, bool> no)
        {
            // The screen captured here is the one that got key 1; it is checked below for key
            // handling and prompt text.
            Assert.That(yes(Press(userEvent, model, 1, out var screen)), Is.True);
            Assert.That(no(Press(userEvent, model, 2, out _)), Is.True);
            Assert.That(screen.HandlesKeyPress, Is.True);
            // The prompt may sit on either display line, so the test only requires one of the two
            // lines to match.
            Assert.That(new[] { screen.DisplayScreen, screen.DisplaySecondaryScreen }, Does.Contain(prompt));
            // A third key, which no prompt uses, gives a DoNothingCommand.
            Assert.That(Press(userEvent, model, 3, out _), Is.InstanceOf<DoNothingCommand>());
        }

        [Test]
        public void OtherEvents_GiveAWeightScreenWithoutKeys()
        {
            // BatchAbortedEvent is not among the prompt events, so it stands for the events that
            // fall back to a plain weight screen.
            var screen = ScaleScreen.GetScreenForEvent(new BatchAbortedEvent(7), ScaleModel.Mettler);

            Assert.That(screen.IsWeightScreen, Is.True);
            Assert.That(screen.HandlesKeyPress, Is.False);
            // Even a real key press on such a screen yields only a DoNothingCommand.
            Assert.That(screen.HandleKeyPress(KeyPress.ScaleKeyPress.UpperLeft), Is.InstanceOf<DoNothingCommand>());
        }

        /// <summary>
        /// Take(40) bounds the sequence, because a scrolling text starts over (see below) and the
        /// sequence may not end by itself.
        /// </summary>
        private static List<string> Scroll(IScaleScreen screen, bool panda) =>
            new ScrollScreenCommands(screen, panda).Take(40).Select(c => c.ScaleString).ToList();

        [Test]
        public void ScrollScreenCommands_ScrollALongTextWindowByWindowOn12And25Characters()
        {
            // The text is exactly 25 characters long. That is longer than the Panda's 12-character
            // window and exactly as long as the Mettler's 25-character window.
            var text = "Mix the clear coat slowly";
            // On the Panda the text is upper-cased, and each following string moves the
            // 12-character window one character to the right.
            var onPanda = Scroll(new ScaleScreen("Place", text), true);
            Assert.That(onPanda.Take(3), Is.EqualTo(new[] { "D \"PLACE\"", "D2 \"MIX THE CLEA\"", "D2 \"IX THE CLEAR\"" }));
            // One full cycle is 25 text positions plus 11 blanks, 36 strings in all. Index 1 + 36
            // = 37 therefore shows the first window again.
            Assert.That(onPanda[1 + 25 + 11], Is.EqualTo(onPanda[1]), "starts over after the text and 11 blanks");
            // "D2 \"\"" is the frame around an empty text, so every D2 line after the first line
            // carries exactly 12 characters between its quotes.
            Assert.That(onPanda.Skip(1).All(c => c.Length == "D2 \"\"".Length + 12), Is.True);

            // Adding " please" makes the text 32 characters, more than the Mettler's 25, so the
            // text scrolls. Case is kept, and the second window is shifted by one character with a
            // blank at the end.
            var onMettler = Scroll(new ScaleScreen("Place", text + " please"), false);
            Assert.That(onMettler.Take(3), Is.EqualTo(new[] { "D \"Place\"", "D2 \"Mix the clear coat slowly\"", "D2 \"ix the clear coat slowly \"" }));
            // Exactly 25 characters fit, so the Mettler gets one top line and one text line and
            // nothing scrolls.
            Assert.That(Scroll(new ScaleScreen("Place", text), false), Is.EqualTo(new[] { "D \"Place\"", "D2 \"" + text + "\"" }));

            // A weight screen starts with "DW" instead of a quoted top line.
            Assert.That(Scroll(ScaleScreen.GetScreenForEvent(new BatchMixStartedEvent(7), ScaleModel.Mettler), false),
                Is.EqualTo(new[] { "DW", "D2 \"Place Container\"" }));
        }
    }
}
