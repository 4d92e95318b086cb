using System;

namespace TasksAndProjectsOutlookAddin
{
    /// <summary>
    /// A context of the data model. Contexts sort starred first, then by name.
    /// </summary>
    public class Context : DramezoObject, IComparable<Context>
    {
        protected string m_Name;
        /// <summary>
        /// Starts empty rather than null, since the adapters write it as it is.
        /// </summary>
        private string m_Note = "";
        private bool m_Star;

        public Context()
        {
        }

        public Context(string name)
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
        /// Starred contexts come before unstarred ones, and ties are ordered by name. A null context
        /// or null name sorts after this one.
        /// </summary>
        public int CompareTo(Context c)
        {
            if (c == null || c.Name == null)
                return -1;
            else if (Name == null)
                return 1;
            else if (c.Star == Star)
                return Name.CompareTo(c.Name);
            else if (Star)
                return -1;
            else
                return 1;
        }
    }
}
