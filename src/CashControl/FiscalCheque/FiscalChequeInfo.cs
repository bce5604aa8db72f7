using Resto.Front.Api.Data.Print;

namespace UniversalCommunicatorPlugin.App.CashControl.FiscalCheque
{
    /// <summary>
    /// Документы, печатаемые до и после чека заказа
    /// </summary>
    public class FiscalChequeInfo
    {
        /// <summary>
        /// Печатается перед чеком: QR код обратной связи
        /// </summary>
        public Document BeforeCheque { get; set; } = new Document { Markup = new System.Xml.Linq.XElement("left") };

        /// <summary>
        /// Печатается после чека: фискальные данные
        /// </summary>
        public Document AfterCheque { get; set; } = new Document { Markup = new System.Xml.Linq.XElement("left") };
    }
}
