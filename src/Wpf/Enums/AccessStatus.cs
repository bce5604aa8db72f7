namespace UniversalCommunicatorPlugin.App.Wpf.Enums
{
    /// <summary>
    /// Результат проверки доступа к сервису
    /// </summary>
    public enum AccessStatus
    {
        /// <summary>
        /// Проверка не выполнялась
        /// </summary>
        None,

        /// <summary>
        /// Сервис ответил
        /// </summary>
        Available,

        /// <summary>
        /// Сервис отказал или недоступен
        /// </summary>
        Unavailable
    }
}
