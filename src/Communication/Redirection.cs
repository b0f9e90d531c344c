/*
 * Buffers characters between Init and Finish and watches for a four-character terminator: escape,
 * '[', any one character, then 'i'. When the terminator arrives it is stripped and
 * RedirectCompleted fires with the type given to Init. Receive then returns a copy of the captured
 * text, and Finish clears it and stops capture.
 */
using System.Collections.Generic;

namespace Evdenia.Communication
{
    internal class Redirection
    {
        private readonly List<char> _buffer = new List<char>();

        private RedirectType _currentRedirectType;
        private bool _isInitialized;

        public enum RedirectType
        {
            Print
        }

        public event RedirectCompletedEventHandler RedirectCompleted;

        public delegate void RedirectCompletedEventHandler(RedirectType type);

        public void Init(RedirectType redirectType)
        {
            _currentRedirectType = redirectType;
            _buffer.Clear();
            _isInitialized = true;
        }

        public bool Add(char ch)
        {
            if (!_isInitialized)
            {
                return true;
            }

            _buffer.Add(ch);

            // Returns true when capture is off or when this character closed the terminator, and
            // false while still buffering. The third-from-last character is never checked, so any
            // character may sit between '[' and 'i'.
            if (_buffer.Count < 4 || _buffer[_buffer.Count - 1] != 'i')
            {
                return false;
            }

            if (_buffer[_buffer.Count - 4] != 0x1B || _buffer[_buffer.Count - 3] != 0x5B)
            {
                return false;
            }

            // Remove trailing end sequence
            _buffer.RemoveRange(_buffer.Count - 4, 4);

            RedirectCompleted?.Invoke(_currentRedirectType);

            return true;
        }

        public char[] Receive()
        {
            return !_isInitialized ? new char[] { } : _buffer.ToArray();
        }

        public void Finish()
        {
            _buffer.Clear();
            _isInitialized = false;
        }
    }
}
