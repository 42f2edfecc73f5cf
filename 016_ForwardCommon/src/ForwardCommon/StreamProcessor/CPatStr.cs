/*
 * Finds a byte pattern in a stream fed one byte at a time. Set installs the pattern and clears
 * progress, and Find returns true on the byte that completes it. The partial-match flags carry
 * over between calls.
 */
using System;

namespace ForwardCommon.StreamProcessor
{
    class CPatStr
    {
        byte[] _pattern = new byte[0];
        /// <summary>
        /// _matches[i] is true when the last bytes fed match the pattern up to and including index
        /// i.
        /// </summary>
        bool[] _matches = new bool[0];
        int _length;
        /// <summary>
        /// Highest index matched on the last byte; it limits how far the next Find has to look.
        /// </summary>
        int _maxMatch;

        /// <summary>
        /// Assign a pattern to be searched for
        /// </summary>
        /// <param name="pattern">
        /// A pattern to be searched for
        /// </param>
        public void Set(byte[] pattern)
        {
            if (pattern == null)
                throw new ArgumentNullException();

            _pattern = pattern;
            _length = _pattern.Length;
            _matches = new bool[_length];
            _maxMatch = 0;
        }

        /// <summary>
        /// Example with pattern "ab": after 'a', _matches[0] becomes true; then 'b' matches index
        /// 1, the last index, so Find returns true.
        /// </summary>
        public bool Find(byte b)
        {
            if (_length > 0)
            {
                int i;
                int firstMatch = Math.Min(_maxMatch + 1, _length - 1);
                _maxMatch = 0;
                // Goes downward so that _matches[i - 1] still holds the state from the previous
                // byte when index i reads it.
                for (i = firstMatch; i >= 0; i--)
                {
                    if (i == 0 || _matches[i - 1])
                    {
                        if (b == _pattern[i])
                        {
                            if (i == _length - 1)
                            {
                                // After a full match all progress is cleared, so overlapping
                                // matches are not found.
                                Array.Clear(_matches, 0, _matches.Length);
                                return true;
                            }
                            _matches[i] = true;
                            _maxMatch = Math.Max(_maxMatch, i);
                            continue;
                        }
                    }
                    _matches[i] = false;
                }
            }
            return false;
        }

        public byte[] GetPattern()
        {
            // Returns a copy, so callers cannot change the pattern in use.
            return _pattern.Clone() as byte[];
        }
    }
}
