/*
 * Holds the current CustomSetting, updates a typed value by section path key and publishes
 * changes.
 */
using System.Reactive.Subjects;
using DorriTix.Updater.Client.Services.Models;

namespace DorriTix.Updater.Client.Services.Abstractions;

public interface IApplicationSetting
{
    Subject<CustomSetting> ValueChanged { get; }
    CustomSetting Value { get; }
    void AddOrUpdate<T>(string sectionPathKey, T value);
}
