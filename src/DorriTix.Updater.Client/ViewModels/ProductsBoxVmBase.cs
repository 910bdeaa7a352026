/*
 * Base class for a box that lists products for one release channel. Each ToolsRequested batch is
 * handled on the UI thread. Tools pass the subclass's tool filter and must have at least one
 * version matching its version filter. Each surviving tool is grouped under a ProductVm by product
 * name, with a product created when none matches. The tool is then handed over with only its
 * matching versions. ToolsProcessed is signalled after every batch. Products are exposed sorted by
 * name.
 */
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using DorriTix.Updater.Client.Abstractions;
using DorriTix.Updater.Client.Extensions;
using DorriTix.Updater.Client.Services.Abstractions;
using DorriTix.Updater.Client.Services.Enums;
using DorriTix.Updater.Client.Services.Models;

namespace DorriTix.Updater.Client.ViewModels;

public abstract class ProductsBoxVmBase : ReactiveObject
{
    private readonly IToolsRemoteObserver _toolRemoteObserver;
    private readonly IServiceProvider _serviceProvider;
    private readonly SourceList<ProductVm> _products = new();
    private ReadOnlyObservableCollection<ProductVm>? _productsCollection;

    public abstract ProductState ProductState { get; }

    protected ProductsBoxVmBase(IToolsRemoteObserver toolRemoteObserver, IServiceProvider serviceProvider)
    {
        _toolRemoteObserver = toolRemoteObserver;
        _serviceProvider = serviceProvider;
        ConnectSourceToUiCollections();
        // The subclass filters are fetched for each batch, not once at construction time.
        toolRemoteObserver.ToolsRequested
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(tools => InitializeProduct(tools, GetToolVersionsFilter()));
    }

    public ReadOnlyObservableCollection<ProductVm> Products => _productsCollection!;

    private void ConnectSourceToUiCollections()
    {
        _products
            .Init(out _productsCollection, SortExpressionComparer<ProductVm>.Ascending(x => x.ProductName!))
            .Subscribe();
    }

    private void InitializeProduct(IReadOnlyCollection<ToolInfo> toolInfos, Func<VersionInfo, bool> versionSelectCondition)
    {
        Func<ToolInfo, bool> toolSelectCondition = GetToolFilter();
        foreach (var toolInfo in toolInfos.Where(toolSelectCondition))
        {
            var versions = toolInfo.Versions;
            // Tools with no matching version are skipped, so no product is created for them.
            if (!versions.Any(versionSelectCondition))
            {
                continue;
            }

            // Looks for an exact name match first, then a case-insensitive one. For example, an
            // existing "Foo" receiving "FOO" is reused and renamed to "FOO"; its website and
            // Telegram link are not updated.
            var product = _products.Items.FirstOrDefault(p => p.ProductName == toolInfo.ProductInfo.Name);
            if (product is null)
            {
                product = _products.Items.FirstOrDefault(p => string.Equals(p.ProductName, toolInfo.ProductInfo.Name, StringComparison.CurrentCultureIgnoreCase));
                if (product != null)
                {
                    product.ProductName = toolInfo.ProductInfo.Name;
                }
                else
                {
                    product = (ProductVm)_serviceProvider.GetService(typeof(ProductVm))!;
                    product.Initialize(toolInfo.ProductInfo);
                    _products.Add(product);
                }
            }

            // ActualVersion is the first matching version in the order Versions gives. It is never
            // null here because at least one version matched above.
            var toolVersions = versions.Where(versionSelectCondition).ToList();
            var modifiedToolInfo = toolInfo with
            {
                Versions = toolVersions,
                ActualVersion = toolVersions.FirstOrDefault()
            };
            // Tools are marked as test tools only in the release-candidate box.
            product.AddNewTool(modifiedToolInfo, ProductState == ProductState.ReleaseCandidate);
        }

        // Fires after every batch, even when no tool passed the filters.
        _toolRemoteObserver.ToolsProcessed.OnNext(Unit.Default);
    }

    protected abstract Func<VersionInfo, bool> GetToolVersionsFilter();
    protected abstract Func<ToolInfo, bool> GetToolFilter();
}
