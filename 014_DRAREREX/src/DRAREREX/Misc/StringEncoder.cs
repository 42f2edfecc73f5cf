/*
 * Converts strings to and from Base64 under a chosen encoding, UTF-16 by default, and turns hex
 * digit pairs back into text. Null or empty input gives null from the Base64 methods and an empty
 * string from DecodeHex. Bad input in the decoders is traced and gives that same empty result
 * rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace DRAREREX.Misc
{
    /// <summary>
    /// Помошник энкодера строки.
    /// </summary>
    public static class StringEncoder
    {
        #region Public Methods

        /// <summary>
        /// Энкодер Base64 в кодировке Unicode.
        /// </summary>
        /// <param name="s">Кодируемая строка.</param>
        /// <returns>Строка, закодированная в Base64.</returns>
        public static string EncodeBase64(string s)
        {
            // Encoding.Unicode is UTF-16 little-endian, so "A" becomes bytes 41 00 and encodes as
            // "QQA=".
            return EncodeBase64(s, Encoding.Unicode);
        }

        /// <summary>
        /// Декодер Unicode из Base64.
        /// </summary>
        /// <param name="base64">Декодируемая строка.</param>
        /// <returns>Строка, раскодированная из Base64.</returns>
        public static string DecodeBase64(string base64)
        {
            return DecodeBase64(base64, Encoding.Unicode);
        }

        /// <summary>
        /// Энкодер Base64.
        /// </summary>
        /// <param name="s">Кодируемая строка.</param>
        /// <param name="encoding">Код страницы.</param>
        /// <returns></returns>
        public static string EncodeBase64(string s, Encoding encoding)
        {
            // A null encoding throws even when s is empty.
            ParameterHelper.CheckNull(encoding);
            if (s != null && s.Length > 0)
            {
                return Convert.ToBase64String(encoding.GetBytes(s));
            }
            // Null, not an empty string, for empty input.
            return null;
        }

        /// <summary>
        /// Декодер Base64.
        /// </summary>
        /// <param name="base64">Декодируемая строка.</param>
        /// <param name="encoding">Код страницы.</param>
        /// <returns></returns>
        public static string DecodeBase64(string base64, Encoding encoding)
        {
            ParameterHelper.CheckNull(encoding);
            if (base64 != null && base64.Length > 0)
            {
                try
                {
                    // The bytes must be decoded with the encoding used to encode them; mixing
                    // encodings gives wrong text, not an error.
                    return encoding.GetString(Convert.FromBase64String(base64));
                }
                catch(Exception ex)
                {
                    // Invalid Base64 is traced and null is returned.
                    ExceptionHelper.Trace(ex);
                }
            }
            return null;
        }

        /// <summary>
        /// Декодер Hex.
        /// </summary>
        /// <param name="source">Декодируемая строка.</param>
        /// <returns></returns>
        public static string DecodeHex(string source)
        {
            if (!string.IsNullOrEmpty(source))
            {
                try
                {
                    List<byte> bytes = new List<byte>();
                    // Reads two characters per byte, so "4142" gives bytes 0x41 and 0x42.
                    for (int i = 0; i < source.Length - 1; i += 2)
                    {
                        bytes.Add(byte.Parse(source.Substring(i, 2), NumberStyles.HexNumber));
                    }

                    // Decoded with the system's ANSI code page, so "4142" becomes "AB".
                    return Encoding.Default.GetString(bytes.ToArray());
                }
                catch (Exception ex)
                {

                    // A non-hex pair ends decoding, and the whole result is then empty.
                    ExceptionHelper.Trace(ex);
                }
            }

            return String.Empty;
        }
        #endregion
    }
}
