namespace Common.Core.Interfaces
{
    /// <summary>
    /// How the application reacts to a tapped notification: DEFAULT opens what it points to at
    /// once, ACTION asks the user first.
    /// </summary>
    public enum NotificationInteractionType
    {
        DEFAULT,
        ACTION
    }
}
