/*
 * Detects a byte pattern that arrives one byte at a time. Set loads the pattern first, then each
 * byte goes to Find, which returns true on the byte that completes an occurrence. Partial matches
 * of every prefix length are tracked together, so a longer match that fails does not lose a
 * shorter one in progress.
 */
using System;

namespace ForwardCommon.StreamProcessor
{
    class CPatStr
    {
        public void Set(byte[] pattern)
        {
            if (pattern == null)
            {
                throw new ArgumentNullException();
            }

            _pattern = pattern;
            _length = _pattern.Length;
            _matches = new bool[_length];
            _maxMatch = 0;
        }
        //------------------------------------------------------------
        public bool Find(byte b)
        {
            if (_length > 0)
            {
                // Only prefixes up to one past the longest partial match can advance. Scanning
                // downward reads _matches[i-1] before that slot is rewritten for this byte; for
                // pattern ABAC after ABA, a following B continues the AB prefix.
                int i = Math.Min(_maxMatch + 1, _length - 1);
                _maxMatch = 0;
                for (; i >= 0; --i)
                {
                    if (i == 0 || _matches[i-1])
                    {
                        if (b == _pattern[i])
                        {
                            if (i == _length - 1)
                            {
                                // Clearing all progress means that no byte of a found occurrence
                                // begins the next one.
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
        //------------------------------------------------------------
        public byte[] GetPattern()
        {
            return (_pattern.Clone() as byte[]);
        }
        //------------------------------------------------------------
        byte[] _pattern = new byte[0];
        int _length = 0;
        bool[] _matches = new bool[0];
        int _maxMatch = 0;
    }
}
