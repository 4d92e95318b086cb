/*
 * Adds an in-place sort of the list's items by Context's own comparison; BindingList raises no
 * ListChanged event for it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace TasksAndProjectsOutlookAddin.VOS
{
    public class ContextBindingList : BindingList<Context>
    {

        public void ApplyTheSort()
        {
            List<Context> itemsAsList = this.Items as List<Context>;

            itemsAsList.Sort();
        }
    }
}
