// Stand-in for the UniversalCommunicatorClientLibrary: the client of the fiscal server (UC), its settings and messages.
using System.Collections.Generic;
using System.Net.Http;
using StubLibraries;
using UniversalCommunicatorClientLibrary.Interfaces;
using UniversalCommunicatorClientLibrary.Models;

namespace UniversalCommunicatorClientLibrary
{
    public interface IUniversalCommunicatorClient
    {
        /// <summary>Opens the fiscal shift; false when the UC refuses.</summary>
        bool OpenZReport();
        /// <summary>Closes the fiscal shift; false when the UC refuses.</summary>
        bool CloseZReport();
        /// <summary>Fiscalizes the sale; throws with the UC's reason when it refuses.</summary>
        SaleResponseInfo Sale(SaleRequest request);
        /// <summary>Refunds a sold receipt; false when the UC refuses.</summary>
        bool Refund(RefundSaleRequest request);
        /// <summary>Asks the UC for its state, which changes nothing fiscal; false when refused.</summary>
        bool CheckConnection();
    }

    public class UniversalCommunicatorClient : IUniversalCommunicatorClient
    {
        private readonly IUniversalCommutatorConfig _config;

        public UniversalCommunicatorClient(IUniversalCommutatorConfig config) => _config = config;

        public bool OpenZReport() => Send(HttpMethod.Post, "api/zreport/open");

        public bool CloseZReport() => Send(HttpMethod.Post, "api/zreport/close");

        public SaleResponseInfo Sale(SaleRequest request) =>
            JsonHttp.Get<SaleResponseInfo>(HttpMethod.Post, _config.Address, "api/sale", _config.Token, request);

        public bool Refund(RefundSaleRequest request) => Send(HttpMethod.Post, "api/refund", request);

        public bool CheckConnection() => Send(HttpMethod.Get, "api/status");

        private bool Send(HttpMethod method, string path, object body = null) =>
            JsonHttp.Send(method, _config.Address, path, _config.Token, body).success;
    }
}

namespace UniversalCommunicatorClientLibrary.Interfaces
{
    public interface IUniversalCommutatorConfig
    {
        string Address { get; set; }
        string Token { get; set; }
        /// <summary>Order sources, separated by ';', whose orders are not fiscalized.</summary>
        string NotFiscalSource { get; set; }
    }
}

namespace UniversalCommunicatorClientLibrary.Models
{
    public class UniversalCommutatorConfig : IUniversalCommutatorConfig
    {
        public string Address { get; set; }
        public string Token { get; set; }
        public string NotFiscalSource { get; set; }

        /// <summary>The settings of a new installation: the UC on this machine.</summary>
        public static UniversalCommutatorConfig Default => new UniversalCommutatorConfig
        {
            Address = "http://127.0.0.1:5103",
            Token = "uc-token",
            NotFiscalSource = "Marketplace"
        };
    }

    public class SaleRequest
    {
        public string CompanyInn { get; set; }
        public string CompanyName { get; set; }
        public string CompanyAddress { get; set; }
        public string StaffName { get; set; }
        public string ExtraInfo { get; set; }
        public SaleParams SaleParams { get; set; }
    }

    /// <summary>Sums are in tiins, amounts in thousandths.</summary>
    public class SaleParams
    {
        public List<SaleItem> Items { get; set; }
        public long ReceivedCash { get; set; }
        public long ReceivedCard { get; set; }
    }

    public class SaleItem
    {
        public string Name { get; set; }
        public string Barcode { get; set; }
        public string PackageCode { get; set; }
        public string ClassCode { get; set; }
        public int Amount { get; set; }
        public long Price { get; set; }
        public long Discount { get; set; }
        public long Other { get; set; }
        public int VatPercent { get; set; }
        public decimal Vat { get; set; }
    }

    public class RefundSaleRequest : SaleRequest
    {
        public RefundInformation Information { get; set; }
    }

    /// <summary>Identifies the sold receipt that a refund takes back.</summary>
    public class RefundInformation
    {
        public string TerminalId { get; set; }
        public string ReceiptSeq { get; set; }
        public string DateTime { get; set; }
        public string FiscalSign { get; set; }
    }

    public class SaleResponseInfo
    {
        public string TerminalId { get; set; }
        public string ReceiptSeq { get; set; }
        /// <summary>yyyyMMddHHmmss</summary>
        public string DateTime { get; set; }
        public string FiscalSign { get; set; }
        public string QrCodeURL { get; set; }
        public string AppletVersion { get; set; }
        public long ReceivedCash { get; set; }
        public long ReceivedCard { get; set; }
    }
}
