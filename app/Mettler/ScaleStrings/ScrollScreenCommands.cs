/*
 * Produces the display commands that draw one screen, scrolling an upper and a lower line. It
 * drives two ScrollScreenString enumerators and alternates between them: a top-line command, or
 * DisplayWeight on a weight screen, then a bottom-line command. Once one line finishes, only the
 * other keeps advancing. The object is its own enumerator, so enumerating it twice shares state,
 * and Reset returns both lines to their start.
 */
using MITEVEX.PaintScale.Mettler.Screen;
using System;
using System.Collections;
using System.Collections.Generic;

namespace MITEVEX.PaintScale.Mettler.ScaleStrings
{
    public class ScrollScreenCommands : IEnumerator<Command>, IEnumerable<Command>
    {
        private readonly ScrollScreenString _bottomText;

        private readonly ScrollScreenString _topText;
        /// <summary>
        /// _sendBottomTextNow chooses which line Current reports. The Done flags mark a line that
        /// has no more scroll steps.
        /// </summary>
        private bool _bottomTextDone;
        private bool _isStarted;
        private bool _sendBottomTextNow;
        private bool _topTextDone;

        public ScrollScreenCommands(IScaleScreen scaleScreen, bool isPanda = false)
        {
            if (isPanda)
            {
                // With isPanda, both lines are upper-cased and the bottom line is 12 wide;
                // otherwise it is 25 wide. A weight screen has no top text, so Current gives
                // DisplayWeight instead.
                _topText = scaleScreen.IsWeightScreen
                    ? null
                    : new ScrollScreenString(scaleScreen.DisplayScreen.ToUpper(), 12);
                _bottomText = new ScrollScreenString(scaleScreen.DisplaySecondaryScreen.ToUpper(), 12);
            }
            else
            {
                _topText = scaleScreen.IsWeightScreen ? null : new ScrollScreenString(scaleScreen.DisplayScreen, 12);
                _bottomText = new ScrollScreenString(scaleScreen.DisplaySecondaryScreen, 25);
            }

            _topTextDone = false;
            _sendBottomTextNow = false;
            _bottomTextDone = false;
        }

        public IEnumerator<Command> GetEnumerator()
        {
            return this;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            _topText?.Dispose();
            _bottomText.Dispose();
        }

        public bool MoveNext()
        {
            if (!_isStarted)
            {
                // The first call primes both lines and yields the top command, with both lines at
                // their first window.
                _isStarted = true;
                _topText?.MoveNext();
                _bottomText?.MoveNext();
                return true;
            }

            if (_sendBottomTextNow)
            {
                // After a bottom step, if the top line has finished, enumeration goes on only
                // while the bottom still scrolls. Otherwise the next call moves the top line
                // again.
                _bottomTextDone = !_bottomText.MoveNext();
                if (_topTextDone)
                {
                    _sendBottomTextNow = !_bottomTextDone;
                    return _sendBottomTextNow;
                }

                _sendBottomTextNow = false;
                return true;
            }

            // With no top text this is true. A weight screen with a short bottom line therefore
            // yields DisplayWeight, then one DisplaySecondaryText, then false.
            _topTextDone = _topText?.MoveNext() != true;
            // Once the bottom line has finished, only the top line advances here, and the sequence
            // ends when the top finishes too.
            if (_bottomTextDone) return !_topTextDone;
            _sendBottomTextNow = !_bottomTextDone;
            return _sendBottomTextNow;
        }

        public void Reset()
        {
            _topText?.Reset();
            _bottomText.Reset();
            _isStarted = false;
            _sendBottomTextNow = false;
            _topTextDone = false;
            _bottomTextDone = false;
        }

        public Command Current
        {
            get
            {
                if (!_isStarted) throw new InvalidOperationException();
                // Each read builds a new Command from the current window of the chosen line.
                if (_sendBottomTextNow)
                    return new Command(CommandType.DisplaySecondaryText, _bottomText.Current);
                return _topText != null
                    ? new Command(CommandType.DisplayText, _topText?.Current)
                    : new Command(CommandType.DisplayWeight);
            }
        }

        object IEnumerator.Current => Current;
    }
}
