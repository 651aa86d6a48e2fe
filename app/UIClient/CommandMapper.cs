/*
 * Maps a UI message to a command object by an exact, case-sensitive match on its type string.
 * Payload fields are read by name, turned into text and parsed into the id and flags each
 * command's constructor takes, while commands without a payload are built with no arguments. Any
 * unmatched type yields a no-op command, so callers always get a non-null command. Bad or missing
 * payload values throw from the parse calls instead.
 */
using System;
using Newtonsoft.Json;
using MITEVEX.PaintScale.UserInterface;

namespace MITEVEX.PaintScale.UIClient
{
    public class CommandMapper : ICommandMapper
    {
        /// <summary>
        /// Parsing through ToString lets a value arrive as a number or as text: a BatchId of 42 or
        /// "42" both give 42, while "42.5" or an empty value makes int.Parse throw a
        /// FormatException that leaves this method.
        /// </summary>
        public IUserCommand FromMessage(Message message)
        {
            switch (message.Type)
            {
                case "CheckRegistrationCompletedCommand":
                    return new CheckRegistrationCompletedCommand();

                case "RegistrationCompletedAcknowledgedCommand":
                    return new RegistrationCompletedAcknowledgedCommand();


                case "GetScaleStatusCommand":
                    return new CustomUserActions.Commands.GetScaleStatusCommand();

                case "SelectBatchCommand":
                {
                    int batchId = int.Parse(message.Payload.BatchId.ToString());
                    return new SelectBatchCommand(batchId);
                }

                case "CloseBatchCommand":
                {
                    var aborted = bool.Parse(message.Payload.Aborted.ToString());
                    return new CloseBatchCommand(aborted);
                }

                case "TareWeightCommand":
                {
                    int batchId = int.Parse(message.Payload.BatchId.ToString());
                    return new TareWeightCommand(batchId);
                }


                case "UnderpourCommand":
                {
                    int batchId = int.Parse(message.Payload.BatchId.ToString());
                    // bool.Parse accepts "True" or "false" in any letter case and ignores
                    // surrounding spaces, but "1" or "yes" throw.
                    var shouldRecalculate = bool.Parse(message.Payload.ShouldRecalculate.ToString());
                    var shouldAdvance = bool.Parse(message.Payload.ShouldAdvance.ToString());
                    return new UnderpourCommand(batchId, shouldRecalculate, shouldAdvance);
                }

                case "MixLaterBatchCommand":
                {
                    int batchId = int.Parse(message.Payload.BatchId.ToString());
                    return new MixLaterBatchCommand(batchId);
                }

                case "AbortBatchCommand":
                {
                    int batchId = int.Parse(message.Payload.BatchId.ToString());
                    var shouldAbort = bool.Parse(message.Payload.ShouldAbort.ToString());
                    return new AbortBatchCommand(batchId, shouldAbort);
                }

                case "RequestAbortCommand":
                {
                    int batchId = int.Parse(message.Payload.BatchId.ToString());
                    return new RequestAbortCommand(batchId);
                }

                case "SkipCommand":
                {
                    int batchId = int.Parse(message.Payload.BatchId.ToString());
                    var shouldSkip = bool.Parse(message.Payload.ShouldSkip.ToString());
                    return new SkipCommand(batchId, shouldSkip);
                }

                case "OverpourCommand":
                {
                    int batchId = int.Parse(message.Payload.BatchId.ToString());
                    var shouldRecalculate = bool.Parse(message.Payload.ShouldRecalculate.ToString());
                    return new OverpourCommand(batchId, shouldRecalculate);
                }
                case "BootInternetScaleCommand":
                    return new CustomUserActions.Commands.BootInternetScaleCommand();

                // Unknown or misspelled types, and a null type, land here.
                default:
                    return new DoNothingCommand();
            }
        }
    }
}
