/*
 * Holds log4net conversion patterns per log level, keyed by level name, and falls back to Default
 * for any level without its own.
 */
using System;
using System.Collections.Generic;

namespace DRAREREX.Framework.Utility.Logging
{
	class ConversionLogPattern
	{
		/// <summary>
		/// Keys are "DEBUG", "INFO", "WARN", "ERROR" and "FATAL".
		/// </summary>
		private Dictionary<string, string> ConversionPattern = new Dictionary<string, string>();

		public ConversionLogPattern(string DefaultConversion)
		{
			Default = DefaultConversion;
		}

		public string Default;

		public string Debug
		{
			get { return GetConversionPattern("DEBUG"); }
			set { SetConversionPattern("DEBUG", value); }
		}

		public string Info
		{
			get { return GetConversionPattern("INFO"); }
			set { SetConversionPattern("INFO", value); }
		}

		public string Warning
		{
			get { return GetConversionPattern("WARN"); }
			set { SetConversionPattern("WARN", value); }
		}

		public string Error
		{
			get { return GetConversionPattern("ERROR"); }
			set { SetConversionPattern("ERROR", value); }
		}

		public string Fatal
		{
			get { return GetConversionPattern("FATAL"); }
			set { SetConversionPattern("FATAL", value); }
		}

		/// <summary>
		/// Returns the stored pattern when it exists and is non-empty; otherwise it returns
		/// Default.
		/// </summary>
		private string GetConversionPattern(string level)
		{
			string retVal = Default;
			if (ConversionPattern.ContainsKey(level) && !string.IsNullOrEmpty(ConversionPattern[level]))
				retVal = ConversionPattern[level];
			return retVal;
		}

		/// <summary>
		/// Null or empty values throw ArgumentException, so a level cannot be set back to Default
		/// through its setter.
		/// </summary>
		private void SetConversionPattern(string level, string value)
		{
			if (string.IsNullOrEmpty(value))
				throw new ArgumentException();
			ConversionPattern[level] = value;
		}
	}
}
