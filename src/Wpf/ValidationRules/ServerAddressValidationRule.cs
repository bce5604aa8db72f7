using System;
using System.Globalization;
using System.Windows.Controls;

namespace UniversalCommunicatorPlugin.App.Wpf.ValidationRules
{
    /// <summary>
    /// Правило валидации, для строк TextBox в окне всонфигурации. Адрес сервера не должен быть null или возвращать исключение при конвертации в Uri
    /// </summary>
    sealed class ServerAddressValidationRule :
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
                return new ValidationResult(false, "Адрес сервера не корректен");
            }

            try
            {
                _ = new UriBuilder(result);
                return new ValidationResult(true, null);
            }
            catch (UriFormatException)
            {
                return new ValidationResult(false, "Введен не корректный сервер");
            }
            catch (ArgumentNullException)
            {
                return new ValidationResult(false, "Необходимо ввести адрес сервера");
            }
        }
    }
}
