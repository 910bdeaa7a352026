/*
 * Lets a second app instance ask the running one to show its window.
 */
using System;
using System.Reactive;
using System.Reactive.Subjects;

namespace DorriTix.Updater.Client.Abstractions;

public interface IDuplicateWindowOpenObserver : IDisposable
{
    Subject<Unit> WindowOpenRequested { get; }
    void SetOpenRequested();
    void StartObserving();
}
