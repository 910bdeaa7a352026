/*
 * Emits collections of remote ToolInfo once observing is set up with the app configuration.
 * ToolsProcessed carries a signal that a collection has been handled, and disposing ends
 * observing.
 */
using Microsoft.Extensions.Configuration;
using DorriTix.Updater.Client.Services.Models;
using DorriTix.Updater.Client.Services.Models.Options;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace DorriTix.Updater.Client.Services.Abstractions;

public interface IToolsRemoteObserver : IDisposable
{
    IObservable<IReadOnlyCollection<ToolInfo>> ToolsRequested { get; }
    Subject<Unit> ToolsProcessed { get; }
    void InitializeRemoteToolsObserving(IConfiguration configuration);
}
