/*
 * Writes log entries to a size-rolled file through a log4net repository named after the logger.
 * The constructor finds or creates that repository and prepares a RollingFileAppender with a 5 MB
 * limit and one backup. Each write, under lockLogging, first switches the appender layout to that
 * level's pattern from conversion. It then calls ReConfigure, which attaches the appender only the
 * first time, and logs the entry with a trailing newline. The layout is shared by every level and
 * changes on each call, so the lock keeps each pattern together with the message written under it.
 */
using System;
using System.IO;
using System.Reflection;
using log4net.Config;
using log4net;
using System.Threading;

namespace DRAREREX.Framework.Utility.Logging
{
	class Log4NetRollingFile : ILogger
	{
		#region - private member's -
		//! Lock logging
		private object lockLogging = new object();

		//! Класс вывод в файл
		private log4net.Appender.RollingFileAppender m_appender = new log4net.Appender.RollingFileAppender();

		//! Имя конфигурационного файла
		private string m_ConfigFile = "itvlog.xml";

		//! Logger
		private string m_NameLogger;

		//! Logger
		private log4net.ILog _logger;
		#endregion
		#region - public properties -
		/// <summary>
		/// Default "[%t %d] %m" writes thread, date and message; CreateLogging gives every level
		/// except Info a pattern that also shows the level.
		/// </summary>
		public ConversionLogPattern conversion = new ConversionLogPattern("[%t %d] %m");

		public string ConfigureFile
		{
			get { return m_ConfigFile; }
		}

		public string NameLogger
		{
			get { return m_NameLogger; }
		}

		//! Имя логгируемого файла
		public string LogFileName
		{
			get { return m_appender.File;}
			set
			{
				if (string.IsNullOrEmpty(value))
					throw new ArgumentException();
				// The ".LOG" suffix is always added, so "trace" becomes "trace.LOG";
				// ActivateOptions makes the appender use the new file.
				m_appender.File = value + ".LOG";
				m_appender.ActivateOptions();
			}
		}

		//! Максимальный размер файла
		public long MaxFileSize
		{
			get { return m_appender.MaxFileSize; }
			set
			{
				// Negative sizes throw ArgumentException; zero is accepted.
				if (value < 0)
					throw new ArgumentException();
				m_appender.MaxFileSize = value;
				m_appender.ActivateOptions();
			}
		}

		public string ConversionPattern
		{
			get
			{
				// Exact type check: a layout that merely derives from PatternLayout reports an
				// empty pattern.
				if (m_appender.Layout != null && m_appender.Layout.GetType() == typeof(log4net.Layout.PatternLayout))
					return (m_appender.Layout as log4net.Layout.PatternLayout).ConversionPattern;
				else
					return string.Empty;
			}
			set
			{
				if (string.IsNullOrEmpty(value))
					throw new ArgumentException();

				// Any layout other than PatternLayout itself makes the setter throw
				// ArgumentException.
				if (m_appender.Layout.GetType() == typeof(log4net.Layout.PatternLayout))
				{
					(m_appender.Layout as log4net.Layout.PatternLayout).ConversionPattern = value;
					(m_appender.Layout as log4net.Layout.PatternLayout).ActivateOptions();
				}
				else
					throw new ArgumentException();
			}
		}
		#endregion
		#region - private methods -

		/// <summary>
		/// Logs a banner with platform, process, machine, module and assembly details, framed above
		/// and below by a line of '=' signs.
		/// </summary>
		public void WriteInfo()
		{
			Assembly asm = Assembly.GetExecutingAssembly();
			Module module = asm.GetModules()[0];
			string infoMsg = string.Format("Platform: [ {1} ({2}) ] Process Count: {3} WorkingSet: {4}{0}Computer: {5} User: {6}{0}Module: {7}{0}Info: {8}",
						Environment.NewLine,
						Environment.OSVersion.VersionString, Environment.OSVersion.Version, Environment.ProcessorCount, Environment.WorkingSet,
						Environment.MachineName, Environment.UserName,
						module.FullyQualifiedName,
						asm.FullName);
			string line = "";
			int ctrMax = 0;
			int ctrLocal = 0;

			// ctrLocal counts characters since the last line break, and line gains one '='
			// whenever that count exceeds its best so far. For "abc\r\ndefgh" the count reaches 4
			// at the carriage return and resets, then the line feed and "defgh" reach 6, giving
			// six '=' signs.
			for (int c = 0; c < infoMsg.Length; c++)
			{
				ctrLocal++;
				if (ctrMax < ctrLocal)
				{
					line += "=";
					ctrMax = ctrLocal;
				}

				if ((infoMsg.Length > (c + Environment.NewLine.Length)) && infoMsg.IndexOf(Environment.NewLine, c, Environment.NewLine.Length) == c)
					ctrLocal = 0;
			}

			// The Info pattern is swapped to bare "%m" so the banner has no thread or date prefix,
			// then restored after the write.
			string conversionInfo = conversion.Info;
			conversion.Info = "%m";
			Info(string.Format("{0}{1}{2}{1}{0}",
						line,
						Environment.NewLine,
						infoMsg)
						);
			conversion.Info = conversionInfo;
		}

		private void CreateLogging()
		{
			log4net.Repository.ILoggerRepository Repository;
			try
			{
				// GetRepository throws LogException for an unknown name, which is the signal to
				// create a new repository.
				Repository = log4net.LogManager.GetRepository(NameLogger);
			}
			catch (log4net.Core.LogException)
			{
				Repository = LogManager.CreateRepository(NameLogger);
			}

			_logger = LogManager.GetLogger(Repository.Name, NameLogger);
			m_appender.AppendToFile = true;
			// StaticLogFileName keeps writing to "<NameLogger>.LOG", and rolling by size keeps one
			// backup beside it.
			m_appender.File = string.Format("{0}.LOG", NameLogger);
			m_appender.StaticLogFileName = true;
			m_appender.MaximumFileSize = "5MB";
			m_appender.MaxSizeRollBackups = 1;
			m_appender.CountDirection = -1;
			m_appender.RollingStyle = log4net.Appender.RollingFileAppender.RollingMode.Size;
			m_appender.Name = "RollingAppender";
			m_appender.Layout = new log4net.Layout.PatternLayout(conversion.Default);
			// Default must already be in the layout when these are set; each of these levels now
			// adds %p, while Info keeps the default.
			conversion.Debug = conversion.Warning = conversion.Error = conversion.Fatal = "[%t %d] %p %m";
		}
		#endregion
		#region - public methods -

		public Log4NetRollingFile(string nameLogger)
		{
			m_NameLogger = nameLogger;
			CreateLogging();
		}

		/// <summary>
		/// Configured is set once BasicConfigurator has run, so the appender is attached only on
		/// the first call per repository. Later calls, including ones from other loggers with the
		/// same name, return at once. The lock is reentrant for the write methods that already hold
		/// it.
		/// </summary>
		public void ReConfigure()
		{
			lock (lockLogging)
			{
				if (_logger.Logger.Repository.Configured)
					return;
				m_appender.ActivateOptions();
				BasicConfigurator.Configure(_logger.Logger.Repository, m_appender);
			}
		}

		/// <summary>
		/// An empty argument keeps the current file name, "itvlog.xml" by default; nothing happens
		/// when the file does not exist.
		/// </summary>
		public void Configure(string configFile)
		{
			if (!string.IsNullOrEmpty(configFile))
				m_ConfigFile = configFile;
			if (!string.IsNullOrEmpty(m_ConfigFile) && File.Exists(m_ConfigFile))
				XmlConfigurator.ConfigureAndWatch(_logger.Logger.Repository, new FileInfo(m_ConfigFile));
		}

		/// <summary>
		/// The pattern has no %n, so a newline is appended to make each entry end its own line.
		/// </summary>
		public void Debug(object logEntry)
		{
			lock (lockLogging)
			{
				ConversionPattern = conversion.Debug;
				ReConfigure();
				_logger.Debug(string.Format("{0}{1}", logEntry, Environment.NewLine));
			}
		}

		/// <summary>
		/// The exception is passed separately so log4net writes it after the message.
		/// </summary>
		public void Debug(Exception t, object logEntry)
		{
			lock (lockLogging)
			{
				ConversionPattern = conversion.Debug;
				ReConfigure();
				_logger.Debug(string.Format("{0}{1}", logEntry, Environment.NewLine), t);
			}
		}

		public void Info(object logEntry)
		{
			lock (lockLogging)
			{
				ConversionPattern = conversion.Info;
				ReConfigure();
				_logger.Info(string.Format("{0}{1}", logEntry, Environment.NewLine));
			}
		}

		public void Info(Exception t, object logEntry)
		{
			lock (lockLogging)
			{
				ConversionPattern = conversion.Info;
				ReConfigure();
				_logger.Info(string.Format("{0}{1}", logEntry, Environment.NewLine), t);
			}
		}

		public void Warn(object logEntry)
		{
			lock (lockLogging)
			{
				ConversionPattern = conversion.Warning;
				ReConfigure();
				_logger.Warn(string.Format("{0}{1}", logEntry, Environment.NewLine));
			}
		}

		public void Warn(Exception t, object logEntry)
		{
			lock (lockLogging)
			{
				ConversionPattern = conversion.Warning;
				ReConfigure();
				_logger.Warn(string.Format("{0}{1}", logEntry, Environment.NewLine), t);
			}
		}

		public void Error(object logEntry)
		{
			lock (lockLogging)
			{
				ConversionPattern = conversion.Error;
				ReConfigure();
				_logger.Error(string.Format("{0}{1}", logEntry, Environment.NewLine));
			}
		}

		public void Error(Exception t, object logEntry)
		{
			lock (lockLogging)
			{
				ConversionPattern = conversion.Error;
				ReConfigure();
				_logger.Error(string.Format("{0}{1}", logEntry, Environment.NewLine), t);
			}
		}

		public void Fatal(object logEntry)
		{
			lock (lockLogging)
			{
				ConversionPattern = conversion.Fatal;
				ReConfigure();
				_logger.Fatal(string.Format("{0}{1}", logEntry, Environment.NewLine));
			}
		}

		public void Fatal(Exception t, object logEntry)
		{
			lock (lockLogging)
			{
				ConversionPattern = conversion.Fatal;
				ReConfigure();
				_logger.Fatal(string.Format("{0}{1}", logEntry, Environment.NewLine), t);
			}
		}
		#endregion
	}

}
