/*
 * Holds one change record: which object it concerns by local and global id, the object's kind, the
 * operation, an optional reference to the object itself, and a committed flag. Both enums number
 * their members from 1, so an unset field holding 0 matches no member.
 */
using System;

namespace TasksAndProjectsOutlookAddin
{
    class TrickleUpdate
    {
		public enum TrickleObjectType { Task = 1, Project = 2, Context = 3, TaskContext = 4,ContactAttachment=5,EmailAttachment=6 };
		public enum TrickleOperationType { Add = 1, Update = 2, Delete = 3 };

        private int m_id;
		private int m_objectId;
		private int m_objectGlobalId; 
		private TrickleObjectType m_objectType;
		private TrickleOperationType m_operationType;
		private DramezoObject m_Object;
        private bool m_committed;

        public int Id
        {
            get { return m_id; }
            set { m_id = value; }
        }


        public int ObjectId
        {
            get { return m_objectId; }
            set { m_objectId = value; }
        }

        public int ObjectGlobalId
        {
            get { return m_objectGlobalId; }
            set { m_objectGlobalId = value; }
        }

        public TrickleObjectType ObjectType
        {
            get { return m_objectType; }
            set { m_objectType = value; }
        }

        public TrickleOperationType OperationType
        {
            get { return m_operationType; }
            set { m_operationType = value; }
        }

		public DramezoObject Object
		{
			get {return m_Object; }
            set { m_Object = value; }
		}

        public bool Committed
        {
            get { return m_committed; }
            set { m_committed = value; }
		}

        /// <summary>
        /// A global id of 0 means none has been assigned; any other value, including a negative
        /// one, counts as assigned.
        /// </summary>
        public bool IsObjectAssignedGlobalId()
        {
			return m_objectGlobalId != 0;
        }		
    }
}
