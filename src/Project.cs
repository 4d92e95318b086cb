using System;

namespace TasksAndProjectsOutlookAddin
{
    /// <summary>
    /// A project of the data model. Projects sort starred first, then by name.
    /// </summary>
    public class Project : DramezoObject, IComparable<Project>
    {
        protected string m_Name;
        /// <summary>
        /// Starts empty rather than null, since the adapters write it as it is.
        /// </summary>
        private string m_Note = "";
        private bool m_Star;

        public Project()
        {
        }

        public Project(string name)
        {
            m_Name = name;
        }

        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public string Note
        {
            get { return m_Note; }
            set { m_Note = value; }
        }

        public bool Star
        {
            get { return m_Star; }
            set { m_Star = value; }
        }

        /// <summary>
        /// Starred projects come before unstarred ones, and ties are ordered by name. A null project
        /// or null name sorts after this one.
        /// </summary>
        public int CompareTo(Project p)
        {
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
    }
}
