/*
 * Adds property-change events to the task-based value object so that bound controls can refresh.
 * Subclasses call NotifyPropertyChanged from their setters with the changed property's name.
 */
using System;
using System.ComponentModel;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace TasksAndProjectsOutlookAddin.VOS
{
    /// <summary>
    /// A task-based value object that tells bound controls when one of its properties changes.
    /// </summary>
    public abstract class AbstractTaskBasedNotifyingObject : AbstractTaskBasedObject, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected AbstractTaskBasedNotifyingObject(long id) : base(id)
        {
        }

        protected AbstractTaskBasedNotifyingObject(Outlook.TaskItem item, long id) : base(item, id)
        {
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            // The handler is copied to a local so that a handler removed between the null check
            // and the call cannot leave the call on null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
