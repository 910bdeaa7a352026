/*
 * Settings for the single-instance mutex: its name, global scope, and a not-first-instance
 * callback.
 */
using Microsoft.Extensions.Hosting;
using Serilog;
using System;

namespace DorriTix.Updater.Client.Internal;

public interface IMutexBuilder
{
    public string MutexId { get; set; }
    bool IsGlobal { get; set; }
    Action<IHostEnvironment, ILogger> WhenNotFirstInstance { get; set; }
}
