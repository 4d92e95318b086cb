/*
 * Tracks licensing and trial state. It validates a license key by regenerating it from the
 * principal and reads activation and trial expiry flags from DramezoApp's state controller. Days
 * left are computed from the date stored in VOSSettings.Init plus FREE_TRIAL_LIMIT_DAYS. A key is
 * the MD5 hex digest of a fixed phrase plus the uppercased principal, with each hex character
 * remapped through DECODE_ARR.
 */
using System;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Windows.Forms;

using Outlook = Microsoft.Office.Interop.Outlook;
using System.Security.Cryptography;

namespace TasksAndProjectsOutlookAddin
{
    public class StateManager
    {
        /// <summary>
        /// 31 characters; each hex digit of the hash picks one by its character code modulo this
        /// length.
        /// </summary>
        private static char[] DECODE_ARR = new char[] {
			'G', '9', '5', 'Q', 'D', 'W', 'J', 'C', 'F',
			'T', 'B', '6', 'X', '0', 'S', 'L', '7', 'M',
			'A', '8', 'K', '3', 'H', '2', 'I', 'N', 'R',
			'4', 'E', 'P', '1'
		};
        private static String _phrase = "LICENSE_SALT_PLACEHOLDER";
        
        internal static int FREE_TRIAL_LIMIT_DAYS = 15;
        private static int FREE_TRIAL_EXTENSION_DAYS = 7;
        
        public static int MAX_FREE_TRIAL_TO_DO_ITEMS = 70;
        public static int MAX_FREE_TRIAL_PROJECTS = 7;
        public static int MAX_FREE_TRIAL_CONTEXTS = 7;


        /// <summary>
        /// Returns false for a null or empty key or principal. Otherwise the key must equal the
        /// regenerated one exactly, case included, while the principal's case does not matter
        /// because it is uppercased before hashing.
        /// </summary>
        public static bool isLicenseKeyValid(string licenseKey, string principal)
        {

            if (String.IsNullOrEmpty(licenseKey) || String.IsNullOrEmpty(principal))
                return false;

            string licenseKeyActual = GenerateLicenseKey(principal);

            return licenseKey.Equals(licenseKeyActual);
        }


        public static bool isFullVersionActivated()
        {
            return DramezoApp.Instance.StateController.FullVersionActivated;
        }

        public static string GetStatusMessage()
        {
            if (isFullVersionActivated())
            {
                return "Full version activated";
            }
            else
            {
                int daysLeft = GetTrialExpiryDaysLeft();
                return "Free trial expires in " + daysLeft + " days";
            }
        }

        public static int GetTrialExpiryDaysLeft()
        {
            DateTime now = DateTime.Now;
            // TimeSpan.Days truncates toward zero, so 2.9 days left reports 2, and half a day past
            // expiry still reports 0.
            return GetTrialExpiryDate().Subtract(now).Days;
        }

        public static DateTime GetTrialExpiryDate()
        {
            VOSSettings settings = VOSSettings.GetInstance();
            DateTime parsedDate = new DateTime();
            // If Init does not match the format, TryParseExact leaves DateTime.MinValue, so the
            // expiry falls 15 days after that and the trial reads as long past.
            DateTime.TryParseExact(settings.Init, VOSSettings.DATE_FORMAT, null, DateTimeStyles.None, out parsedDate);
            return parsedDate.AddDays(FREE_TRIAL_LIMIT_DAYS);
        }

        public static Boolean isTrialVersionExpired()
        {
            return DramezoApp.Instance.StateController.FreeTrialExpired;
        }

        // hard code beta expiry date!
        public static Boolean IsBetaPeriodEnded()
        {
            DateTime betaExpiryDate = new DateTime(2014, 04, 28);

            DateTime now = DateTime.Now;

            return (now > betaExpiryDate);
        }

        /// <summary>
        /// The digest has 32 hex characters, so the key has 32 characters; a '0' (code 48) maps to
        /// index 48 % 31 = 17.
        /// </summary>
        private static String GenerateLicenseKey(String principal)
        {
            String hash = HashString(_phrase + principal.ToUpper());

            StringBuilder sb = new StringBuilder();

            char[] charArr = hash.ToCharArray();
            foreach (var charValue in charArr)
            {
                sb.Append(scrambleChar(charValue));
            }
            return sb.ToString();
        }
        private static char scrambleChar(char charToScramble)
        {
            int index = (int)charToScramble;
            char newChar = DECODE_ARR[index % DECODE_ARR.Length];
            return newChar;
        }

        private static string HashString(string Value)
        {
            MD5CryptoServiceProvider x = new MD5CryptoServiceProvider();
            // Encoding.ASCII writes any non-ASCII character as '?' before hashing.
            byte[] data = System.Text.Encoding.ASCII.GetBytes(Value);
            data = x.ComputeHash(data);
            string ret = "";
            for (int i = 0; i < data.Length; i++)
                ret += data[i].ToString("x2").ToLower();
            return ret;
        }

        
    }
}
