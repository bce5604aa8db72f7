/*
 * Turns a sale response into a printable fiscal block. The block has a heading line, then five
 * label/value pairs drawn from the response and the given version string, then a QR code holding
 * the response's QrCodeURL.
 */
using Resto.Front.Api.Data.Print;
using System;
using System.Globalization;
using System.Xml.Linq;
using UniversalCommunicatorClientLibrary.Models;

namespace UniversalCommunicatorPlugin.App.Helpers
{
    public static class FiscalDataHelper
    {
        public static Document GetFiscalData(SaleResponseInfo fiscalData, string appletVersion)
        {
            Document document = new Document();
            document.Markup = new XElement("left");
            document.Markup.Add( new XElement("left", $"Фискальная информация"));
            document.Markup.Add(new XElement("pair", new XAttribute("left", "Номер версии ВК"), new XAttribute("right", $"{appletVersion}")));
            document.Markup.Add(new XElement("pair", new XAttribute("left", "Серийный номер ФМ"), new XAttribute("right", $"{fiscalData.TerminalId}")));
            document.Markup.Add(new XElement("pair", new XAttribute("left", "Номер чека"), new XAttribute("right", $"№ {fiscalData.ReceiptSeq}")));
            document.Markup.Add(new XElement("pair", new XAttribute("left", "Фискальный признак"), new XAttribute("right", $"{fiscalData.FiscalSign}")));
            // The response's DateTime must be exactly year, month, day, hour, minute and second
            // digits in the yyyyMMddHHmmss layout. It is reprinted as day.month.year
            // hours:minutes:seconds. Any other layout makes ParseExact throw, so no document is
            // returned.
            document.Markup.Add(new XElement("pair", new XAttribute("left", "Дата и время"), new XAttribute("right", $"{DateTime.ParseExact(fiscalData.DateTime, "yyyyMMddHHmmss", CultureInfo.CurrentCulture).ToString("dd.MM.yyyy HH:mm:ss")}")));
            document.Markup.Add(new XElement("qrcode", new XAttribute("size", "normal"), new XAttribute("correction", "medium"), fiscalData.QrCodeURL));
            return document;
        }
    }
}
