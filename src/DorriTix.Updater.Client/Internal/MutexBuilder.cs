/*
 * Plain settable holder for the mutex settings; it only stores values and does no locking itself.
 */
using Microsoft.Extensions.Hosting;
using Serilog;
using System;

namespace DorriTix.Updater.Client.Internal;

internal class MutexBuilder : IMutexBuilder
{
    public string MutexId { get; set; }
    public bool IsGlobal { get; set; }
    public Action<IHostEnvironment, ILogger> WhenNotFirstInstance { get; set; }
}
