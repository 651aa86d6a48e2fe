/*
 * Turns raw serial characters into parsed responses. Characters build up in a shared StringBuilder
 * until a line feed arrives. The buffer is then split into lines, and each line is parsed by
 * Response.FromString. Key-release and long-press replies go to the key-press queue, and every
 * other reply goes to the response queue that the device's command loop reads.
 */
using System;
using System.Collections.Concurrent;
using System.IO.Ports;
using System.Text;
using MITEVEX.PaintScale.Mettler.ScaleStrings;

namespace MITEVEX.PaintScale.Mettler.BackgroundWorker
{
    public class SerialPortReader
    {
        /// <summary>
        /// Holds characters since the last line feed. The owner supplies it, so its contents
        /// persist between events.
        /// </summary>
        private readonly StringBuilder _builder;
        private readonly BlockingCollection<KeyPress> _keyPresses;

        private readonly BlockingCollection<Response> _responses;

        public SerialPortReader(BlockingCollection<Response> responses, StringBuilder builder, BlockingCollection<KeyPress> keyPresses)
        {
            _responses = responses;
            _builder = builder;
            _keyPresses = keyPresses;
        }


        public void SerialPortOnDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Reads only what is buffered at this moment, which may be part of a line or several
            // lines.
            var bytesRead = ((SerialPort)sender).BytesToRead;
            var serialVal = new char[bytesRead];
            ((SerialPort)sender).Read(serialVal, 0, bytesRead);

            foreach (var characterRead in serialVal)
            {
                // Zero characters are not stored, but they still reach the line-feed check below.
                if (characterRead != 0)
                {
                    _builder.Append(characterRead);
                }

                if (characterRead != '\n') continue;

                    // Splitting on both CR and LF and removing empty entries means "S S 1.0 g\r\n"
                    // gives one entry and blank lines give none.
                    var responses = _builder.ToString().Split(new[] { '\r', '\n' },
                        StringSplitOptions.RemoveEmptyEntries);
                foreach (var response in responses)
                {
                    try
                    {
                        var scaleResponse = Response.FromString(response);
                        if (scaleResponse.Type == ResponseType.KeyLongPress ||
                            scaleResponse.Type == ResponseType.KeyRelease)
                        {
                            // If a bounded key queue refuses the add, one queued key press is
                            // taken out to make room so the newest press is kept.
                            if (!_keyPresses.TryAdd((KeyPress) scaleResponse))
                            {
                                _keyPresses.TryTake(out _);
                                _keyPresses.TryAdd((KeyPress) scaleResponse);
                            }
                        }
                        else
                        {
                            _responses.Add(scaleResponse);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(@"string was " + response);
                        // The rethrow leaves both loops, so later lines from this buffer are not
                        // queued and the buffer is not cleared.
                        throw new NotImplementedException("Need to handle bad port data port", ex);
                    }
                }
                // Runs at each line feed, so characters after it in the same read start the next
                // line.
                _builder.Clear();
            }
        }

    }
}
