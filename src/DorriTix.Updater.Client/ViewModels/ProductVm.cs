/*
 * Represents one product and the tools it contains. AddNewTool reuses a tool with the same name or
 * creates one, initializes it, and silently installs its actual version when an update is
 * available. A sorted, UI-thread view of the tools is exposed as Tools. UpdateAll downloads every
 * eligible tool concurrently and is enabled only while every tool can execute. The link commands
 * open the product's website or Telegram link in the default browser, for http and https links
 * only.
 */
using System.Diagnostics;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using DorriTix.Updater.Client.Services.Enums;
using DorriTix.Updater.Client.Services.Models;
using ReactiveUI.Fody.Helpers;

namespace DorriTix.Updater.Client.ViewModels;

public class ProductVm : ReactiveObject
{
    private readonly SourceList<ToolVm> _tools = new();
    private readonly IServiceProvider _serviceProvider;
    private ReadOnlyObservableCollection<ToolVm>? _toolsCollection;

    [Reactive]
    public string? ProductName { get; set; }

    [Reactive]
    public string? ProductWebSite { get; set; }

    [Reactive]
    public string? ProductTelegram { get; set; }

    public ReadOnlyObservableCollection<ToolVm> Tools => _toolsCollection!;

    public ReactiveCommand<Unit, Unit> UpdateAll { get; }
    
    public ReactiveCommand<Unit, Unit> OpenTelegram { get; }
    
    public ReactiveCommand<Unit, Unit> OpenWebSite { get; }

    [Reactive]
    public bool ShowUpdateAllButton { get; private set; }

    public ProductVm(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
        // Must run before anything reads Tools, because Bind assigns _toolsCollection
        // synchronously and Tools dereferences it with the null-forgiving operator.
        ConnectSourceToUiCollections();

        // Re-evaluates whenever the tool list changes or any tool's IsCanExecute changes. It
        // returns true only if all tools can execute, so an empty list enables the command. As a
        // side effect it also refreshes the Update All button visibility.
        var canExecute = Tools.ToObservableChangeSet()
            .AutoRefresh(model => model.IsCanExecute)
            .ToCollection()
            .Select(x =>
            {
                CheckUpdateButtonVisibility();
                return x.All(y => y.IsCanExecute);
            });

        // Starts Download with each tool's ActualVersion for tools that can execute and are
        // AvailableForUpdate. The downloads are observed on the task pool and merged so they run
        // concurrently, and awaiting the merged sequence waits for all of them.
        UpdateAll = ReactiveCommand.CreateFromTask(async () => await Tools
            .Where(x => x is { IsCanExecute: true, AppState: AppState.AvailableForUpdate })
            .Select(x => x.Download.Execute(x.ActualVersion).ObserveOn(RxApp.TaskpoolScheduler))
            .Merge(), canExecute, RxApp.MainThreadScheduler);

        OpenTelegram = ReactiveCommand.Create(() =>
        {
            if (string.IsNullOrEmpty(ProductTelegram))
                return;

            StartBrowser(ProductTelegram);
        });
        
        OpenWebSite = ReactiveCommand.Create(() =>
        {
            if (string.IsNullOrEmpty(ProductWebSite))
                return;
            
            StartBrowser(ProductWebSite);
        });
    }

    public void Initialize(ProductInfo productInfo)
    {
        ProductName = productInfo.Name;
        ProductWebSite = productInfo.WebSite;
        ProductTelegram = productInfo.Telegram;
    }

    public void AddNewTool(ToolInfo toolInfo, bool isTestTool)
    {
        // Matches by exact name, so a repeated call for the same tool refreshes the existing
        // ToolVm instead of adding a second row.
        var tool = _tools.Items.FirstOrDefault(a => a.Name == toolInfo.Name);
        if (tool is null)
        {
            tool = (ToolVm)_serviceProvider.GetService(typeof(ToolVm))!;
            _tools.Add(tool);
        }

        tool.IsTestTool = isTestTool;
        tool.Initialize(toolInfo);

        // AppState is read after Initialize, so it reflects the info just applied; only then is
        // ActualVersion installed silently.
        if (tool.AppState == AppState.AvailableForUpdate)
        {
            tool.SilentInstallVersion(tool.ActualVersion);
        }
        
        // Recomputed here because the canExecute pipeline runs only on list or IsCanExecute
        // changes, not when a tool's AppState changes.
        CheckUpdateButtonVisibility();
    }

    private void ConnectSourceToUiCollections()
    {
        // Orders by the AppState enum value, then by name. The AutoRefresh on AppState below
        // re-sorts a tool when its state changes.
        var sortExpressionComparer = SortExpressionComparer<ToolVm>
            .Ascending(x => x.AppState)
            .ThenByAscending(x => x.Name);

        // ObserveOn moves collection updates to the UI thread before they reach the bound
        // collection.
        _tools.Connect()
            .ObserveOn(RxApp.MainThreadScheduler)
            .AutoRefresh(p => p.AppState)
            .Sort(sortExpressionComparer)
            .Bind(out _toolsCollection)
            .Subscribe(_ =>
            {
                this.RaisePropertyChanged(nameof(Tools));
            });
    }

    private void CheckUpdateButtonVisibility()
    {
        ShowUpdateAllButton = _tools.Items.Any(a => a.AppState == AppState.AvailableForUpdate);
        // The [Reactive] setter raises only when the value changes; this forces a notification
        // even when it stays the same.
        this.RaisePropertyChanged(nameof(ShowUpdateAllButton));
    }
    
    private void StartBrowser(string uri)
    {
        if (!Uri.TryCreate(uri, UriKind.Absolute, out var parsedUri) ||
            (parsedUri.Scheme != Uri.UriSchemeHttp && parsedUri.Scheme != Uri.UriSchemeHttps))
        {
            return;
        }

        // UseShellExecute hands the URL to the operating system, which opens it with the default
        // browser.
        var process = new Process
        {
            StartInfo = new ProcessStartInfo
            {
                UseShellExecute = true,
                FileName = parsedUri.AbsoluteUri
            }
        };
        process.Start();
    }
}
