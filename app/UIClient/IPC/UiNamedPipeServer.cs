/*
 * Hosts a named pipe for the UI. A background loop accepts one client at a time, and for each
 * connection a NamedPipeReader chains asynchronous reads and decodes UTF-8. The reader splits each
 * completed pipe message on null characters and pushes the pieces as Message objects into
 * ServerReader. The loop recreates the pipe whenever a reader stops: on DISCONNECT, a zero-byte
 * read, a lost connection or cancellation. Dispose completes ServerReader, cancels the loop and
 * waits for it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace MITEVEX.PaintScale.UIClient.IPC
{
    public interface IUiNamedPipeServer : IDisposable
    {
        BlockingCollection<Message> ServerReader { get; }
        void Write(Message messageToWrite);
    }

    public class UiNamedPipeServer: IUiNamedPipeServer
    {
        /// <summary>
        /// Sets the size of both pipe buffers and of each read chunk. A longer pipe message arrives
        /// over several reads; for example, 10000 bytes come as 4096, 4096 and 1808.
        /// </summary>
        public const int BufferSize = 4096;
        public const string PipeName = "TrayStream";
        /// <summary>
        /// Unbounded queue that the reader callbacks fill and the device's listener consumes.
        /// </summary>
        public BlockingCollection<Message> ServerReader { get; } = new BlockingCollection<Message>();
        /// <summary>
        /// Null while no client is connected; Write then discards the message.
        /// </summary>
        private NamedPipeServerStream _server;
        private Task _readerServiceTask;
        private readonly CancellationTokenSource _listenCancellation = new CancellationTokenSource();

        public UiNamedPipeServer()
        {
            _readerServiceTask = Task.Run(() => ListenInBackgroundAsync(_listenCancellation.Token));
        }

        public void Write(Message messageToWrite)
        {
            var dataRequestBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(messageToWrite));
            // One Write call per Message, so in message mode each Message travels as a single pipe
            // message; no null terminator is added.
            _server?.Write(dataRequestBytes, 0, dataRequestBytes.Length);
        }

        public void Dispose()
        {
            // Completing ServerReader first lets its consumer's enumeration end once the queued
            // items are drained.
            ServerReader.CompleteAdding();
            _listenCancellation.Cancel();
            _readerServiceTask?.Wait();
            _readerServiceTask?.Dispose();
            _server?.Dispose();

        }

        public async Task ListenInBackgroundAsync(CancellationToken token = default(CancellationToken))
        {
            while (!token.IsCancellationRequested)
            {
                // Cleared before the next pipe is created, so writes between connections are
                // dropped instead of reaching the disposed previous pipe.
                _server = null;
                var newServer = MakeNewPipeServer();
                try
                {
                    await newServer.WaitForConnectionAsync(token);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation while waiting for a client disposes the unconnected pipe and
                    // ends the loop.
                    newServer.Dispose();
                    return;
                }

                using (_server = newServer)
                {
                    // Returns when the reader stops or the token is cancelled; the using block
                    // then disposes the pipe, and the loop accepts the next client.
                    await NamedPipeReader.StartRead(ServerReader, newServer, token);
                }
            }
        }

        private static NamedPipeServerStream MakeNewPipeServer()
        {
            var pipeSecurity = new PipeSecurity();
            // Allows the current Windows user to read and write data, attributes and extended
            // attributes, to create new instances and to read permissions.
            pipeSecurity.SetAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().User, PipeAccessRights.ReadData | PipeAccessRights.WriteData | PipeAccessRights.ReadAttributes | PipeAccessRights.WriteAttributes| 
                    PipeAccessRights.ReadExtendedAttributes | PipeAccessRights.WriteExtendedAttributes | PipeAccessRights.CreateNewInstance | PipeAccessRights.ReadPermissions, AccessControlType.Allow));

            // Message transmission mode lets the reader rely on IsMessageComplete; up to five
            // instances of this pipe name may exist.
            return NamedPipeServerStreamAcl.Create(PipeName, PipeDirection.InOut, 5, PipeTransmissionMode.Message, PipeOptions.Asynchronous, BufferSize, BufferSize, pipeSecurity);

        }

    }

    /// <summary>
    /// Per-connection read state whose callback re-arms itself with BeginRead until a stop
    /// condition cancels _sourceToCancel.
    /// </summary>
    public class NamedPipeReader : IDisposable
    {
        private readonly BlockingCollection<Message> _output;

        private readonly byte[] _buffer;
        /// <summary>
        /// One Decoder is kept across reads so that a multi-byte UTF-8 character split between two
        /// chunks still decodes correctly.
        /// </summary>
        private readonly Decoder _decoder = EncodingUtf8.GetDecoder();
        private readonly StringBuilder _stringBuilder;
        private readonly CancellationTokenSource _sourceToCancel;
        private readonly NamedPipeServerStream _server;
        public NamedPipeReader(BlockingCollection<Message> outputChannel, NamedPipeServerStream serverToRead)
        {
            _stringBuilder = new StringBuilder();
            _buffer = new byte[UiNamedPipeServer.BufferSize];
            _output = outputChannel;
            _sourceToCancel = new CancellationTokenSource();
            _server = serverToRead;
        }
        private static Encoding EncodingUtf8 => Encoding.UTF8;

        public void Dispose()
        {
            if (!_sourceToCancel.IsCancellationRequested)
                _sourceToCancel.Cancel();
            _sourceToCancel?.Dispose();
        }

        public static async Task StartRead(
            BlockingCollection<Message> outputChannel, NamedPipeServerStream server,
            CancellationToken token = default(CancellationToken))
        {
            using (var readState = new NamedPipeReader(outputChannel, server))
            {
                server.BeginRead(readState._buffer, 0, readState._buffer.Length, readState.OnReadCallback, readState);
                // An infinite Task.Delay completes only on cancellation, so this awaits whichever
                // token fires first, and WhenAny does not throw.
                await Task.WhenAny(
                    Task.Delay(Timeout.Infinite, readState._sourceToCancel.Token),
                    Task.Delay(Timeout.Infinite, token)
                );
            }
        }

        private static IEnumerable<string> MessageStringFromBuffer(StringBuilder sb)
        {
            // Splits on null characters and drops empty or whitespace-only pieces; the kept pieces
            // are not trimmed, so leading spaces stay.
            return sb.ToString().Split('\0').Where(x =>!string.IsNullOrWhiteSpace(x.Trim())).ToArray();

        }

        private void Cancel()
        {
            // A missing or already cancelled source counts as stopped, so repeated stop conditions
            // do nothing.
            if (_sourceToCancel?.IsCancellationRequested ?? true) return;
            _sourceToCancel.Cancel();
        }

        private void AppendBuffer(int bytes)
        {
            // Decoded characters accumulate in _stringBuilder until the pipe reports the message
            // as complete.
            var chars = new char[_decoder.GetCharCount(_buffer, 0, bytes)];
            _decoder.GetChars(_buffer, 0, bytes, chars, 0);
            _stringBuilder.Append(chars);
        }

        private void PushMessagesIntoBackgroundWorker(string meansDisconnect = "DISCONNECT")
        {
            foreach (var messageString in MessageStringFromBuffer(_stringBuilder))
            {       
                // The comparison with DISCONNECT uses the current culture and ignores case.
                if (messageString.Equals(meansDisconnect, StringComparison.CurrentCultureIgnoreCase))
                {
                    // Forwards a DISCONNECT message, drops the client and discards the remaining
                    // buffered text, including pieces after it; the calling callback then finds
                    // the pipe disconnected and stops the reader.
                    _output.Add(new Message { Payload = null, Type = meansDisconnect});

                    _server.Disconnect();
                    _stringBuilder.Clear();

                    return;
                }

                Message message;
                try
                {
                    message = JsonConvert.DeserializeObject<Message>(messageString);
                }
                catch
                {
                    // Text that does not deserialize into a Message is still forwarded, typed
                    // FailedToDeserializeMessage with the raw string as payload.
                    message = new Message { Payload = messageString, Type = "FailedToDeserializeMessage" };
                }
                _output.Add(message);
            }
            _stringBuilder.Clear();
        }
        private int BytesToRead(IAsyncResult asyncResult)
        {
            return _server.EndRead(asyncResult);
        }

        private void OnReadCallback(IAsyncResult result)
        {
            // A lost connection stops the reader without calling EndRead.
            if (!_server.IsConnected)
            {
                Cancel();
                return;
            }
            var bytesRead = BytesToRead(result);
            // Zero bytes read means the client closed its end.
            if (bytesRead == 0)
            {
                Cancel();
                return;
            }
            AppendBuffer(bytesRead);
            // Pushing waits for the end of a pipe message, because one message may span several
            // 4096-byte reads.
            if (_server.IsMessageComplete)
                PushMessagesIntoBackgroundWorker("DISCONNECT");
            // Re-arms the read only while connected and while ServerReader is not completed;
            // otherwise cancelling releases StartRead.
            if (_server.IsConnected && !_output.IsCompleted)
                _server.BeginRead(_buffer, 0, _buffer.Length, OnReadCallback, this);
            else
                Cancel();
        }
    }
}
