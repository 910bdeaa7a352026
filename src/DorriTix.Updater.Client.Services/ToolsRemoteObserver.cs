using System.Reactive;
using System.Reactive.Linq;
using Microsoft.Extensions.Configuration;
using DorriTix.Updater.Client.Services.Abstractions;
using DorriTix.Updater.Client.Services.Models;
using JalmeTra.Updater.Dto.Addins;
using JalmeTra.Updater.Dto.Products;
using JalmeTra.Updater.Dto.Versions;
using System.Reactive.Subjects;
using DorriTix.Updater.Client.Services.Enums;


namespace DorriTix.Updater.Client.Services;

/// <summary>
/// Polls the server on a timer and publishes the full list of add-ins that have at least one
/// version; consumers receive it through ToolsRequested.
/// </summary>
public class ToolsRemoteObserver : IToolsRemoteObserver, IDisposable
{
    private IApiManager _apiManager;
    private readonly Subject<IReadOnlyCollection<ToolInfo>> _tools;
    private IReadOnlyCollection<ProductDto> _products;

    private IDisposable? _disposable;
    public ToolsRemoteObserver(IApiManager apiManager)
    {
        _apiManager = apiManager;
        _tools = new Subject<IReadOnlyCollection<ToolInfo>>();
        _products = new List<ProductDto>();
        ToolsProcessed = new Subject<Unit>();
    }
    /// <summary>
    /// Наблюдатель
    /// </summary>
    public IObservable<IReadOnlyCollection<ToolInfo>> ToolsRequested => _tools;

    /// <summary>
    /// Мост, который сигнализирует о том, что плагины были обработаны InstallerToolsService
    /// </summary>
    public Subject<Unit> ToolsProcessed { get; }

    public void Dispose()
    {
        _disposable?.Dispose();

        _tools?.Dispose();

        ToolsProcessed?.Dispose();
    }

    /// <summary>
    /// Создать подписку и регулярную проверку обновлений с заданным интервалом.
    /// </summary>
    public void InitializeRemoteToolsObserving(IConfiguration configuration)
    {
        // A missing key yields 0, which makes the timer period zero; a value of 300 gives a
        // 5-minute period.
        Int32 updateInterval = configuration.GetValue<Int32>("UpdateInterval");

        var autoupdateInterval = TimeSpan.FromSeconds(updateInterval);

        // The first tick fires immediately. Concat runs one GetTools at a time, so a slow fetch
        // delays the next one instead of overlapping it; a failed fetch is skipped and polling
        // goes on.
        _disposable = Observable.Timer(TimeSpan.Zero, autoupdateInterval)
            .Select(_ =>  Observable.FromAsync(GetTools).Catch(Observable.Empty<IReadOnlyCollection<ToolInfo>>()))
            .Concat()
            .Subscribe(rs => _tools.OnNext(rs));
    }
    /// <summary>
    /// Получить данные 
    /// </summary>
    private async Task<IReadOnlyCollection<ToolInfo>> GetTools()
    {
        // The products are fetched once per poll and reused for every add-in, rather than fetched
        // per add-in.
        _products = await _apiManager.GetProducts(); 
        var toolInfos = new List<ToolInfo>(); 
        IReadOnlyCollection<AddinDto> addins = await _apiManager.GetAddins();

        foreach (AddinDto addin in addins)
        {
            // This makes one request per add-in, sequentially, so poll time grows with the size of
            // the catalog.
            IReadOnlyCollection<VersionDto> versions = await _apiManager.GetVersions(addin.Id); 
            // Add-ins with no versions are left out of the published list entirely.
            if (versions.Count > 0) 
            {
                // The first element is taken as the actual version, so it depends on the order the
                // server returns.
                VersionDto actualVersion = versions.FirstOrDefault(); 
                toolInfos.Add(CreateToolInfo(addin, actualVersion, versions, _products));
            }
        }

        return toolInfos;
    }
    /// <summary>
    /// Создание информации о плагине.
    /// </summary>
    /// <param name="dto"></param>
    /// <param name="actualVersion"></param>
    /// <param name="versions"></param>
    /// <param name="products"></param>
    /// <returns></returns>
    private ToolInfo CreateToolInfo(AddinDto dto, VersionDto actualVersion, IEnumerable<VersionDto> versions,
        IEnumerable<ProductDto> products)
    {
        // Так как товаров может быть больше чем указанно в настройках, то заранее все загружаем.
        var productInfo = new ProductInfo(dto.Product, null, null);
        // Matching uses exact, case-sensitive name equality; the first matching product wins.
        ProductDto? product = products.FirstOrDefault(p => p.Name.Equals(dto.Product));
        if (product != null)
        {
            // Without a matching product, the website and Telegram links stay null.
            productInfo = new ProductInfo(dto.Product, product.WebSite, product.Telegram);
        }
          
        // new Version throws on a malformed number, which fails the whole poll.
        return new ToolInfo
        {
            ToolType = dto.IsExternalTool ? ToolType.App : ToolType.Cmd,
            Name = dto.Name,
            Title = dto.Title,
            Description = dto.Description,
            AppType = dto.AppType,
            ActualVersion = actualVersion == null
                ? null
                : new VersionInfo()
                {
                    Version = new Version(actualVersion.Number),
                    VersionId = actualVersion.Id,
                    VersionType = actualVersion.Type,
                    ReleaseNotes = actualVersion.ReleaseNotes
                },
            VersionCount = versions.Count(),
            Versions = versions
                .Select(x => 
                    new VersionInfo () 
                    {
                        Version = new Version(x.Number),
                        VersionId = x.Id,
                        VersionType = x.Type,
                        ReleaseNotes = x.ReleaseNotes
                    }).ToArray(),
            //Версия официальная продаваемая
            MasterVersion = versions
                .Where(v => v.Type == VersionType.Release)
                .Select(v => new Version(v.Number))
                .FirstOrDefault(),
            //Тестовая версия
            DevelopVersion = versions
                .Where(v => v.Type == VersionType.ReleaseCandidate)
                .Select(v => new Version(v.Number))
                .FirstOrDefault(),
            
            IconUrl = dto.IconUrl,
            ProductInfo = productInfo
        };
    }
}
