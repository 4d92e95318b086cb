namespace TasksAndProjectsOutlookAddin
{
    /// <summary>
    /// Marks what can be attached to a task: an email, a contact, a note or a text message.
    /// </summary>
    public interface ITaskAttachment
    {
    }
}
