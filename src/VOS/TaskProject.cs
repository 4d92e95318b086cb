using System;
using TasksAndProjectsOutlookAddin;
using System.Text.RegularExpressions;

namespace TasksAndProjectsOutlookAddin.VOS{
    /// <summary>
    /// A task attached to a project
    /// </summary>
    public class TaskProject : IComparable<TaskProject> {
        private Project _project;
        private int _projectOrder;
        private long? _projectId;

        /// <summary>
        /// Links a task to a project together with the project's position in the task's ordering.
        /// </summary>
        public TaskProject(Project project, int projectOrder) {
            this._project = project;
            _projectOrder = projectOrder;
        }

        public TaskProject() {

        }

        public Project Project {
            get { return this._project; }
            set { _project = value; }
        }
        
        public int ProjectOrder {
            get { return _projectOrder; }
            set { _projectOrder = value; }
        }

        public long? ProjectId {
            get {
                return _projectId;
            }
            set {
                _projectId = value;
            }
        }

        /// <summary>
        /// Equal only when both projects are set, they are equal, and the orders match.
        /// </summary>
        public override bool Equals(object obj) {
            if (!(obj is TaskProject)) {
                return false;
            }

            TaskProject toCompareTo = (TaskProject)obj;

            if(_project == null || toCompareTo.Project == null) {
                return false;
            }
            return this._project.Equals(toCompareTo.Project) && this._projectOrder == toCompareTo._projectOrder;
        }

        /// <summary>
        /// Built from the project and the order, as Equals compares them; without a project it is
        /// the default reference hash.
        /// </summary>
        public override int GetHashCode() {
            return _project == null ? base.GetHashCode() : _project.GetHashCode() ^ _projectOrder;
        }

        /// <summary>
        /// Returns the text to display in the UI
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            // Throws if no project is set.
            return this._project.DisplayName;
        }

        /// <summary>
        /// Creates task's project, or update an existing project definition using object from DB.
        /// </summary>
        /// <param name="projectFromDatabase">NOTE: It's a basic Project object with the data from Data Base. It should not to be added to the project's tasks!!!</param>
        public void CreateOrUpdateProject(Project projectFromDatabase) {
            // A new project gets every field copied from the database object; an existing one has
            // only Id, Name and Star refreshed, keeping its other state.
            if (_project == null) {
                //didn't exist before, creating object
                _project = new Project();

                //copy db red object into our object
                DramezoJsonUtils.CopyObject(projectFromDatabase, _project);
            } else {
                //update fields
                _project.Id = projectFromDatabase.Id;
                _project.Name = projectFromDatabase.Name;
                _project.Star = projectFromDatabase.Star;
            }
        }

        /// <summary>
        /// Returns true if this task project's Project has same name as the projectName
        /// </summary>
        /// <param name="projectName"></param>
        /// <param name="keepCurlyBrackets">True to compare the names with their curly brackets; false to remove (normalize) them first</param>
        /// <returns></returns>
        internal bool HasName(string projectName, bool keepCurlyBrackets) {
            // When keepCurlyBrackets is true the names are compared as they are, so braces count;
            // otherwise every '{' and '}' is removed first. For example "{Home}" matches "home"
            // only when it is false.
            if(keepCurlyBrackets) {
                return this._project.Name.Equals(projectName, StringComparison.CurrentCultureIgnoreCase);
            } else {
                //replace curly brackets
                String ownName = Regex.Replace(this._project.Name, @"[\{\}]*", "");
                String otherName = Regex.Replace(projectName, @"[\{\}]*", "");
                return ownName.Equals(otherName, StringComparison.CurrentCultureIgnoreCase);
            }
        }

        /// <summary>
        /// A null other sorts this instance first; a null project sorts last, and two null projects
        /// compare as equal; the order field does not affect sorting.
        /// </summary>
        public int CompareTo(TaskProject other) {
            if(other == null || other.Project == null) {
                return (other != null && _project == null) ? 0 : -1;
            }

            if(_project == null) {
                return 1;
            }

            return _project.CompareTo(other.Project);
        }
    }
}
