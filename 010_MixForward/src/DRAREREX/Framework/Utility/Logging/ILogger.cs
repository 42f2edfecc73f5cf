/*
 * Logging contract with one method per level, each with an overload that also takes an exception,
 * plus a Configure call for loading settings from a file.
 */
using System;

namespace DRAREREX.Framework.Utility.Logging
{
	interface ILogger
	{
		/// <summary>
		/// Log4NetRollingFile ignores an empty argument and keeps its current configuration file
		/// name.
		/// </summary>
		void Configure(string configFile);

		void Debug(object logEntry);

		/// <summary>
		/// The exception overloads log the entry text and pass the exception along for the logger
		/// to render.
		/// </summary>
		void Debug(Exception t, object logEntry);

		void Info(object logEntry);

		void Info(Exception t, object logEntry);

		void Warn(object logEntry);

		void Warn(Exception t, object logEntry);

		void Error(object logEntry);

		void Error(Exception t, object logEntry);

		void Fatal(object logEntry);

		void Fatal(Exception t, object logEntry);
	}
}
