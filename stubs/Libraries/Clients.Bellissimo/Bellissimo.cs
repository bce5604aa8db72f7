// Stand-in for the Clients.Bellissimo library: the clients of the menu and organization services, their settings and data.
using System;
using System.Collections.Generic;
using System.Net.Http;
using Clients.Bellissimo.Interfaces;
using Clients.Bellissimo.Models;
using LazyCache;
using StubLibraries;

namespace Clients.Bellissimo.Interfaces
{
    public interface IBellissimoConfig
    {
        string MenuUrl { get; set; }
        string MenuToken { get; set; }
        string OrganizationUrl { get; set; }
        string OrganizationToken { get; set; }
        string TerminalId { get; set; }
    }

    public interface IMenuItemsClient
    {
        IEnumerable<ProductDto> GetMenuItems();
    }

    public interface IOrganizationClient
    {
        OrganizationDto GetOrganization(string terminalId);
    }

    public interface IWebSocketClient
    {
        void Start();
    }
}

namespace Clients.Bellissimo.Models
{
    public class BellissimoConfig : IBellissimoConfig
    {
        public string MenuUrl { get; set; }
        public string MenuToken { get; set; }
        public string OrganizationUrl { get; set; }
        public string OrganizationToken { get; set; }
        public string TerminalId { get; set; }

        /// <summary>The settings of a new installation: the services on this machine.</summary>
        public static BellissimoConfig Default => new BellissimoConfig
        {
            MenuUrl = "http://127.0.0.1:5101",
            MenuToken = "menu-token",
            OrganizationUrl = "http://127.0.0.1:5102",
            OrganizationToken = "organization-token",
            TerminalId = "T-0001"
        };
    }

    public class ProductDto
    {
        public Guid Id { get; set; }
        public string PackageCode { get; set; }
        public string Barcode { get; set; }
        public string Ikpu { get; set; }
    }

    public class OrganizationDto
    {
        public Guid Id { get; set; }
        public string Inn { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public TimeInterval DineInFiscalTimes { get; set; }
        public TimeInterval DeliveryFiscalTimes { get; set; }
        public TimeInterval PickUpFiscalTimes { get; set; }
    }

    /// <summary>Hours per day of week, each as "HH:mm-HH:mm".</summary>
    public class TimeInterval
    {
        public List<string> Monday { get; set; }
        public List<string> Tuesday { get; set; }
        public List<string> Wednesday { get; set; }
        public List<string> Thursday { get; set; }
        public List<string> Friday { get; set; }
        public List<string> Saturday { get; set; }
        public List<string> Sunday { get; set; }
    }
}

namespace Clients.Bellissimo.Clients
{
    public class MenuItemsClient : IMenuItemsClient
    {
        private readonly IBellissimoConfig _config;

        public MenuItemsClient(IBellissimoConfig config) => _config = config;

        public IEnumerable<ProductDto> GetMenuItems() =>
            JsonHttp.Get<List<ProductDto>>(HttpMethod.Get, _config.MenuUrl, "api/products", _config.MenuToken);
    }

    public class OrganizationClient : IOrganizationClient
    {
        private readonly IBellissimoConfig _config;
        private readonly IAppCache _cache;

        public OrganizationClient(IBellissimoConfig config, IAppCache cache)
        {
            _config = config;
            _cache = cache;
        }

        /// <summary>The organization is kept in the cache under "BellissimoOrganization" until that key is removed.</summary>
        public OrganizationDto GetOrganization(string terminalId) =>
            _cache.GetOrAdd("BellissimoOrganization", () => JsonHttp.Get<OrganizationDto>(HttpMethod.Get,
                _config.OrganizationUrl, "api/organizations/" + Uri.EscapeDataString(terminalId ?? string.Empty), _config.OrganizationToken));
    }

    /// <summary>
    /// A plain stand-in: the real client listens to the organization service's socket for changes,
    /// and no such socket can be had here, so Start connects to nothing.
    /// </summary>
    public class WebSocketOrganizationClient : IWebSocketClient
    {
        public void Start()
        {
        }
    }
}
