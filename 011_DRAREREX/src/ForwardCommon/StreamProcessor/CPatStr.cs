/*
 * Detects a byte pattern in a stream fed one byte at a time, keeping a flag per pattern position
 * for each partial match still alive.
 */
using System;
using System.Linq;
using ForwardCommon;
using ForwardCommon.StreamProcessor;
using ForwardContracts;

namespace ForwardCommon.StreamProcessor {
	internal class CPatStr {
		private byte[] _pattern = new byte[0];
		private bool[] _matches = new bool[0];
		private int _length;
		private int _maxMatch;

		public void Set(byte[] pattern) {
			if (pattern == null) {
				throw new ArgumentNullException();
			}
			_pattern = pattern;
			_length = _pattern.Length;
			_matches = new bool[_length];
			_maxMatch = 0;
		}

		public bool Find(byte b) {
			if (_length > 0) {
				int firstMatch = Math.Min(_maxMatch + 1, _length - 1);
				_maxMatch = 0;
				// Walks downward so _matches[i - 1] still holds the previous byte's state when
				// read; for example, with pattern "ab", feeding 'a' sets _matches[0], then 'b'
				// completes the match at i = 1 and returns true.
				for (int i = firstMatch; i >= 0; --i) {
					if (i == 0 || _matches[i - 1]) {
						if (b == _pattern[i]) {
							if (i == _length - 1) {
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

		public byte[] GetPattern() {
			return _pattern.Clone() as Byte[];
		}
	}
}
