/*
 * Cuts a byte stream into blocks bounded by a start marker and an end marker, and raises
 * OnDataReady with a copy of each block, markers included. Each byte goes to two CPatStr matchers.
 * They keep their partial-match state across AddBytes calls, so a marker split across chunks is
 * still found.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ForwardCommon.StreamProcessor
{
    class BlockSplitter : IByteStreamSplitter
    {
        private bool _writing;
        private CPatStr _startFinder = new CPatStr();
        private CPatStr _endFinder = new CPatStr();

        private List<byte> _buffer = new List<byte>();


        public BlockSplitter( byte[]startBlock, byte[]endBlock)
        {
            _startFinder.Set(startBlock);
            _endFinder.Set(endBlock);
        }

        public void AddBytes(byte[] bytes)
        {
            if (bytes != null)
            {
                foreach (var b in bytes)
                {
                    addByte(b);
                }
            }
        }
        public event EventHandler<DataReadyArgs> OnDataReady;

        void addByte(byte b)
        {
            if (_writing)
            {
                // This byte is appended before matching, so the last byte of the end marker is
                // already in the buffer when the block is emitted.
                _buffer.Add(b);
            }
            var started = _startFinder.Find(b);
            var ended = _endFinder.Find(b);
            if (started)
            {
                _writing = true;
                // The start marker's earlier bytes arrived while not writing, so the buffer is
                // rebuilt from the full pattern. A second start before an end discards the partial
                // block.
                _buffer.Clear();
                _buffer.AddRange(_startFinder.GetPattern());
            }
            if (ended && _writing)
            {
                _writing = false;
                if (OnDataReady != null)
                {
                    var count = _buffer.Count;
                    if (count > 0)
                    {
                        var buff = new byte[count];
                        _buffer.CopyTo(0, buff, 0, count);
                        OnDataReady(this,new DataReadyArgs(buff));
                    }
                }
            }
        }
    }

    internal class CPatStr
    {
        private byte [] _pattern = new byte[0];
        /// <summary>
        /// _matches[i] is true when the pattern's first i+1 bytes ended at the previous byte, and
        /// _maxMatch is the highest such i.
        /// </summary>
        private bool[] _matches = new bool[0];
        private int _length;
        private int _maxMatch;

        public void Set( byte []pattern)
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

        public bool Find(byte b)
        {
            if (_length > 0)
            {
                int firstMatch = Math.Min(_maxMatch + 1, _length - 1);
                _maxMatch = 0;
                // Walking i downward reads _matches[i - 1] before this byte overwrites it. Example
                // with pattern "aab" fed "aaab": after the second 'a', _matches[0] and [1] are
                // both true. The third 'a' keeps them true and fails at i = 2. Then 'b' reaches i
                // = 2 with _matches[1] set and returns true.
                for (int i = firstMatch; i >= 0; i--)
                {
                    if (i == 0 || _matches[i - 1])
                    {
                        if (b == _pattern[i])
                        {
                            if (i == _length - 1)
                            {
                                Array.Clear(_matches, 0, _matches.Length);
                                return true;
                            }
                            else
                            {
                                _matches[i] = true;
                                _maxMatch = Math.Max(_maxMatch, i);
                                continue;
                            }
                        }
                    }
                    _matches[i] = false;
                }
            }

            return false;
        }

        public byte[] GetPattern()
        {
            return _pattern.Clone() as byte[];
        }
    }
}
