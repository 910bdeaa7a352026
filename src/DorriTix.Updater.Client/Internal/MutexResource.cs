using Serilog;
using System;
using System.Threading;

namespace DorriTix.Updater.Client.Internal;

/// <summary>
/// Container class for application mutexes - the lock is released when this resource is disposed
/// </summary>
public sealed class MutexResource : IDisposable
{
    private readonly ILogger _logger;
    private readonly string _mutexId;
    private readonly string _resourceName;
    private Mutex? _applicationMutex;
    private bool _disposedValue;

    private MutexResource(ILogger logger, string mutexId, string? resourceName = null)
    {
        _logger = logger;
        _mutexId = mutexId;
        _resourceName = resourceName ?? mutexId;
    }

    public bool IsLocked { get; private set; }

    /// <summary>
    /// Always returns an instance; callers must check IsLocked.
    /// </summary>
    public static MutexResource Create(ILogger logger, string mutexId, string? resourceName = null, bool global = false)
    {
        if (mutexId is null) throw new ArgumentNullException(nameof(mutexId));

        // "Local\\" scopes the mutex to the session and "Global\\" to all sessions, e.g. "X" with
        // global set becomes "Global\\X".
        var mutexContainer = new MutexResource(logger, (global ? "Global\\" : "Local\\") + mutexId, resourceName);
        mutexContainer.Lock();
        return mutexContainer;
    }

    public void Dispose()
    {
        // Makes Dispose idempotent.
        if (_disposedValue) return;
        _disposedValue = true;

        if (_applicationMutex is null) 
            return;

        try
        {
            // Mutex ownership belongs to a thread, so release from the thread that called Create.
            // Releasing a mutex that is not owned throws.
            if (IsLocked)
            {
                _applicationMutex.ReleaseMutex();
                IsLocked = false;
            }

            _applicationMutex.Dispose();
        }
        catch (Exception ex)
        {
            // Release failures are logged and swallowed.
            _logger.Debug(ex, "Error releasing Mutex " + _mutexId + " for " + _resourceName);
        }
        finally
        {
            _applicationMutex = null;
        }
    }

    private void Lock()
    {
        // Set first so the abandoned-mutex path, which skips the WaitOne assignment, still reports
        // the lock as held.
        IsLocked = true;
        try
        {
            // initiallyOwned is true, so created == true means this call already owns it.
            _applicationMutex = new Mutex(true, _mutexId, out var created);
            if (!created)
            {
                IsLocked = _applicationMutex.WaitOne(2000, false); // Wait 2 seconds max!
                if (IsLocked) return;

                // Someone else has the lock, or the wait timed out, so clean up nicely
                _applicationMutex.Dispose();
                // Null tells Dispose there is nothing to release.
                _applicationMutex = null; // Shows we couldn't create it
            }
            else
            {
                _logger.Debug(_resourceName + " has created & claimed the mutex " + _mutexId);
            }
        }
        catch (AbandonedMutexException ame) // If another task terminated without releasing
        {
            _logger.Debug(ame, _resourceName + " didn't cleanup correctly, but we got the mutex " + _mutexId + ".");
        }
        catch (UnauthorizedAccessException uax) // We ran in a different user context and we don't have access to the Global mutex
        {
            _logger.Debug(uax, _resourceName + " is most likely already running for a different user in the same session, can't create/get mutex " + _mutexId + " due to error.");
            IsLocked = false;
        }
        catch (Exception ex)
        {
            _logger.Debug(ex, $"Problem obtaining the Mutex {_resourceName} for {_mutexId}, assuming it was already taken!");
            IsLocked = false;
        }
    }
}
