/*
 * Base64 conversion defaults to UTF-16 (Encoding.Unicode), so each character becomes two bytes
 * before encoding. A null or empty input gives null, and so does invalid Base64, whose error is
 * traced. DecodeHex turns pairs of hex digits into bytes and decodes them with the system default
 * code page. It returns an empty string for empty or invalid input.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace DRAREREX.Misc
{
	public static class StringEncoder
	{
		public static string EncodeBase64(string s)
		{
			return EncodeBase64(s, Encoding.Unicode);
		}

		public static string DecodeBase64(string base64)
		{
			return DecodeBase64(base64, Encoding.Unicode);
		}

		public static string EncodeBase64(string s, Encoding encoding)
		{
			// A null encoding throws ArgumentNullException even when the string is empty.
			ParameterHelper.CheckNull(encoding);

			if (!string.IsNullOrEmpty(s))
				return Convert.ToBase64String(encoding.GetBytes(s));
			return null;
		}

		public static string DecodeBase64(string base64, Encoding encoding)
		{
			ParameterHelper.CheckNull(encoding);

			if (!string.IsNullOrEmpty(base64))
				try { return encoding.GetString(Convert.FromBase64String(base64)); }
				catch (Exception e) { ExceptionHelper.Trace(e); }
			return null;
		}

		public static string DecodeHex(string source)
		{
			if (!string.IsNullOrEmpty(source))
				try
				{
					List<byte> bytes = new List<byte>();
					// Only whole pairs are read: for a three-digit input the loop runs once, at i
					// = 0, and the last digit is ignored.
					for (int i = 0; i < source.Length - 1; i += 2)
					{
						bytes.Add(byte.Parse(source.Substring(i, 2), NumberStyles.HexNumber));
					}
					return Encoding.Default.GetString(bytes.ToArray());
				}
				catch (Exception e) { ExceptionHelper.Trace(e); }
			return string.Empty;
		}
	}
}
