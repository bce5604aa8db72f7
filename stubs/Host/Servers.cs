// Stand-ins for the services the plug-in talks to, as small HTTP servers on this machine: the Bellissimo menu
// and organization services (answering from the data files in Data/) and the UC fiscal server, a plain
// stand-in for a server that commands a fiscal module. Each refuses a wrong token.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UniversalCommunicatorClientLibrary.Models;

namespace FrontStub
{
    /// <summary>Answers each request with the handler's object as JSON; a KeyNotFoundException is 404, any other exception 409 with its message.</summary>
    public sealed class StubServer : IDisposable
    {
        /// <summary>
        /// Each server takes requests one at a time on its own background thread. It picks the
        /// answer by URL path alone and does not check the HTTP method. FiscalServer keeps its
        /// shift flag, receipt counter and sold receipts only in memory, so a new run starts with a
        /// closed shift, no receipts and numbering from 1. Every FiscalServer request is handled
        /// under a single lock.
        /// </summary>
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _token;
        private readonly Func<string, string, object> _handle;

        /// <param name="handle">(path, request body) to the answer</param>
        public StubServer(string address, string token, Func<string, string, object> handle)
        {
            _token = token;
            _handle = handle;
            _listener.Prefixes.Add(address.TrimEnd('/') + "/");
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return; // the listener was closed
                }

                var (status, text) = Answer(context.Request);
                var bytes = Encoding.UTF8.GetBytes(text);
                context.Response.StatusCode = (int)status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private (HttpStatusCode, string) Answer(HttpListenerRequest request)
        {
            if (request.Headers["Authorization"] != "Bearer " + _token)
                return (HttpStatusCode.Unauthorized, "Неверный токен");
            try
            {
                using var body = new StreamReader(request.InputStream, Encoding.UTF8);
                return (HttpStatusCode.OK, JsonConvert.SerializeObject(_handle(request.Url.AbsolutePath, body.ReadToEnd())));
            }
            catch (KeyNotFoundException exception)
            {
                return (HttpStatusCode.NotFound, exception.Message);
            }
            catch (Exception exception)
            {
                return (HttpStatusCode.Conflict, exception.Message);
            }
        }

        public void Dispose() => _listener.Close();
    }

    public static class BellissimoServices
    {
        /// <summary>GET api/products: the products of the menu file.</summary>
        public static object Menu(string menuFile, string path) =>
            path == "/api/products" ? JToken.Parse(File.ReadAllText(menuFile)) : throw new KeyNotFoundException(path);

        /// <summary>GET api/organizations/{terminalId}: the organization of that terminal in the organizations file.</summary>
        public static object Organization(string organizationsFile, string path)
        {
            const string prefix = "/api/organizations/";
            var terminalId = path.StartsWith(prefix) ? Uri.UnescapeDataString(path.Substring(prefix.Length)) : throw new KeyNotFoundException(path);
            return JObject.Parse(File.ReadAllText(organizationsFile))[terminalId]
                ?? throw new KeyNotFoundException($"Организация для терминала {terminalId} не найдена");
        }
    }

    /// <summary>
    /// The UC fiscal server: keeps the shift, sells in an open shift when the payments equal the items'
    /// sum, numbers and signs the receipts, and refunds a sold receipt once.
    /// </summary>
    public sealed class FiscalServer
    {
        private readonly string _address;
        private readonly string _terminalId;
        private readonly string _appletVersion;
        private readonly Dictionary<string, bool> _refundedReceipts = new();
        private bool _shiftOpen;
        private int _receiptSeq;

        public FiscalServer(string address, string terminalId, string appletVersion)
        {
            _address = address.TrimEnd('/');
            _terminalId = terminalId;
            _appletVersion = appletVersion;
        }

        public object Handle(string path, string body)
        {
            lock (_refundedReceipts)
            {
                switch (path)
                {
                    case "/api/status":
                        return new { TerminalId = _terminalId, ShiftOpen = _shiftOpen };
                    case "/api/zreport/open":
                        _shiftOpen = !_shiftOpen ? true : throw new InvalidOperationException("Смена уже открыта");
                        return new { ShiftOpen = _shiftOpen };
                    case "/api/zreport/close":
                        _shiftOpen = _shiftOpen ? false : throw new InvalidOperationException("Смена уже закрыта");
                        return new { ShiftOpen = _shiftOpen };
                    case "/api/sale":
                        return Sale(JsonConvert.DeserializeObject<SaleRequest>(body));
                    case "/api/refund":
                        return Refund(JsonConvert.DeserializeObject<RefundSaleRequest>(body));
                    default:
                        throw new KeyNotFoundException(path);
                }
            }
        }

        private SaleResponseInfo Sale(SaleRequest request)
        {
            RequireOpenShift();
            var items = request.SaleParams?.Items;
            if (items is null || items.Count == 0)
                throw new InvalidOperationException("В чеке нет позиций");
            var total = items.Sum(item => item.Price - item.Discount - item.Other);
            var paid = request.SaleParams.ReceivedCash + request.SaleParams.ReceivedCard;
            if (paid != total)
                throw new InvalidOperationException($"Сумма оплат {paid} не равна сумме позиций {total}");

            var receiptSeq = (++_receiptSeq).ToString(CultureInfo.InvariantCulture);
            var dateTime = DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            var fiscalSign = Sign($"{_terminalId}|{receiptSeq}|{dateTime}|{total}");
            _refundedReceipts[$"{_terminalId}|{receiptSeq}|{fiscalSign}"] = false;
            return new SaleResponseInfo
            {
                TerminalId = _terminalId,
                ReceiptSeq = receiptSeq,
                DateTime = dateTime,
                FiscalSign = fiscalSign,
                QrCodeURL = $"{_address}/check?t={_terminalId}&r={receiptSeq}&c={dateTime}&s={fiscalSign}",
                AppletVersion = _appletVersion,
                ReceivedCash = request.SaleParams.ReceivedCash,
                ReceivedCard = request.SaleParams.ReceivedCard
            };
        }

        private object Refund(RefundSaleRequest request)
        {
            RequireOpenShift();
            var receipt = $"{request.Information?.TerminalId}|{request.Information?.ReceiptSeq}|{request.Information?.FiscalSign}";
            if (!_refundedReceipts.TryGetValue(receipt, out var refunded))
                throw new KeyNotFoundException($"Чек {receipt} не найден");
            _refundedReceipts[receipt] = !refunded ? true : throw new InvalidOperationException($"Чек {receipt} уже возвращен");
            return new { Refunded = true };
        }

        private void RequireOpenShift()
        {
            if (!_shiftOpen)
                throw new InvalidOperationException("Смена не открыта");
        }

        /// <summary>Twelve digits derived from the receipt's data.</summary>
        private static string Sign(string receipt)
        {
            using var sha = SHA256.Create();
            var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(receipt));
            return (BitConverter.ToUInt64(hash, 0) % 1_000_000_000_000UL).ToString("D12", CultureInfo.InvariantCulture);
        }
    }
}
