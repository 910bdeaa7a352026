/*
 * Binds a DynamicData source list to a sorted read-only collection and delivers changes on the UI
 * scheduler. The returned stream must be subscribed before the collection fills.
 */
using DynamicData;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using ReactiveUI;

namespace DorriTix.Updater.Client.Extensions;

public static class ObservableListExtensions
{
    public static IObservable<IChangeSet<T>> Init<T>(this IObservableList<T> sourceList, 
        out ReadOnlyObservableCollection<T> collection, IComparer<T> comparer)
    {
        return sourceList.Connect()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Sort(comparer)
            .Bind(out collection);
    }
}
