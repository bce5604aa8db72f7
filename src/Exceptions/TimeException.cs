using System;

namespace UniversalCommunicatorPlugin.App
{
    /// <summary>
    /// Заказ пришел вне фискальных часов организации
    /// </summary>
    public class TimeException : Exception
    {
        public TimeException(string message) : base(message)
        {
        }
    }
}
