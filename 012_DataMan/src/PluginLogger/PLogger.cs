/*
 * Append-only text logger. Each instance opens a new file named by its creation time inside
 * Logs/<name> and prefixes every line with the name, timestamp and level. Failures to create the
 * folder or to open, write or close the file go to Trace.WriteLine and are never thrown, which
 * leaves the logger inactive.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace PluginLogger
{
    enum logType
    {
        Info,
        Warning,
        Error
    }

    public class PLogger : IDisposable
    {
        private string m_path;
        private string m_name;
        private StreamWriter m_streamWriter;
        /// <summary>
        /// Only an empty or null name throws; every later failure is traced rather than thrown.
        /// </summary>
        public PLogger(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("Argument 'name' can not be null or empty");
            m_name = name;
            createFolder(name);
            initializeWriter();
        }

        public void Log(string message)
        {
            try
            {
                // The writer is null when the folder or the file could not be created, so the call
                // then does nothing; every line is tagged Info.
                if(this.m_streamWriter != null)
                {
                    // Each reader's events log from their own threads, and the writer is not
                    // thread-safe.
                    lock (this.m_streamWriter)
                    {
                        this.m_streamWriter.WriteLine(beginFormatLineLog(logType.Info) + message);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error write data [Logger]" + e.Message);
            }
        }

        void createFolder(string name)
        {
            try
            {
                m_path = Path.Combine(PluginPathHelper.PathHelper.folderLog(), name);
                Directory.CreateDirectory(m_path);
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error create folder [Logger]" + e.Message);
            }
        }

        void initializeWriter()
        {
            try
            {
                // m_path stays empty when createFolder failed. The true argument opens the file
                // for appending.
                if (!string.IsNullOrEmpty(m_path))
                    m_streamWriter = new StreamWriter(m_path + "\\" + dateNowString() + ".txt", true);
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error initialize streamWriter [Logger]" + e.Message);
            }
        }

        string dateNowString()
        {
            // Hyphens replace colons in the time part, so the text is valid inside a file name.
            return DateTime.Now.ToString("yyyy-MM-ddTHH-mm-ss.fff");
        }

        string beginFormatLineLog(logType type = logType.Info)
        {
            // Gives a prefix such as "[DataManPlugin][<timestamp>][Info]".
            return string.Format("[{0}][{1}][{2}]", m_name, dateNowString(), type.ToString());
        }

        /// <summary>
        /// StreamWriter buffers its output, so written lines may reach the file only when Close
        /// flushes it here.
        /// </summary>
        public void Dispose()
        {
            if (this.m_streamWriter != null)
                try
                {
                    this.m_streamWriter.Close();
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Error close Writer [Logger]" + e.Message);
                }
        }
    }
}
