using System;
using System.Collections.Generic;
using System.ComponentModel;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace TasksAndProjectsOutlookAddin
{
    /// <summary>The Project Binding List is a binding list of Project objects.</summary>
    public class ProjectBindingList : BindingList<Project>
    {
        /// <summary>
        /// Sorts the inner list in place through Project's own ordering. Bound controls get no
        /// ListChanged notice from this.
        /// </summary>
        public void ApplyTheSort()
        {
            List<Project> items = this.Items as List<Project>;
            items.Sort();
        }
    }
}
