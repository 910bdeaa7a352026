/*
 * Backs a settings view: it loads saved preferences once, writes each later change back to the
 * setting store, and keeps a cache-size text current. The mouse commands receive a Border whose
 * Tag holds a NotificationPosition. Entering a border previews a test notification at that spot,
 * leaving closes notifications and restores the chosen spot, and clicking makes that spot the
 * chosen one. The cache size is refreshed at construction, after clearing the cache, and whenever
 * a tool is installed or uninstalled.
 */
using System;
using System.Reactive;
using Notifications.Wpf.Core.Controls;
using DorriTix.Updater.Client.Services.Abstractions;
using DorriTix.Updater.Client.Services.Enums;
using DorriTix.Updater.Client.Services.Extensions;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Reactive.Linq;

namespace DorriTix.Updater.Client.ViewModels;

public class SettingVm : ReactiveObject
{
  private const string Gb = "Гб";

  private readonly IApplicationSetting _applicationSetting;
  private readonly IToolsManager _toolsManager;

  [Reactive] public bool IsAutoUpdate { get; private set; }

  [Reactive] public string? CacheSize { get; private set; }

  [Reactive] public bool IsShowNotification { get; private set; }

  [Reactive] public NotificationPosition NotificationPosition { get; private set; }

  public ReactiveCommand<object, Unit> MouseEnter { get; }
  public ReactiveCommand<object, Unit> MouseLeave { get; }
  public ReactiveCommand<object, Unit> MouseDown { get; }

  public ReactiveCommand<Unit, Unit> Quit { get; }
  public ReactiveCommand<Unit, Unit> ClearCache { get; }

  public SettingVm(IApplicationSetting applicationSetting,
    IApplicationNotification applicationNotification,
    IToolsManager toolsManager,
    IToolsLocalObserver toolsLocalObserver)
  {
    _applicationSetting = applicationSetting;
    _toolsManager = toolsManager;

    // Properties are filled before subscribing, so the first value each WhenAnyValue emits is the
    // loaded one, which Skip(1) drops; loading therefore neither writes back nor notifies.
    InitProperty();
    SubscribeChangeProperty(applicationSetting, applicationNotification);

    // Either event triggers a refresh on the main scheduler, so CacheSize is set on the UI thread.
    Observable.Merge(toolsLocalObserver.ToolInstalled, toolsLocalObserver.ToolUninstalled)
      .ObserveOn(RxApp.MainThreadScheduler)
      .Subscribe(_ => RefreshCacheSize());

    MouseEnter = ReactiveCommand.Create<object>(sender =>
    {
      // Passing true means the preview only runs while the border reports the pointer over it.
      if (!GetPositionNotification(sender, out var position, true)) return;
      applicationNotification.SetAreaPosition(position);
      applicationNotification.ShowInfo($"Тестовое сообщение об уведомлении. Позиция {position}.");
    });

    MouseLeave = ReactiveCommand.Create<object>(async sender =>
    {
      // With the default false, this acts only once the border no longer reports the pointer over
      // it.
      if (!GetPositionNotification(sender, out var position)) return;
      await applicationNotification.CloseAll();
      // The saved position is restored only when the preview moved the area away from it.
      if (position != NotificationPosition) applicationNotification.SetAreaPosition(NotificationPosition);
    });

    MouseDown = ReactiveCommand.Create<object>(sender =>
    {
      if (!GetPositionNotification(sender, out var position, true)) return;
      // Setting the property fires the NotificationPosition subscription, which persists the new
      // value.
      if (NotificationPosition == position) return;
      NotificationPosition = position;
      applicationNotification.SetAreaPosition(NotificationPosition);
    });

    Quit = ReactiveCommand.Create(() => System.Windows.Application.Current.Shutdown());

    ClearCache = ReactiveCommand.Create(() =>
    {
      toolsManager.ClearPackageCache();
      RefreshCacheSize();
    });

    RefreshCacheSize();
  }

  private void InitProperty()
  {
    var setting = _applicationSetting.Value;
    NotificationPosition = setting.NotificationPosition;
    IsAutoUpdate = setting.AutoUpdate;
    IsShowNotification = setting.ShowNotification;
  }

  private void SubscribeChangeProperty(IApplicationSetting applicationSetting,
    IApplicationNotification applicationNotification)
  {
    this.WhenAnyValue(x => x.IsAutoUpdate)
      .Skip(1)
      .ObserveOn(RxApp.MainThreadScheduler)
      .Subscribe(value =>
      {
        applicationSetting.AddOrUpdate("AutoUpdate", value);
        applicationNotification.ShowSuccess("Автообновление приложений " + (value ? "включено." : "отключено."));
      });

    this.WhenAnyValue(x => x.IsShowNotification)
      .Skip(1)
      .ObserveOn(RxApp.MainThreadScheduler)
      .Subscribe(value =>
      {
        applicationSetting.AddOrUpdate("ShowNotification", value);
        applicationNotification.ShowSuccess("Уведомления об обновлениях " + (value ? "включено." : "отключено."));
      });

    // The enum is stored as its name string, not its numeric value.
    this.WhenAnyValue(x => x.NotificationPosition).Skip(1).ObserveOn(RxApp.MainThreadScheduler)
      .Subscribe(value => applicationSetting.AddOrUpdate("NotificationPosition", value.ToString()));
  }

  private bool GetPositionNotification(object sender, out NotificationPosition position, bool isMouseOver = false)
  {
    // The current position is assigned first, so the out value is defined even when false is
    // returned.
    position = NotificationPosition;

    if (sender is not System.Windows.Controls.Border element) return false;
    if (element.IsMouseOver != isMouseOver) return false;

    // The cast throws if Tag does not hold a NotificationPosition.
    position = (NotificationPosition)element.Tag;

    return true;
  }

  private void RefreshCacheSize()
  {
    // The converted size gets the Gb suffix appended.
    CacheSize = _toolsManager.GetPackageCacheSize().ConvertTo(SizeUnits.Gb) + Gb;
  }
}
