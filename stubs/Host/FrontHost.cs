// Stand-in for the POS front (the host program) that loads the plug-in: it starts the stand-in services,
// binds its own in-memory services into the plug-in's container, creates InitPlugin and carries out the
// cashier's actions, one a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using Clients.Bellissimo.Models;
using Ninject;
using Plugin.Extension;
using Resto.Front.Api;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Results;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Terminal;
using Resto.Front.Api.Devices;
using Resto.Front.Api.UI;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using UniversalCommunicatorClientLibrary.Models;
using UniversalCommunicatorPlugin;
using UniversalCommunicatorPlugin.App.Extensions;

namespace FrontStub
{
    /// <summary>
    /// Binds its in-memory services into the plug-in's container before it creates InitPlugin, then
    /// feeds cashier actions to the plug-in. Menu buttons and cheque processors that the plug-in
    /// registers are kept in Operations, and Execute and Pay call them directly. Dispose disposes
    /// the plug-in before stopping the servers.
    /// </summary>
    public sealed class FrontHost : IDisposable
    {
        private readonly TextWriter _output;
        private readonly Cashier _cashier;
        private readonly NotificationService _notifications = new();
        private readonly List<IDisposable> _servers = new();
        private readonly InitPlugin _plugin;

        public OperationService Operations { get; }

        /// <param name="configsDirectory">The plug-in's configs folder; the services listen where its settings point.</param>
        public FrontHost(string configsDirectory, string ordersFile, TextWriter output)
        {
            _output = TextWriter.Synchronized(output);
            Directory.CreateDirectory(configsDirectory);
            StartServices(configsDirectory);

            Operations = new OperationService(OrdersFile.Load(ordersFile), _output);
            _cashier = new Cashier(_output);
            var container = ServiceProvider.Container;
            container.Rebind<IOperationService>().ToConstant(Operations);
            container.Rebind<INotificationService>().ToConstant(_notifications);
            container.Rebind<IPluginIntegrationService>().ToConstant(new IntegrationService(configsDirectory));
            container.Rebind<ILogger>().ToConstant(new LoggerConfiguration().WriteTo.Sink(new LogSink(_output)).CreateLogger());
            _plugin = new InitPlugin(new CompositeDisposable());
        }

        private void StartServices(string configsDirectory)
        {
            var data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
            var bellissimo = ReadConfig(configsDirectory, "bellissimo_config.xml", BellissimoConfig.Default);
            var fiscal = ReadConfig(configsDirectory, "universalcommunicator_config.xml", UniversalCommutatorConfig.Default);
            var fiscalServer = new FiscalServer(fiscal.Address, "UZ-STUB-000001", "0300");
            _servers.Add(new StubServer(bellissimo.MenuUrl, bellissimo.MenuToken, (path, _) => BellissimoServices.Menu(Path.Combine(data, "menu.json"), path)));
            _servers.Add(new StubServer(bellissimo.OrganizationUrl, bellissimo.OrganizationToken, (path, _) => BellissimoServices.Organization(Path.Combine(data, "organizations.json"), path)));
            _servers.Add(new StubServer(fiscal.Address, fiscal.Token, fiscalServer.Handle));
        }

        private static T ReadConfig<T>(string configsDirectory, string fileName, T defaultConfig)
            where T : class
        {
            var path = Path.Combine(configsDirectory, fileName);
            return File.Exists(path) ? File.ReadAllText(path).FromXml<T>() : defaultConfig;
        }

        /// <summary>Carries out each line; an exception that a plug-in call throws is printed and the next line follows.</summary>
        public void Run(TextReader input)
        {
            _cashier.Input = input;
            string line;
            while ((line = input.ReadLine()) != null)
            {
                try
                {
                    Execute(line.Trim());
                }
                catch (Exception exception)
                {
                    _output.WriteLine($"EXCEPTION: {exception.GetType().Name}: {exception.Message}");
                }
            }
        }

        private void Execute(string line)
        {
            var parts = line.Split(new[] { ' ' }, 2);
            var argument = parts.Length > 1 ? parts[1].Trim() : string.Empty;
            switch (parts[0])
            {
                case "":
                    break;
                case "open":
                    _notifications.Opening.OnNext((_cashier, _cashier));
                    break;
                case "close":
                    _notifications.Closing.OnNext((_cashier, _cashier));
                    break;
                case "menu":
                    if (!Operations.Buttons.TryGetValue(argument, out var button))
                        throw new ArgumentException($"No plug-in button '{argument}'");
                    button((_cashier, _cashier));
                    break;
                case "pay":
                    Pay(Operations.FindOrder(argument));
                    break;
                case "order":
                    var order = Operations.FindOrder(argument);
                    _output.WriteLine($"Order {order.Number} external data: {order.ExternalData.Count}");
                    foreach (var data in order.ExternalData)
                        _output.WriteLine($"{data.Key} = {data.Value}");
                    break;
                default:
                    throw new ArgumentException($"Unknown action '{parts[0]}': open, close, menu <caption>, pay <number>, order <number>");
            }
        }

        /// <summary>Runs the order's cheque task through the registered processors.</summary>
        private void Pay(Order order)
        {
            // A cheque is not printed by a device: each registered processor runs in turn for the
            // same task, the cheque itself is only a CHEQUE output line between the before and
            // after documents, and AfterDoCheckAction always gets a new, empty PostResult. ToList
            // copies the processors, so one that unregisters during the loop does not break it.
            var task = new ChequeTask { OrderId = order.Id };
            foreach (var processor in Operations.Processors.ToList())
            {
                var result = processor.BeforeDoCheckAction(task, _cashier, new CashRegisterChequeExtensions(), _cashier);
                result.BeforeCheque?.ForEach(document => _cashier.Print(document));
                _output.WriteLine($"CHEQUE: order {order.Number}, sum {order.ResultSum}");
                result.AfterCheque?.ForEach(document => _cashier.Print(document));
                processor.AfterDoCheckAction(task, new PostResult(), _cashier, _cashier);
            }
        }

        public void Dispose()
        {
            _plugin.Dispose();
            _servers.ForEach(server => server.Dispose());
        }
    }

    /// <summary>Writes the plug-in's log to the front's output.</summary>
    public sealed class LogSink : ILogEventSink
    {
        private readonly TextWriter _output;

        public LogSink(TextWriter output) => _output = output;

        public void Emit(LogEvent logEvent) => _output.WriteLine($"{logEvent.Timestamp:HH:mm:ss} [{logEvent.Level}] {logEvent.RenderMessage()}");
    }

    public sealed class OperationService : IOperationService
    {
        private readonly List<Order> _orders;
        private readonly TextWriter _output;

        public OperationService(List<Order> orders, TextWriter output)
        {
            _orders = orders;
            _output = output;
        }

        public Dictionary<string, Action<(IViewManager viewManager, IReceiptPrinter receiptPrinter)>> Buttons { get; } = new();
        public List<IChequeTaskProcessor> Processors { get; } = new();

        public Order FindOrder(string number) =>
            _orders.FirstOrDefault(order => order.Number.ToString() == number) ?? throw new ArgumentException($"No order {number}");

        public IOrder GetOrderById(Guid orderId) => _orders.FirstOrDefault(order => order.Id == orderId);

        public IReadOnlyList<IOrder> GetOrders() => _orders;

        public string TryGetOrderExternalDataByKey(IOrder order, string key) =>
            ((Order)order).ExternalData.TryGetValue(key, out var value) ? value : null;

        public IEditSession CreateEditSession() => new EditSession();

        /// <summary>
        /// Unlike the front, which shows these on screen, notifications and errors are only written
        /// to the output, and their source and timeout are ignored.
        /// </summary>
        public void AddNotificationMessage(string message, string source, TimeSpan timeout) => _output.WriteLine($"NOTIFY: {message}");

        public void AddNotificationMessage(string message, TimeSpan timeout) => AddNotificationMessage(message, null, timeout);

        public void AddErrorMessage(string message, string source, TimeSpan timeout) => _output.WriteLine($"ERROR: {message}");

        public void AddErrorMessage(string message, TimeSpan timeout) => AddErrorMessage(message, null, timeout);

        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager viewManager, IReceiptPrinter receiptPrinter)> callback)
        {
            Buttons.Add(caption, callback);
            return Disposable.Create(() => Buttons.Remove(caption));
        }

        public IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor processor)
        {
            Processors.Add(processor);
            return Disposable.Create(() => Processors.Remove(processor));
        }

        private sealed class EditSession : IEditSession
        {
            private readonly List<Action> _changes = new();

            /// <summary>
            /// isPublic is ignored here. The value is stored only when SubmitChanges replays the
            /// queued changes in order.
            /// </summary>
            public void AddOrderExternalData(string key, string value, bool isPublic, IOrder order) =>
                _changes.Add(() => ((Order)order).ExternalData[key] = value);

            public void SubmitChanges() => _changes.ForEach(change => change());
        }
    }

    public sealed class NotificationService : INotificationService
    {
        public Subject<(IReceiptPrinter receiptPrinter, IViewManager viewManager)> Opening { get; } = new();
        public Subject<(IReceiptPrinter receiptPrinter, IViewManager viewManager)> Closing { get; } = new();

        public IObservable<(IReceiptPrinter receiptPrinter, IViewManager viewManager)> CafeSessionOpening => Opening;
        public IObservable<(IReceiptPrinter receiptPrinter, IViewManager viewManager)> CafeSessionClosing => Closing;
    }

    public sealed class IntegrationService : IPluginIntegrationService
    {
        private readonly string _configsDirectory;

        public IntegrationService(string configsDirectory) => _configsDirectory = configsDirectory;

        public string GetConfigsDirectoryPath() => _configsDirectory;
    }

    /// <summary>The cashier at the register: answers the plug-in's questions with the next input line and prints the documents.</summary>
    public sealed class Cashier : IViewManager, IReceiptPrinter, ICashRegisterInfo
    {
        private readonly TextWriter _output;

        public Cashier(TextWriter output) => _output = output;

        public TextReader Input { get; set; }

        /// <summary>
        /// Unlike the front's on-screen keypad, the answer is the next input line, which is
        /// therefore not run as an action. A blank or non-numeric line gives null, which the
        /// plug-in treats as a cancelled dialog.
        /// </summary>
        public int? ShowKeypadDialog(string title)
        {
            _output.WriteLine($"ASK: {title}");
            return int.TryParse(Input?.ReadLine()?.Trim(), out var number) ? number : null;
        }

        public bool Print(Document document)
        {
            // Nothing reaches a printer: the document's markup goes to the output, and success is
            // always reported.
            _output.WriteLine(document.Markup);
            return true;
        }
    }
}
