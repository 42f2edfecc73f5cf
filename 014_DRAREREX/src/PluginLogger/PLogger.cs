/*
 * Writes plain-text log lines to a file under Logs/<name>, which is opened in append mode at
 * construction and closed by Dispose. Each line is prefixed with the logger name, a timestamp and
 * a level. Every failure, from creating the folder to opening, writing or closing the file, is
 * written to Trace and swallowed, so logging never throws after construction. A logger whose file
 * could not be opened silently drops its messages.
 */
using System;
using System.IO;
using PluginPathHelper;
using System.Diagnostics;


namespace PluginLogger
{
    public enum logType
    { 
        Info, 
        Warning, 
        Error
    };

    public class PLogger : IDisposable
    {

        private string m_path;
        private string m_name;
        private StreamWriter m_streamWriter;

        public PLogger(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                // The name becomes both the folder and the line prefix, so an empty one is
                // refused.
                throw new ArgumentNullException("Argument 'name' can not be null or empty");
            }

            m_name = name;

            // The folder must exist before the writer opens a file in it.
            createFolder(name);
            initializeWriter();
        }

        public void Log(string message, logType type)
        {
            try
            {
                if (m_streamWriter != null)
                {
                    m_streamWriter.WriteLine(beginFormatLineLog(type) + message);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error write data [Logger]" + e.Message);
            }
        }

        private void createFolder(string name)
        {
            try
            {
                m_path = Path.Combine(PathHelper.folderLog(), name);
                Directory.CreateDirectory(m_path);
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error create folder [Logger]" + e.Message);
            }
        }

        private void initializeWriter()
        {
            try
            {
                if (!string.IsNullOrEmpty(m_path))
                {
                    // One file per logger instance, named after its creation time, so each run
                    // writes to a new file.
                    m_streamWriter = new StreamWriter(m_path+@"\"+dateNowString() + ".txt", true);
                }

            }
            catch (Exception e)
            {
                Trace.WriteLine("Error initialize streamWriter [Logger]" + e.Message);
            }
        }

        private string dateNowString()
        {
            // Hyphens instead of colons keep the value usable in a Windows file name; the same
            // format stamps each log line.
            return DateTime.Now.ToString("yyyy-MM-ddTHH-mm-ss.fff");
        }

        private string beginFormatLineLog(logType type = logType.Info)
        {
            // Produces [name][timestamp][level], followed directly by the message.
            return string.Format("[{0}][{1}][{2}]", m_name, dateNowString(), type.ToString());
        }

        public void Dispose()
        {
            if (m_streamWriter != null)
            {
                try
                {
                    m_streamWriter.Close();
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Error close Writer [Logger]" + e.Message);
                }
            }
        }
    }
}
