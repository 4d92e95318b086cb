using System;

namespace TasksAndProjectsOutlookAddin.VOS {
    /// <summary>
    /// Links a task to a context together with the context's position in the task's ordering.
    /// </summary>
    public class TaskContext : IComparable<TaskContext> {

        private Context _context;
        private int _contextOrder;
        private long? _contextId;


        public TaskContext() {

        }

        public TaskContext(Context context, int contextOrder) {
            this._context = context;
            _contextOrder = contextOrder;
        }

        public Context Context {
            get { return this._context; }
            set { _context = value; }
        }

        public int ContextOrder {
            get { return _contextOrder; }
            set { _contextOrder = value; }
        }

        public long? ContextId {
            get {
                return _contextId;
            }
            set {
                _contextId = value;
            }
        }


        /// <summary>
        /// Equal only when both contexts are set, they are equal, and the orders match; two
        /// instances with null contexts are never equal.
        /// </summary>
        public override bool Equals(object obj) {
            if (!(obj is TaskContext)) {
                return false;
            }

            TaskContext toCompareTo = (TaskContext)obj;

            if(_context == null || toCompareTo.Context == null) {
                return false;
            }
            return _context.Equals(toCompareTo.Context) && _contextOrder == toCompareTo._contextOrder;
        }

        /// <summary>
        /// Built from the context and the order, as Equals compares them; without a context it is
        /// the default reference hash.
        /// </summary>
        public override int GetHashCode() {
            return _context == null ? base.GetHashCode() : _context.GetHashCode() ^ _contextOrder;
        }

        /// <summary>
        /// A null other sorts this instance first; a null context sorts last, and two null contexts
        /// compare as equal; the order field does not affect sorting.
        /// </summary>
        public int CompareTo(TaskContext other) {
            if(other == null || other.Context == null) {
                return (other != null && _context == null) ? 0 : -1;
            }

            if(_context == null) {
                return 1;
            }

            return _context.CompareTo(other.Context);
        }
    }
}
