/*
 * Writes timestamped lines to a text file in a per-name folder under the plugin's Logs directory.
 * The constructor creates the folder and opens a new file named after the start time. If either
 * step fails, the error goes to Trace and Log does nothing. Dispose closes the file; because the
 * writer keeps its default buffering, lines may reach disk only when it is flushed or closed.
 */
using PluginPathHelper;
using System;
using System.Diagnostics;
using System.IO;

namespace PluginLogger
{
    // Класс создания и записи лога в файл
    public class PLogger : IDisposable
    {
        private string m_path;
        private string m_name;
        private StreamWriter m_streamWriter;
        public PLogger(string name)
        {
            // Проверяем передачу аргумента конструктора
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("Argument 'name' can not be null or empty");
            }
            // Сохраняем имя
            m_name = name;
            // Создаем папку
            createFolder(name);
            // Инициализируем создание лога
            initializeWriter();
        }

        // Метод записи в лог 
        public void Log(string message)
        {
            try
            {
                if(m_streamWriter != null)
                {
                    m_streamWriter.WriteLine(beginFormatLineLog(logType.Info) + message);
                }
            }
            catch(Exception ex)
            {
                Trace.WriteLine("Error write data [Logger]" + ex.Message);
            }
        }

        // Создание лог директории плагина 
        private void createFolder(string name)
        {
            try
            {
                // If this step fails, m_path stays null and initializeWriter opens no file.
                m_path = Path.Combine(PathHelper.folderLog(), name);
                Directory.CreateDirectory(m_path);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error create folder [Logger]" + ex.Message);
            }
        }

        // Инициализация и создание файла лога 
        private void initializeWriter()
        {
            try
            {
                if (!string.IsNullOrEmpty(m_path))
                {
                    // The file is opened in append mode and named with millisecond precision, so
                    // each logger normally starts a new file.
                    m_streamWriter = new StreamWriter(m_path + "\\" + dateNowString() + ".txt", true);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error initialize streamWriter [Logger]" + ex.Message);
            }
        }

        // Метод получения текущего времени для формирования имени файла
        private string dateNowString()
        {
            // Uses dashes in place of colons, which Windows file names do not allow; the same
            // string serves for file names and line prefixes.
            return DateTime.Now.ToString("yyyy-MM-ddTHH-mm-ss.fff");
        }

        // Метод формирования строки лога 
        private string beginFormatLineLog(logType type = logType.Info)
        {
            // Produces a prefix of the form [name][time][Info], and the message follows with no
            // space between them.
            return $"[{m_name}][{dateNowString()}][{type.ToString()}]";
        }

        public void Dispose()
        {
            if(m_streamWriter != null)
            {
                try
                {
                    // Closing flushes any buffered lines to the file.
                    m_streamWriter.Close();
                }
                catch(Exception ex)
                {
                    Trace.WriteLine("Error close Writer [Logger]" + ex.Message);
                }
            }
        }
    }
}
