/*
 * Project value object: adds a star flag to the task-based object, orders projects with starred
 * ones first, and exposes a star image for display. Its Id hides the inherited Id with a settable
 * one, which ProjectsDBAdapter fills from the database.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using TasksAndProjectsOutlookAddin.Properties;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace TasksAndProjectsOutlookAddin.VOS
{
    /// <summary>
    /// Tasks & Projects Project Value Object containing business logic
    /// </summary>
    public class Project : AbstractTaskBasedNotifyingObject, IComparable<Project>, INotifyPropertyChanged
    {        
        private static Bitmap EMPTY_BITMAP = new Bitmap(1, 1);

        #region fields

        private bool _star;

        #endregion

        #region constructors

        protected Project(long id) : base(id)
        {
        }

        public Project(Outlook.TaskItem item, long id) : base(item,id)
        {
        }

        public Project() : base(0)
        {
        }

        #endregion

        #region properties
        public Project Self
        {
            get { return this; }
        }

        public bool Star
        {
            get { return _star; }
            set { _star = value; }
        }

        public new long Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string DisplayName
        {
            get { return Name; }
        }

        #endregion


        public static Project GetNullObject()
        {
            return NullProject.GetInstance();
        }

        public void UiToggleStar()
        {
            _star = !_star;
            Save();
            // Star's setter raises no notification, so the change to the derived StarImage is
            // announced here.
            NotifyPropertyChanged("StarImage");
        }

        public Image StarImage
        {
            get
            {
                if (_star)
                    return Resources.Star;
                // When the project is not starred, a shared 1x1 bitmap is returned instead of
                // null.
                return EMPTY_BITMAP;
            }
        }

        public void Save()
        {
        }

        /// <summary>
        /// This method works as the sorting logic for the Project instances
        /// </summary>
        public int CompareTo(Project p)
        {
            // Starred projects sort before unstarred ones, then by Name.CompareTo. For example, a
            // starred "B" against an unstarred "A" returns -1, so B comes first. A null other
            // project or a null other name sorts after this one.
            if (p == null || p.Name == null)
                return -1;
            else if (Name == null)
                return 1;
            else if (p.Star == Star)
                return Name.CompareTo(p.Name);
            else if (Star)
                return -1;
            else
                return 1;
        }

        public void updateSyncXml()
        {            
            string projectSyncXmlStr = DataModelParser.getProjectSyncXmlStr(this);
            // The body is rebuilt as the sync XML followed directly by the note, replacing
            // whatever the task body held.
            _taskWrapper.Body = projectSyncXmlStr + Note;
        }

        public void copyFrom(Project otherProject)
        {
            // Only name and note are copied; star and the ids stay as they were.
            _name = otherProject.Name;
            Note = otherProject.Note;
        }
    }
}
