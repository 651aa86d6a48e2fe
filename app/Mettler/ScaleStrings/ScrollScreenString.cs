/*
 * Yields fixed-width windows of a text for a narrow display, rotating it one character per step.
 * Text that fits after trimming is returned once, unchanged. Longer text gets trailing spaces and
 * is rotated left on every MoveNext.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace MITEVEX.PaintScale.Mettler.ScaleStrings
{
    public class ScrollScreenString : IEnumerator<string>, IEnumerable<string>
    {
        private readonly string _trimmedText;
        private readonly int _screenSize;
        private readonly int _paddingAmount;
        private readonly StringBuilder _stringBuilder;
        private bool _isStarted;

        public ScrollScreenString(string inputText = "", int screenSize = 0, int? paddingAmount = null)
        {
            _trimmedText = inputText.Trim();
            if (_trimmedText.Length <= screenSize)
            {
                // Fitting text sets the width to its own length, so the first window is the whole
                // text and later MoveNext calls return false.
                _stringBuilder = new StringBuilder(_trimmedText);
                _screenSize = _stringBuilder.Length;
                return;
            }
            if (string.IsNullOrWhiteSpace(_trimmedText) && screenSize > 0)
            {
                _stringBuilder = new StringBuilder();
                _screenSize = 0;
                return;
            }

            _stringBuilder = new StringBuilder(_trimmedText);
            // Default padding is one less than the width, so width 12 adds 11 spaces between the
            // end of the text and its restart.
            _paddingAmount = paddingAmount ?? Math.Max(screenSize - 1, 0);
            _stringBuilder.Append(' ', _paddingAmount);
            _screenSize = screenSize;
        }

        public IEnumerator<string> GetEnumerator()
        {
            return this;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
        }

        public bool MoveNext()
        {
            if (!_isStarted)
            {
                _isStarted = true;
                return true;
            }

            // For longer text the buffer length never changes, so these checks never stop it.
            // "ABCDEFGH" at width 5 gives ABCDE, BCDEF and so on, returning to ABCDE after 12
            // steps.
            if (_stringBuilder.Length == 0) return false;
            if (_stringBuilder.Length <= _screenSize) return false;
            // Rotates left by copying the first character to the end and then removing it.
            _stringBuilder.Append(_stringBuilder[0]);
            _stringBuilder.Remove(0, 1);
            return true;
        }

        public void Reset()
        {
            _isStarted = false;
            _stringBuilder.Clear();
            _stringBuilder.Append(_trimmedText);
            // Text that fit in the constructor got no padding, so none is added back here.
            if (_trimmedText.Length == _screenSize) return;
            _stringBuilder.Append(' ', _paddingAmount);
        }

        public string Current
        {
            get
            {
                if (!_isStarted) throw new InvalidOperationException();
                // Returns the first _screenSize characters of the rotated buffer.
                return _stringBuilder.ToString(0, _screenSize);
            }
        }

        object IEnumerator.Current => Current;
    }
}
