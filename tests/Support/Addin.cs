using System;
using System.IO;
using Microsoft.Office.Interop.Outlook;
using TasksAndProjectsOutlookAddin;

namespace Tests.Support
{
    /// <summary>
    /// Starts the add-in the way the host does, on a data folder of the test's own.
    /// </summary>
    public static class Addin
    {
        /// <summary>
        /// Points LocalApplicationData at a new empty folder and empties the Outlook stand-in.
        /// Returns the add-in's data folder (where the database and logs go).
        /// </summary>
        public static string NewDataFolder()
        {
            string root = Path.Combine(Path.GetTempPath(), "addin-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", root);
            OutlookSession.Reset();
            return Path.Combine(root, "CalraDexSuite");
        }

        /// <summary>
        /// Hands the Outlook stand-in to a new AddinModule and raises start-up, as Add-in Express does.
        /// </summary>
        public static AddinModule Start()
        {
            AddinModule module = new AddinModule();
            module.HostApplication = new ApplicationClass();
            module.RaiseAddinStartupComplete();
            return module;
        }

        public static AddinModule StartFresh()
        {
            NewDataFolder();
            return Start();
        }
    }
}
