using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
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
            ForgetSettings();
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

        /// <summary>
        /// VOSSettings keeps its instance for the process; a new process reads the file again.
        /// </summary>
        public static void ForgetSettings()
        {
            typeof(VOSSettings).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>
        /// Points the default browser at stubs/browser/browser.sh; returns the file it records URLs in.
        /// </summary>
        public static string UseStandInBrowser()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            string script = Path.Combine(root, "stubs", "browser", "browser.sh");
            string log = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("STUB_BROWSER_LOG", log);
            using (RegistryKey command = Registry.ClassesRoot.CreateSubKey(@"htmlfile\shell\open\command"))
            {
                command.SetValue("", "\"" + script + "\" \"%1\"");
            }
            return log;
        }

        /// <summary>
        /// The URLs the stand-in browser recorded, once count of them came (or after 10 s); the log is removed.
        /// </summary>
        public static string[] VisitedUrls(string log, int count)
        {
            Stopwatch wait = Stopwatch.StartNew();
            while (File.ReadAllLines(log).Length < count && wait.ElapsedMilliseconds < 10000)
            {
                System.Threading.Thread.Sleep(50);
            }
            string[] urls = File.ReadAllLines(log);
            Environment.SetEnvironmentVariable("STUB_BROWSER_LOG", null);
            File.Delete(log);
            return urls;
        }
    }
}
