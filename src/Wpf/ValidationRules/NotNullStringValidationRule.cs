using System.Globalization;
using System.Windows.Controls;

namespace UniversalCommunicatorPlugin.App.Wpf.ValidationRules
{
    /// <summary>
    /// Правило валидации, для строк TextBox в окне конфигурации путь полей не проуст путь , а также не может быть null 
    /// </summary>
    sealed class NotNullStringValidationRule :
        ValidationRule
    {
        /// <summary>
        /// Валидация строки
        /// </summary>
        /// <param name="value">Входное значение</param>
        /// <param name="cultureInfo">Информация о культуре</param>
        /// <returns>Результат валидации</returns>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var result = value as string;
            if (result is null)
            {
                return new ValidationResult(false,
                    "Значение должно быть строкой");
            }

            if (string.IsNullOrWhiteSpace(result))
            {
                return new ValidationResult(false,
                   "Значение не может быть пустым");
            }

            return new ValidationResult(true, null);
        }
    }
}
