/*
 * Matches a fixed byte sequence against a stream fed one byte at a time; Find returns true on the
 * byte that completes it. _matches[i] is true when pattern bytes 0..i equal the latest bytes fed.
 * This lets several overlapping partial matches be tracked at once, so "aab" is found inside
 * "aaab". Until Set is called, or with an empty pattern, Find always returns false. Set keeps the
 * caller's array, while GetPattern hands out a clone.
 */
using System;
namespace ForwardCommon.StreamProcessor
{
    /// <summary>
    /// Посимвольный поиск последовательности байт.
    /// Отличается от регулярных выражений отсутсвием
    /// квантификаторов и привязки к границам пространства.
    /// </summary>
    class CPatStr
    {
        /// <summary>
        /// Искомая последовательность байт.
        /// </summary>
        private byte[] _pattern = new byte[0];

        /// <summary>
        /// Массив совпадений.
        /// </summary>
        private bool[] _matches = new bool[0];

        /// <summary>
        /// Длина последовательности.
        /// </summary>
        private int _length;

        /// <summary>
        /// Максимальное число подошедших символов.
        /// </summary>
        private int _maxMatch;


        /// <summary>
        /// Присвоить последовательность байт.
        /// </summary>
        /// <param name="pattern">Маркер.</param>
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

        /// <summary>
        /// Ищет подстроку.
        /// </summary>
        /// <param name="b">Очередной байт.</param>
        /// <returns>true - нашли, false - нет.</returns>
        public bool Find(byte b)
        {
            // сравнение можно проводить только при ненулевой длине искомой строки
            if (_length > 0)
            {
                // первый подходящий символ может быть в любом месте до уже найденных совпадений
                int firstMatch = Math.Min(_maxMatch + 1, _length - 1);
                // A prefix can grow by only one byte per call, so indices beyond one past the
                // longest prefix matched so far cannot become true and are skipped. _maxMatch is
                // then rebuilt from this byte's matches.
                _maxMatch = 0;

                // цикл от ближнего символа к дальним
                for (int i = firstMatch; i >= 0; --i)
                {
                    // если первый символ - сразу сравниваем, иначе - если есть совпадение с предыдущим
                    if (i == 0 || _matches[i - 1])
                    {
                        // Scanning from high to low indices means _matches[i - 1] still holds the
                        // previous byte's result when index i is tested. Example with pattern
                        // "ab": feeding 'a' sets _matches[0]; feeding 'b' then finds _matches[0]
                        // true at i = 1, which is the last index, so Find returns true.
                        if (b == _pattern[i])
                        {
                            // полное совпадение
                            if (i == _length - 1)
                            {
                                Array.Clear(_matches, 0, _matches.Length);
                                return true;
                            }
                            // Only a partial match is recorded here; a complete one has already
                            // returned.
                            _matches[i] = true;
                            _maxMatch = Math.Max(_maxMatch, i);
                        }
                        else
                        {
                            // A byte that breaks a prefix clears it, so later bytes must restart
                            // from index 0 or from a shorter prefix that is still alive.
                            _matches[i] = false;
                        }
                    }
                    else
                    {
                        _matches[i] = false;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Получить копию массива данных шаблона.
        /// </summary>
        /// <returns></returns>
        public byte[] GetPattern()
        {
            // The result is a clone, so callers cannot change the stored marker through the
            // returned array.
            return (_pattern.Clone() as byte[]);
        }
    }
}
