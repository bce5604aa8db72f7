// Stand-in for the Plugin.Extension library: the plug-in's service container (a Ninject kernel) and the
// CompositeDisposable extensions that start its handlers and cheque processors.
using System;
using System.Reactive.Disposables;
using Ninject;
using Ninject.Activation;
using Resto.Front.Api;
using Resto.Front.Api.Devices;
using Serilog;

namespace Plugin.Extension
{
    public static class ServiceProvider
    {
        public static IKernel Container { get; } = new StandardKernel();

        // Each call replaces an earlier binding of the same service, so a plug-in loaded again binds anew.
        public static void AddSingletone<TService>(Func<IContext, TService> factory) =>
            Container.Rebind<TService>().ToMethod(factory).InSingletonScope();

        public static void AddSingletone<TService, TImplementation>() where TImplementation : TService =>
            Container.Rebind<TService>().To<TImplementation>().InSingletonScope();

        public static void AddDependency<TService>(Func<IContext, TService> factory) =>
            Container.Rebind<TService>().ToMethod(factory).InTransientScope();

        public static void AddDependency<TService, TImplementation>() where TImplementation : TService =>
            Container.Rebind<TService>().To<TImplementation>().InTransientScope();

        public static void AddInScope<TService, TImplementation>() where TImplementation : TService =>
            Container.Rebind<TService>().To<TImplementation>().InThreadScope();
    }

    public static class CompositeDisposableExtensions
    {
        /// <summary>Creates the handler with a CompositeDisposable of its own and the logger; both are disposed with the plug-in.</summary>
        public static void AddOperation<T>(this CompositeDisposable disposables, ILogger logger) where T : IDisposable
        {
            var operationDisposables = new CompositeDisposable();
            disposables.Add(operationDisposables);
            disposables.Add((T)Activator.CreateInstance(typeof(T), operationDisposables, logger));
        }

        /// <summary>Creates the processor and registers it with the front; disposing unregisters it.</summary>
        public static void AddChequeProcessor<T>(this CompositeDisposable disposables) where T : IChequeTaskProcessor, new() =>
            disposables.Add(ServiceProvider.Container.Get<IOperationService>().RegisterChequeTaskProcessor(new T()));
    }
}
