// Stand-in for the POS front's API (Resto.Front.Api): the host's services, with the members the plug-in calls.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Devices;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public interface IOperationService
    {
        /// <summary>The order with this id, or null when the front has none.</summary>
        IOrder GetOrderById(Guid orderId);
        IReadOnlyList<IOrder> GetOrders();
        /// <summary>The order's external data stored under the key, or null.</summary>
        string TryGetOrderExternalDataByKey(IOrder order, string key);
        IEditSession CreateEditSession();
        void AddNotificationMessage(string message, string source, TimeSpan timeout);
        void AddNotificationMessage(string message, TimeSpan timeout);
        void AddErrorMessage(string message, string source, TimeSpan timeout);
        void AddErrorMessage(string message, TimeSpan timeout);
        /// <summary>Adds a button to the plug-ins menu; disposing the result removes it.</summary>
        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager viewManager, IReceiptPrinter receiptPrinter)> callback);
        /// <summary>Registers a cheque processor; disposing the result unregisters it.</summary>
        IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor processor);
    }

    /// <summary>Changes to orders that take effect on SubmitChanges.</summary>
    public interface IEditSession
    {
        void AddOrderExternalData(string key, string value, bool isPublic, IOrder order);
        void SubmitChanges();
    }

    public interface INotificationService
    {
        IObservable<(IReceiptPrinter receiptPrinter, IViewManager viewManager)> CafeSessionOpening { get; }
        IObservable<(IReceiptPrinter receiptPrinter, IViewManager viewManager)> CafeSessionClosing { get; }
    }

    public interface IPluginIntegrationService
    {
        string GetConfigsDirectoryPath();
    }

    public interface ILicensingService
    {
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface ICredentials
    {
    }

    public interface IUser
    {
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        /// <summary>Asks the cashier for a number; null when the dialog is cancelled.</summary>
        int? ShowKeypadDialog(string title);
    }

    public interface IReceiptPrinter
    {
        bool Print(Resto.Front.Api.Data.Print.Document document);
    }
}

namespace Resto.Front.Api.Data.Print
{
    public class Document
    {
        public System.Xml.Linq.XElement Markup { get; set; }
    }
}
