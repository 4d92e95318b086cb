// Stand-in for Outlook hosting the add-in through Add-in Express: starts the sync server stand-in, hands the Outlook stand-in to AddinModule, shows its forms.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using AddinExpress.OL;
using Outlook = Microsoft.Office.Interop.Outlook;
using TasksAndProjectsOutlookAddin;

namespace OutlookHost
{
    /// <summary>
    /// Does what Outlook and Add-in Express do for the add-in, and no more. Arguments, when given,
    /// are the sync server's accounts ("email:password"); otherwise user@example.com:secret.
    /// </summary>
    static class Program
    {
        /// <summary>Port of the sync server stand-in; App.config's SyncServerUrl points at it.</summary>
        private const int SYNC_SERVER_PORT = 18765;
        private const string DEFAULT_ACCOUNT = "user@example.com:secret";
        private const string BROWSER_COMMAND_KEY = @"htmlfile\shell\open\command";

        [STAThread]
        static void Main(string[] args)
        {
            string[] accounts = args.Length > 0 ? args : new string[] { DEFAULT_ACCOUNT };
            new SyncServerStub.SyncServer(SYNC_SERVER_PORT, accounts).Start();

            SetDefaultBrowser(FindBrowserScript());

            Outlook.Application outlook = new Outlook.ApplicationClass();

            AddinModule module = new AddinModule();
            module.HostApplication = outlook;
            module.RaiseAddinStartupComplete();

            List<Form> forms = new List<Form>();
            foreach (ADXOlFormsManager formsManager in module.FormsManagers)
            {
                foreach (ADXOlFormsCollectionItem item in formsManager.Items)
                {
                    Type formType = Type.GetType(item.FormClassName + ", TasksAndProjectsOutlookAddin", true);
                    Form form = (Form)Activator.CreateInstance(formType);
                    form.Show();
                    forms.Add(form);
                }
            }

            if (forms.Count > 0)
            {
                Application.Run(forms[0]);
            }
        }

        /// <summary>
        /// Points the registry's default browser command (where the add-in looks for the browser)
        /// at the stand-in browser script. Under Mono the value is kept in ~/.mono/registry.
        /// </summary>
        private static void SetDefaultBrowser(string browserScript)
        {
            using (RegistryKey command = Registry.ClassesRoot.CreateSubKey(BROWSER_COMMAND_KEY))
            {
                command.SetValue("", "\"" + browserScript + "\" \"%1\"");
            }
        }

        /// <summary>
        /// stubs/browser/browser.sh, found from the folder of this program upwards, so the
        /// build output folder may sit at any depth under stubs/OutlookHost.
        /// </summary>
        private static string FindBrowserScript()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null)
            {
                string candidate = Path.Combine(Path.Combine(dir.FullName, "browser"), "browser.sh");
                if (File.Exists(candidate))
                {
                    return candidate;
                }
                dir = dir.Parent;
            }
            throw new FileNotFoundException("stubs/browser/browser.sh not found above " + AppDomain.CurrentDomain.BaseDirectory);
        }
    }
}
