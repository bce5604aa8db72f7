/*
 * Builds print documents that hold a centered QR code at normal size with medium error correction.
 * GetFeedbackQR encodes a fixed feedback address with the order and organization identifiers in
 * its query string. GetQRCode encodes whatever text it is given.
 */
using Newtonsoft.Json;
using System;
using System.Text;
using System.Xml.Linq;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.UI;

namespace UniversalCommunicatorPlugin.App.Helpers
{
    public static class FeedBackQRHelper
    {
        public static Document GetFeedbackQR(string orderId, string organizationId)
        {
            // Assigning Query replaces any query on the base address, and UriBuilder adds the
            // leading '?' itself.
            var uriBuilder = new UriBuilder("https://feedback.example/qr")
            {
                Query = $"orderId={orderId}&organizationId={organizationId}"
            };

            var uri = uriBuilder.Uri;
            Document document = new Document();
            document.Markup = new XElement("center");
            document.Markup.Add(new XElement("qrcode", new XAttribute("size", "normal"), new XAttribute("correction", "medium"), uri.ToString()));
            return document;
        }

        public static Document GetQRCode(string value)
        {
            Document document = new Document();
            document.Markup = new XElement("center");
            document.Markup.Add(new XElement("qrcode", new XAttribute("size", "normal"), new XAttribute("correction", "medium"), value));
            return document;
        }

        /// <summary>
        /// Serializes the two identifiers to JSON with StringToJson, then returns the UTF-8 bytes
        /// of that JSON as Base64 text.
        /// </summary>
        static string GetEncodeValue(string orderId, string organizationId)
        {
            var feedback = new Models.FeedBackExternalData
            {
                OrderId = orderId,
                OrganizationId = organizationId
            };

            return Convert.ToBase64String(Encoding.UTF8.GetBytes(feedback.StringToJson()));
        }
    }
}
