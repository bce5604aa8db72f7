namespace UniversalCommunicatorPlugin.App.Models
{
    /// <summary>
    /// Модель данных необходимых для массива SaleItem
    /// </summary>
    public class SaleItemRawValue
    {
        /// <summary>
        /// Наименование товара
        /// </summary>
        public string Name { get; set; }
        public decimal Amount { get; set; }

        /// <summary>
        /// Код упаковки товара
        /// </summary>
        public string PackageCode { get; set; }

        /// <summary>
        /// Штриход товара
        /// </summary>
        public string Barcode { get; set; }

        /// <summary>
        /// ИКПУ код
        /// </summary>
        public string Ikpu { get; set; }

        /// <summary>
        /// Сумма скидки позиции
        /// </summary>
        public decimal FullAmountPosition { get; set; }

        /// <summary>
        /// Сумма скидки заказа
        /// </summary>
        public decimal FullAmountOrder { get; set; }

        /// <summary>
        /// Сумма спиcанная по сертификату
        /// </summary>
        public decimal AmountCert { get; set; }

        /// <summary>
        /// Конечная сумма для позиции
        /// </summary>
        public decimal ResultAmount { get; set; }

        /// <summary>
        /// Налог на добавленую стоимость, в процентном соотношении
        /// </summary>
        public decimal? VatPercent { get; set; }
    }
}
