namespace Common.Core.Interfaces
{
    /// <summary>
    ///     Реакция приложения на открытое уведомление: DEFAULT сразу открывает то, на что оно
    ///     указывает, ACTION сначала спрашивает пользователя
    /// </summary>
    public enum NotificationInteractionType
    {
        DEFAULT,
        ACTION
    }
}
