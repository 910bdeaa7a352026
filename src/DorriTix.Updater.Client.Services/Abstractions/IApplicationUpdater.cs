/*
 * Start and Update drive the updater; ReplaySubject lets late subscribers still receive earlier
 * release flags and versions.
 */
using System;
using System.Reactive;
using System.Reactive.Subjects;

namespace DorriTix.Updater.Client.Services.Abstractions;

public interface IApplicationUpdater
{
    ReplaySubject<bool> Released { get; }
    ReplaySubject<Version> Success { get; }
    Subject<Unit> Downloaded { get; }
    void Start();
    void Update();
}
