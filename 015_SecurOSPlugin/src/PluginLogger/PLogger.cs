/*
 * Writes timestamped log lines to a file under the Logs folder, in a subfolder named after the
 * logger. The constructor creates the folder and opens a new file named by the current time. Log
 * appends prefixed lines under a lock, and Dispose closes the file. Setup and write failures go to
 * Trace instead of being thrown. If setup fails, Log silently does nothing.
 */
using System;
using System.Diagnostics;
using System.IO;
using PluginPathHelper;

namespace PluginLogger
{
    /// <summary>
    /// Class for create file logger
    /// </summary>
    public class PLogger : IDisposable
    {
        private string m_path;
        private string m_name;

        private StreamWriter m_streamWriter;

        /// <summary>
        /// create name folder
        /// </summary>
        /// <param name="name"></param>
        public PLogger(string name)
        {
            // This is the only failure that throws; the constructor swallows every other error.
            if(string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("Argument 'name' can not be null or empty");
            }

            m_name = name;
            createFolder(name);
            initializeWriter();
        }

        /// <summary>
        /// create new line message into file logger
        /// </summary>
        /// <param name="message">Log message</param>
        /// <param name="type">Level written in the line's prefix</param>
        public void Log(string message, logType type)
        {
            try
            {
                if(m_streamWriter != null)
                {
                    // The subscriptions and the listener log from their own threads, and the
                    // writer is not thread-safe.
                    lock (m_streamWriter)
                    {
                        // StreamWriter buffers by default, so lines may reach the disk only when
                        // the writer is closed in Dispose.
                        m_streamWriter.WriteLine(beginFormatLineLog(type) + message);
                    }
                }
            }
            catch(Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error write data [Logger]" + e.Message);
            }
        }

        private void createFolder(string name)
        {
            try
            {
                // The path is assigned before the directory is created, so initializeWriter still
                // tries to open the file even when CreateDirectory has failed.
                m_path = Path.Combine(PathHelper.folderLog(), name);
                Directory.CreateDirectory(m_path);
            }
            catch(Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error create folder [Logger]" + e.Message);
            }
        }

        private void initializeWriter()
        {
            try
            {
                if(!string.IsNullOrEmpty(m_path))
                {
                    // Opens in append mode, which creates the file; the name is the current time,
                    // so each logger instance normally starts a new file.
                    m_streamWriter = new StreamWriter(m_path + "\\" + dateNowString() + ".txt", true);
                }

            }catch(Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error initialize streamWriter [Logger]" + e.Message);
            }
        }

        private string dateNowString()
        {
            // Uses hyphens instead of colons in the time because colons are not allowed in Windows
            // file names.
            return DateTime.Now.ToString("yyyy-MM-ddTHH-mm-ss.fff");
        }

        //create begin format string log
        private string beginFormatLineLog(logType type = logType.Info)
        {
            // Produces a prefix such as "[Events][<timestamp>][Warning]" that is placed directly
            // before the message with no space.
            return string.Format("[{0}][{1}][{2}]", m_name, dateNowString(), type.ToString());
        }

        public void Dispose()
        {
            if(m_streamWriter != null)
            {
                try
                {
                    // The writer is not set to null, so a later Log call fails inside its try
                    // block and is traced.
                    m_streamWriter.Close();
                }
                catch(Exception e)
                {
                    System.Diagnostics.Trace.WriteLine("Error close Writer [Logger]" + e.Message);
                }
            }
        }
    }
}
