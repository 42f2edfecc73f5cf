/*
 * Detects a fixed byte pattern in a stream fed one byte at a time. Set installs the pattern and
 * resets progress. Each Find call then updates per-position prefix flags and reports whether that
 * byte completed the pattern.
 */
using System;

namespace ForwardCommon.StreamProcessor
{
    internal class CPatStr
    { 
        byte[] _pattern = new byte[0];
        bool[] _matches = new bool[0];
        int _length;
        /// <summary>
        /// Largest index whose flag is set; Find scans only to one past it, since no longer prefix
        /// can grow on the next byte.
        /// </summary>
        int _maxMatch;//for increase efficiency

        public void Set(byte[] pattern)
        {
            if (pattern == null)
            {
                throw new ArgumentNullException();
            }

            // The caller's array is kept rather than copied, so later changes to it change the
            // pattern.
            _pattern = pattern;
            _length = _pattern.Length;
            _matches = new bool[_length];
            _maxMatch = 0;
        }

        public bool Find(byte b)
        {
            if (_length <= 0)
            {
                return false;
            }

            int firstMatch = Math.Min(_maxMatch + 1, _length - 1);//for increase efficiency
            _maxMatch = 0;

            // Runs downward so _matches[j - 1] still holds the previous byte's state when read;
            // with pattern {A,B}, feeding A sets _matches[0], then B finds it set and returns
            // true.
            for (int j = firstMatch; j >= 0; j--)
            {
                if (j == 0 || _matches[j - 1])
                {
                    if (b == _pattern[j])
                    {
                        if (j == _length - 1)
                        {
                            Array.Clear(_matches, 0, _matches.Length);
                            return true;
                        }
                        _matches[j] = true;
                        _maxMatch = Math.Max(_maxMatch, j);//for increase efficiency
                        
                        continue;
                    }
                }

                _matches[j] = false;
            }

            return false;
        }

        public byte[] GetPattern()
        {
            return _pattern.Clone() as byte[];
        }
    }
}
