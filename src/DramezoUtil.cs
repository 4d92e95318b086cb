/*
 * Static helpers for the add-in's user-facing actions: composing Outlook mail drafts, opening web
 * pages in the default browser, reading registry values, highlighting image-button cells in grids,
 * and parsing stored date strings. Each mail helper creates a MailItem through an Outlook
 * Application object and shows it modally with Display(true), so the user edits and sends it.
 * Every web action goes through LaunchBrowser, which finds the browser in the registry and reports
 * failures in a message box. Date parsing falls back to DATE_NONE when neither accepted format
 * matches.
 */
using Outlook = Microsoft.Office.Interop.Outlook;

using System;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections.ObjectModel;
using Microsoft.Win32;
using System.Diagnostics;
using System.Web;
using System.Drawing;
using System.Globalization;

namespace TasksAndProjectsOutlookAddin
{
    public class DramezoUtil
    {
		public static string WEBSITE_URL = "https://www.tasks-addin.example";

		/// <summary>
		/// Quoting the slashes makes the separator a literal '/' whatever the culture's date
		/// separator is; the fallback parse in ExtractDateFromString relies on it.
		/// </summary>
		public static string DATE_FORMAT = "yyyy'/'MM'/'dd";

        /// <summary>
        /// Far-future sentinel meaning "no date", returned by ExtractDateFromString when parsing
        /// fails, since DateTime cannot be null.
        /// </summary>
        public static DateTime DATE_NONE = new DateTime(4501, 1, 1);

        /// <summary>
        /// Builds a plain-text draft listing the names of incomplete tasks under the heading and
        /// opens it for the user to address and send. Completed tasks are skipped, and an empty
        /// list still gives a draft with just the heading.
        /// </summary>
        public static void delegateObject(string headingName, Collection<Task> taskList)
        {
            StringWriter sw = new StringWriter();
            sw.WriteLine("");
            sw.WriteLine("");
            sw.Write(headingName + ":");
            foreach (Task item in taskList)
            {
                if (item.Completed == false) // incomplete task
                {
                    // Each task goes on its own line as CRLF plus a tab, so tasks A and B give the
                    // heading line followed by a tab-indented "A" line and a tab-indented "B"
                    // line.
                    sw.Write("\r\n\t");
                    sw.Write(item.Name);
                }
            }

            // create a new email
            Outlook.MailItem newEmail =
                (Outlook.MailItem)AddinModule.OutlookAppStatic.CreateItem(Outlook.OlItemType.olMailItem);
            newEmail.Body = sw.ToString() + "\r\n\r\n-----\r\nSent from the Dramezo Outlook Add-In\r\n";
            newEmail.Subject = headingName;

            // open dialog (not send directly)
            newEmail.Display(true);            

        }

        public static String getWindowsProductId()
        {
            string foundproductIdFromRegistry = getWindowsProductId_Registry();

            return foundproductIdFromRegistry;
        }

        /// <summary>
        /// Opens the CurrentVersion key read-only and returns the names of its values, not their
        /// data, each followed by ';', so names A and B give "A;B;". Returns an empty string when
        /// the key is absent or any exception occurs, logging the exception.
        /// </summary>
        private static String getWindowsProductId_Registry()
        {
            try
            {
                Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine
                    .OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion",
                        Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree);
                string valueNames = "";  // includes a ';' between each element
                if (registryKey != null)
                {
                    String[] names = registryKey.GetValueNames();
                    foreach (String name in names)
                    {
                        valueNames += name + ";";
                    }
                    return valueNames;
                }
            }
            catch (Exception e)
            {
                DramezoLog.getInstance().logError("Error reading Windows Product ID from registry", e);
            }

            return "";
        }

        public static void OnBuyDramezo()
        {
            LaunchBrowser("https://www.tasks-addin.example/gtdoutlook/buy.php");
        }

        public static void OpenForgotPassword()
        {
            LaunchBrowser("https://sync.tasks-addin.example/user/forgotpassword");
        }

        /// <summary>
        /// The username is URL-encoded so characters such as '@' or '+' reach the server intact in
        /// the query string.
        /// </summary>
        public static void OnRenewDramezoPro()
        {
            LaunchBrowser(WEBSITE_URL + "/gtdoutlook/renew.php?email="
                + HttpUtility.UrlEncode(DramezoApp.Instance.SyncProps.SyncUsername));
        }

        public static void OnManageSubscription()
        {
            LaunchBrowser(WEBSITE_URL + "/my_account.php?email="
                + HttpUtility.UrlEncode(DramezoApp.Instance.SyncProps.SyncUsername));
        }

        /// <summary>
        /// Starts the browser executable with the URL as its argument. Any failure, including a
        /// missing registry key or an unquoted command, ends in a message box showing the exception
        /// text.
        /// </summary>
        public static void LaunchBrowser(String url)
        {
            try
            {
                String browserPath = GetDefaultBrowserPath();
                Process.Start(browserPath, url);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Reads the default open command of the htmlfile class from HKEY_CLASSES_ROOT and returns
        /// the text between its first pair of double quotes; a command of "C:\b\x.exe" %1 with the
        /// path quoted yields C:\b\x.exe.
        /// </summary>
        private static String GetDefaultBrowserPath()
        {
            String key = @"htmlfile\shell\open\command";
            using (RegistryKey openMethod = Registry.ClassesRoot.OpenSubKey(key, false))
            {
                return ((String)openMethod.GetValue(null, null)).Split('"')[1];
            }
        }

        /// <summary>
        /// Shows the purchase dialog modally, blocking until the user closes it.
        /// </summary>
        public static void showBuyFullVersionNag(String message)
        {
            formBuyDramezo buyDialog = new formBuyDramezo();
            buyDialog.Message = message;
            buyDialog.ShowDialog();
        }

        /// <summary>
        /// Opens a modal feedback draft with the recipient, a placeholder body and the add-in
        /// version in body and subject. Unlike the other mail helpers, it creates its own Outlook
        /// Application object.
        /// </summary>
        public static void sendFeedbackEmail()
        {
            Outlook.Application objApp = new Outlook.ApplicationClass();
            Outlook.MailItem newEmailItem;
            newEmailItem = (Outlook.MailItem)objApp.CreateItem(Outlook.OlItemType.olMailItem);
            newEmailItem.To = "feedback@tasks-addin.example";
            newEmailItem.Body = @"<Type your feedback here>

P.S. I am using Dramezo Outlook Add-In " + DataModel.VERSION;
            newEmailItem.Subject = @"Dramezo Outlook Add-In " + DataModel.VERSION + " feedback";
            newEmailItem.Display(true);
        }

        public static void emailErrorLogToSupport()
        {
            Outlook.Application objApp = AddinModule.Instance.OutlookApp;
            Outlook.MailItem newEmailItem;
            newEmailItem = (Outlook.MailItem)objApp.CreateItem(Outlook.OlItemType.olMailItem);
            newEmailItem.To = "support@tasks-addin.example";
            // The whole error log text becomes the mail body.
            newEmailItem.Body = Logger.GetInstance().GetErrorLogContents();
            newEmailItem.Subject = @"Error log from Dramezo Outlook Add-In " + DataModel.VERSION;
            newEmailItem.Display(true);
        }


        /// <summary>
        /// Hover handler for grids whose image cells act as buttons: it highlights the cell and
        /// shows a hand cursor. Header cells (index -1) are ignored, and column 1 never gets the
        /// highlight.
        /// </summary>
        public static void gridView_ImageButton_CellMouseEnter(
            object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0 && e.ColumnIndex >= 0 && e.ColumnIndex != 1)
            {
                DataGridView grid = (DataGridView)sender;
                DataGridViewCell cell = grid.Rows[e.RowIndex].Cells[e.ColumnIndex];
                if (cell is DataGridViewImageCell)
                {
                    DataGridViewImageCell imgCell = (DataGridViewImageCell)cell;
                    // The selection colour is set too, so a hovered cell in a selected row still
                    // shows the highlight.
                    imgCell.Style.BackColor = Color.FromArgb(255, 231, 162);
                    imgCell.Style.SelectionBackColor = Color.FromArgb(255, 231, 162);
                    grid.Cursor = Cursors.Hand;
                }
            }
        }

        /// <summary>
        /// Restores the grid's background and default selection colour and the arrow cursor. Column
        /// 1 is not excluded here, so leaving an image cell there resets it as well.
        /// </summary>
        public static void gridView_ImageButton_CellMouseLeave(
            object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0 && e.ColumnIndex >= 0)
            {
                DataGridView grid = (DataGridView)sender;
                DataGridViewCell cell = grid.Rows[e.RowIndex].Cells[e.ColumnIndex];
                if (cell is DataGridViewImageCell)
                {
                    DataGridViewImageCell imgCell = (DataGridViewImageCell)cell;
                    imgCell.Style.BackColor = grid.BackgroundColor;
                    imgCell.Style.SelectionBackColor = grid.DefaultCellStyle.SelectionBackColor;
                    grid.Cursor = Cursors.Arrow;
                }
            }
        }
        
        /*
         * Try to extract the date in a developer feasible way here using the un-invariant culture.
         * If this fails, parse the date using a UI friendly format.
         * */
        public static DateTime ExtractDateFromString(String dateStr)
        {
            // Extract date without using builtin date time logic
            try
            {
                // Reads fixed positions: characters 0-3 as year, 5-6 as month and 8-9 as day, so
                // any one-character separator works and both "YYYY-MM-DD" and "YYYY/MM/DD" parse.
                // A string shorter than 10 characters, a non-numeric field or an impossible date
                // throws and drops into the catch.
                string year = dateStr.Substring(0, 4);
                int inpYear = Int32.Parse(year);
                string month = dateStr.Substring(5, 2);
                int inpMonth = Int32.Parse(month);
                string day = dateStr.Substring(8, 2);
                int inpDay = Int32.Parse(day);

                // The numbers are read in the current culture's calendar, so under a non-Gregorian
                // calendar they mean that calendar's year, month and day.
                DateTime newDate = new DateTime(inpYear, inpMonth, inpDay, CultureInfo.CurrentCulture.Calendar);
                return newDate;
            }
            catch (Exception e)
            {
                // Fallback: an exact match against DATE_FORMAT with the current culture; if that
                // fails too, control reaches the DATE_NONE return.
                DateTime parsedDate = new DateTime();
                bool dateParsed = DateTime.TryParseExact(dateStr, DramezoUtil.DATE_FORMAT, null, DateTimeStyles.None, out parsedDate);
                if (dateParsed)
                {
                    return parsedDate;
                }
            }

            return DATE_NONE;
        }
    }
}
