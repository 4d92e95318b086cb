using System;
using System.Diagnostics;

namespace TasksAndProjectsOutlookAddin
{
    /// <summary>
    /// The older logging entry point. Errors go to Logger's error log; debug messages go only to
    /// the debugger output, so they stay out of the log that users send to support.
    /// </summary>
    public class DramezoLog
    {
        private static DramezoLog _instance = new DramezoLog();

        private DramezoLog()
        {
        }

        public static DramezoLog getInstance()
        {
            return _instance;
        }

        public void logError(string msg)
        {
            Logger.GetInstance().Error(msg);
        }

        public void logError(string msg, Exception ex)
        {
            Logger.GetInstance().Error("DramezoLog", msg, ex);
        }

        public void logDebug(string msg)
        {
            Debug.WriteLine(msg);
        }
    }
}
