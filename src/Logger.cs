using System;
using System.Globalization;
using System.IO;

namespace TasksAndProjectsOutlookAddin
{
    /// <summary>
    /// Appends errors to the add-in's one error log file, error.log in the data folder. Logging
    /// never throws: a log that cannot be written is skipped.
    /// </summary>
    public class Logger
    {
        private static Logger _instance = new Logger();
        private readonly object m_lock = new object();

        private Logger()
        {
        }

        public static Logger GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// Taken on every use, so it follows the data folder if that changes.
        /// </summary>
        private string LogFolder
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\CalraDexSuite"; }
        }

        private string LogFilePath
        {
            get { return LogFolder + "\\error.log"; }
        }

        public void Error(string msg)
        {
            Write(msg);
        }

        /// <summary>
        /// Logs the message under the name of its source, with the exception's type, message and
        /// stack trace when one is given.
        /// </summary>
        public void Error(string source, string msg, Exception ex)
        {
            string text = source + ": " + msg;
            if (ex != null)
            {
                text += Environment.NewLine + ex.ToString();
            }
            Write(text);
        }

        /// <summary>
        /// The whole log, or an empty string when nothing has been logged yet.
        /// </summary>
        public string GetErrorLogContents()
        {
            lock (m_lock)
            {
                try
                {
                    string path = LogFilePath;
                    return File.Exists(path) ? File.ReadAllText(path) : "";
                }
                catch (Exception ex)
                {
                    return "Unable to read the error log: " + ex.Message;
                }
            }
        }

        private void Write(string text)
        {
            string entry = DateTime.Now.ToString("yyyy'/'MM'/'dd HH':'mm':'ss", CultureInfo.InvariantCulture) + " ERROR " + text + Environment.NewLine;
            lock (m_lock)
            {
                try
                {
                    Directory.CreateDirectory(LogFolder);
                    File.AppendAllText(LogFilePath, entry);
                }
                catch (Exception)
                {
                    // There is nowhere left to report a failure to log.
                }
            }
        }
    }
}
