/*
 * Holds one DataModel and the Outlook application object in static fields, so any code can set and
 * fetch them without passing references. Nothing here initializes them, so both read null until
 * they are set.
 */
using Microsoft.Office.Interop.Outlook;
using System.Data.SqlServerCe;
using TasksAndProjectsOutlookAddin.VOS;

namespace TasksAndProjectsOutlookAddin
{
    public class DataModelStore
    {
        public static DataModel GetDataModel()
        {
            return _dataModel;
        }
        public static void SetDataModel(DataModel dataModel)
        {
            _dataModel = dataModel;
        }

        public static _Application OutlookApplication
        {
            get { return _outlookApp; }
            set { _outlookApp = value; }
        }


        private static DataModel _dataModel;
        private static _Application _outlookApp;
    }
}
