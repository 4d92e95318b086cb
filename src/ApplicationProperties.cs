using System;

namespace TasksAndProjectsOutlookAddin
{
    class ApplicationProperties
    {
        /// <summary>
        /// The database schema version is kept apart from the application version, so a release can
        /// change one without the other.
        /// </summary>
        public static string DB_VERSION = "5.5.0";
        public static string APPLICATION_VERSION = "5.5.10";
        public static Boolean IS_OUTLOOK_ADDIN = true;
        /// <summary>
        /// Base URL of the sync server; the host's appSettings key "SyncServerUrl" overrides the default.
        /// </summary>
        public static string SYNC_SERVER_URL = System.Configuration.ConfigurationManager.AppSettings["SyncServerUrl"] ?? "https://sync.tasks-addin.example";

    }
}
