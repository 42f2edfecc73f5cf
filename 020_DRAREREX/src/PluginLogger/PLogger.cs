/*
 * PLogger writes timestamped lines to a text file in Logs under the given name. Each instance
 * opens a new file named after its creation time, in append mode. Folder, writer, write and close
 * failures go to Trace and are never thrown, so the only exception comes from an empty name. If
 * the folder or file cannot be opened, Log then does nothing. The writer buffers output, and lines
 * surely reach the file when Dispose closes it.
 */
using System;
using System.IO;

using PluginPathHelper;
using System.Diagnostics;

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

        public PLogger(string name)
        {
            if(string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("Argument 'name' can not be null or empty");
            }

            m_name = name;
      
            // The folder must come first, because initializeWriter opens the file only after
            // m_path has been set.
            createFolder(name);
            initializeWriter();
        }

        public void Log(string message)
        {
            try
            {                
                if(m_streamWriter != null)
                {
                    // Register tasks log at the same time, and the writer is not thread-safe.
                    lock (m_streamWriter)
                    {
                        m_streamWriter.WriteLine(beginFormatLineLog() + message);
                    }
                }
            }
            catch(Exception ex)
            {
                Trace.WriteLine("Error write data [Logger]" + ex.Message);
            }

        }

        private void createFolder(string name)
        {
            try
            {
                // m_path is set before the directory is created, so if creation fails the writer
                // still tries the path and its own catch handles the failure.
                m_path = Path.Combine(PathHelper.folderLog(), name);
                Directory.CreateDirectory(m_path);

            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error create folder [Logger]" + ex.Message);
            }

        }

        private void initializeWriter()
        {
            try
            {
                if (!string.IsNullOrEmpty(m_path))
                {
                    // The file name is the creation timestamp plus .txt; true opens it in append
                    // mode.
                    m_streamWriter = new StreamWriter(m_path + "\\" + dateNowString() + ".txt", true);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error initialize streamWriter [Logger]" + ex.Message);
            }
        }

        private string dateNowString()
        {
            // Hyphens separate the time parts because a colon is not allowed in Windows file
            // names; milliseconds keep files from the same second apart.
            return DateTime.Now.ToString("yyyy-MM-ddTHH-mm-ss.fff");
        }

        private string beginFormatLineLog(logType type = logType.Info)
        {
            // Gives a prefix such as [OFDPlatform][time][Info], and the message follows it with no
            // space.
            return String.Format("[{0}][{1}][{2}]", m_name, dateNowString(), type.ToString());
        }

        public void Dispose()
        {
            if (m_streamWriter != null)
            {
                try
                {
                    m_streamWriter.Close();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Error close Writer [Logger]" + ex.Message);
                }
            }
        } 
    }
}
