using Newtonsoft.Json;
using Serilog;
using System;
using System.Globalization;
using System.IO;
using System.Xml.Schema;
using System.Xml.Serialization;
using Serilog.Debugging;

namespace UniversalCommunicatorPlugin.App.Helpers
{
    public static class ObjectExtensions
    {
        private static DateTimeStyles TimeStyles = DateTimeStyles.None;
        private static NumberStyles NumberStyles = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite
                               | NumberStyles.AllowLeadingSign | NumberStyles.AllowTrailingSign
                               | NumberStyles.AllowDecimalPoint
                               | NumberStyles.AllowThousands | NumberStyles.AllowCurrencySymbol;

        public static string ToXml<T>(this T source)
            where T : class
        {
            var xmlSerializer = new XmlSerializer(typeof(T));

            // Сохраним результат сериализации в строку             
            using (StringWriter textWriter = new StringWriter())
            {
                xmlSerializer.Serialize(textWriter, source);
                return textWriter.ToString();
            }
        }

        /// <summary>
        /// Сериализовать в json объект
        /// </summary>
        /// <param name="source"> Объект который сериализовать</param>
        /// <returns> строка в формате json</returns>
        public static string StringToJson<T>(this T source, Formatting formatting = Formatting.None) where T : class
        {
            if (source is null)
                return null;

            return JsonConvert.SerializeObject(source, formatting);
        }

        /// <summary>
        /// Десериализовать строку в заданный тип
        /// </summary>
        /// <typeparam name="T">Тип в который десериализуем</typeparam>
        /// <param name="source">Строка для десериализации</param>
        /// <returns> Объект desrialisation типа T</returns>
        public static T JsonToObject<T>(this string source) where T : class
        {
            if (string.IsNullOrEmpty(source))
                return null;

            return JsonConvert.DeserializeObject<T>(source);
        }

        /// <summary>
        /// Конвертирует строковое числовое значение в UInt64, используется когда число шестнадцатеричное например 0x000F
        /// </summary>
        /// <param name="src"> входной объект </param>
        /// <returns> ulong представляющий src </returns>
        public static ulong TryToUlongParse(this object src)
        {
            try
            {
                // Строка с префиксом 0x разбирается как шестнадцатеричная
                if (src is string text && text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                    return Convert.ToUInt64(text, 16);
                return src == null ? 0 : Convert.ToUInt64(src, CultureInfo.CurrentCulture);
            }
            catch
            {
                Log.Error("Не удалось преобразовать {Value} в {Type}", src, "UInt64");
                return 0;
            }
        }

        /// <summary>
        /// Конвертирует строковое числовое значение в int32
        /// </summary>
        /// <param name="src"> входной объект </param>
        /// <returns> int32 представляющий src </returns>
        public static int TryToInt32Parse(this object src)
        {
            try
            {
                if (src == null)
                    return 0;

                int.TryParse(src.ToString(), NumberStyles, CultureInfo.CurrentCulture, out var value);
                return value;
            }
            catch
            {
                Log.Error("Не удалось преобразовать {Value} в {Type}", src, "Int32");
                return 0;
            }
        }


        /// <summary>
        /// Получить сумму НДС из суммы позиции(value) и процента(PercentValue) 
        /// </summary>
        /// <param name="sum"> суммы позиции</param>
        /// <param name="PercentValue"> процент </param>
        /// <returns>возвращает сумму НДС</returns>
        public static decimal GetVatSum(this decimal sum, decimal? PercentValue)
        {
            try
            {
                return sum / (100 + Convert.ToDecimal(PercentValue)) * Convert.ToDecimal(PercentValue);
            }
            catch
            {
                return 0;
            }
        }

        public static decimal GetPercent(this object value, object PercentValue)
        {
            try
            {
                decimal.TryParse(value.ToString(), NumberStyles, CultureInfo.CurrentCulture, out var sum);
                decimal.TryParse(PercentValue.ToString(), NumberStyles, CultureInfo.CurrentCulture, out var percentvalue);
                return sum * percentvalue / 100;
            }
            catch
            {
                return 0;
            }
        }
    }
}
