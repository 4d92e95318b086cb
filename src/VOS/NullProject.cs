namespace TasksAndProjectsOutlookAddin.VOS
{
    /// <summary>
    /// The project of tasks that belong to none: one shared instance with id 0 and no Outlook task.
    /// </summary>
    public class NullProject : Project
    {
        private static NullProject _instance = new NullProject();

        private NullProject() : base(0)
        {
        }

        public static NullProject GetInstance()
        {
            return _instance;
        }
    }
}
