/*
 * Keeps the product catalogue from a web client in an in-memory cache under one key, mirrored to a
 * JSON file in the plugin's configs directory. Start loads the file if it is no more than twelve
 * hours old, and otherwise downloads a fresh copy. It then subscribes to an hourly timer that
 * downloads again once the last update is over twelve hours old. A download retries every minute
 * until it succeeds, then writes the file, records the update time and refreshes the cache. The
 * GetProduct lookups read only the cache, and Stop removes it and ends the timer subscription.
 */
using Clients.Bellissimo.Interfaces;
using Clients.Bellissimo.Models;
using LazyCache;
using Newtonsoft.Json;
using Polly;
using Resto.Front.Api;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using UniversalCommunicatorPlugin.App.Extensions;
using UniversalCommunicatorPlugin.App.Helpers;
using UniversalCommunicatorPlugin.App.Interfaces;
using UniversalCommunicatorPlugin.App.Models;

namespace UniversalCommunicatorPlugin.App.Services
{
    /// <inheritdoc />
    public class NomenclatureService : INomenclatureService
    {
        /// <summary>
        /// Файл с номенклатурой
        /// </summary>
        private readonly string _fileNomenclature;

        /// <summary>
        /// Ключ под которым храним данные в кэше
        /// </summary>
        private readonly string _nomenclatureKey = "Nomenclature.dat";

        /// <summary>
        /// Handle log
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// generic data
        /// </summary>
        private readonly IAppCache _cache;

        /// <summary>
        /// Web client 
        /// </summary>
        private readonly IMenuItemsClient _menuItemsClient;

        /// <summary>
        /// Timer update nomenclature
        /// </summary>
        private readonly IObservable<long> _interval = Observable.Interval(TimeSpan.FromHours(1));

        /// <summary>
        /// Service container
        /// </summary>
        private readonly CompositeDisposable _disposable = new CompositeDisposable();

        /// <summary>
        /// Время обновления номенклатуры
        /// </summary>
        private DateTimeOffset _lastUpdateNomenclature;

        /// <summary>
        /// Задача загрузки номенклатуры, которая повторяется до успеха
        /// </summary>
        private Task _updateTask = Task.CompletedTask;

        public NomenclatureService(ILogger logger, IAppCache cache, IMenuItemsClient menuItemsClient, IPluginIntegrationService pluginIntegrationService)
        {
            this._logger = logger;
            this._cache = cache;
            this._menuItemsClient = menuItemsClient;
            // The same string serves as cache key and file name, so the catalogue file is
            // Nomenclature.dat in the configs directory.
            _fileNomenclature = System.IO.Path.Combine(pluginIntegrationService.GetConfigsDirectoryPath(), _nomenclatureKey);
        }

        /// <inheritdoc />
        public ProductDto GetProduct(Guid productId)
        {
            var cacheData = _cache.Get<NomenclatureData>(_nomenclatureKey);
            if (cacheData is null)
            {
                // Null here means nothing is cached yet, either before the first load finishes or
                // after Stop. An unknown id below also yields null.
                return null;
            }

            return cacheData.Data.FirstOrDefault(entity => entity.Id == productId);
        }

        /// <inheritdoc />
        public List<ProductDto> GetProduct(List<Guid> productIds)
        {
            var cacheData = _cache.Get<NomenclatureData>(_nomenclatureKey);
            if (cacheData is null)
            {
                // Null when nothing is cached, but an empty list when the catalogue holds none of
                // the requested ids.
                return null;
            }

            // Results follow catalogue order, not the order of productIds, and unknown ids are
            // skipped.
            return cacheData.Data.Where(entity => productIds.Contains(entity.Id)).ToList();
        }

        /// <summary>
        /// Method get and write nomenclature data
        /// </summary>
        /// <returns>true or false</returns>
        public bool UpdateNomenclature()
        {
            try
            {
                // A download still retrying is not started a second time, so the timer does not
                // pile up endless retry tasks while the menu service is unreachable.
                if (!_updateTask.IsCompleted)
                    return false;

                // The task is not awaited, so the method returns right after scheduling it. The
                // catch below sees only failures raised while scheduling, and the return value
                // does not reflect the download.
                _updateTask = Task.Run(
                    () =>
                    {
                        // WaitAndRetryForever has no attempt limit. Any exception from the
                        // download or the file write is logged and the whole block runs again a
                        // minute later, so the task ends only on success.
                        var result = Policy
                            .Handle<Exception>()
                            .WaitAndRetryForever(
                                _ => TimeSpan.FromMinutes(1),
                                (exception, _) =>
                                {
                                    this._logger?.Information(exception, "[{Service}] Get or write nomenclature data is failded: {ExMessage}", nameof(NomenclatureService), exception.Message);
                                })
                            .Execute(
                           () =>
                           {
                               // Object initializers run in order, so UpdateAt is stamped before
                               // the download and records when the attempt started.
                               var nomenclatureData = new NomenclatureData
                               {
                                   UpdateAt = DateTimeOffset.Now,
                                   Data = _menuItemsClient.GetMenuItems().ToList()
                               };
                               // FileMode.Create truncates an existing file, so a completed write
                               // leaves only the latest download in it.
                               using (var file = new System.IO.FileStream(_fileNomenclature, System.IO.FileMode.Create))
                               using (System.IO.TextWriter data = new System.IO.StreamWriter(file))
                               {
                                   data.WriteLine(nomenclatureData.StringToJson(Formatting.Indented));
                                   data.Close();
                                   file.Close();

                                   // The timestamp is set only after the file was written, so a
                                   // failed write leaves the previous update time in place.
                                   _lastUpdateNomenclature = nomenclatureData.UpdateAt;

                                   return nomenclatureData;
                               }
                           });


                        if (result != null)
                        {
                            // The cache is refreshed only after the file write, so a failed
                            // attempt keeps the old cached data while the policy retries. The
                            // data does not expire: the next download replaces it.
                            _cache.Add(_nomenclatureKey, result, DateTimeOffset.MaxValue);
                        }

                        return true;
                    });
            }
            catch (Exception ex)
            {
                this._logger.Information(ex, "[{Service}] Method {Method} end working with exception: {EmMessage}", nameof(NomenclatureService), nameof(UpdateNomenclature), ex.Message);
            }

            return false;
        }

        public void Start()
        {
            try
            {
                if (System.IO.File.Exists(_fileNomenclature))
                {
                    using (var file = new System.IO.FileStream(_fileNomenclature, System.IO.FileMode.Open))
                    using (System.IO.TextReader json = new System.IO.StreamReader(file))
                    {
                        NomenclatureData data = null;
                        try
                        {
                            data = JsonConvert.DeserializeObject<NomenclatureData>(json.ReadToEnd());
                        }
                        catch (JsonException ex)
                        {
                            this._logger.Information(ex, "[{Service}] Nomenclature file is corrupt: {ExMessage}", nameof(NomenclatureService), ex.Message);
                        }

                        // A file stamped 08:00 is replaced by a download when Start runs at 20:01,
                        // but is used as is at 19:59. An empty or corrupt file is replaced too.
                        if (data is null || data.UpdateAt.AddHours(12) < DateTimeOffset.Now)
                        {
                            // Both streams are closed before the update starts, because the update
                            // task reopens the same file with FileMode.Create.
                            json.Close();
                            file.Close();

                            _ = UpdateNomenclature();
                        }
                        else
                        {
                            // A fresh file fills the cache directly and sets the update time that
                            // the timer compares against.
                            _cache.Add(_nomenclatureKey, data, DateTimeOffset.MaxValue);
                            _lastUpdateNomenclature = data.UpdateAt;
                        }
                    }
                }
                else
                {
                    _ = UpdateNomenclature();
                }

                // The timer first fires an hour after Start, and each tick downloads only when the
                // last update is over twelve hours old. Until a first load succeeds, the update
                // time keeps its default value, so every tick asks for an update, which starts
                // only when no download is still retrying.
                _interval.Subscribe(_ =>
                {
                    this._logger?.Information("[{Service}] Run update nomenclature, last update {UpdateAt}", nameof(NomenclatureService), _lastUpdateNomenclature);
                    if (_lastUpdateNomenclature.AddHours(12) < DateTimeOffset.Now)
                    {
                        UpdateNomenclature();
                    }
                }).DisposeWith(_disposable);

                this._logger.Information("[{Service}] Start worker updater nomenclature", nameof(NomenclatureService));
            }
            catch (Exception ex)
            {
                // A failure reading the file is only logged. The subscription comes after the file
                // handling, so in that case no timer is subscribed.
                this._logger.Information(ex, "[{Service}] Start worker is failed: {ExMessage}", nameof(NomenclatureService), ex.Message);
            }

        }

        public void Stop()
        {
            // After Stop, GetProduct returns null. A download task already running is not
            // cancelled by disposing the subscription and can still write the file and refill the
            // cache.
            _cache.Remove(_nomenclatureKey);
            _disposable?.Dispose();
            this._logger.Information("[{Service}] Stop worker updater nomenclature", nameof(NomenclatureService));
        }
    }
}
