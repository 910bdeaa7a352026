/*
 * Watches two plugin folders under the user's roaming application-data folder and turns deletions
 * of files or directories in them into one debounced InstallFolderChanged signal. The constructor
 * creates any missing folder and starts both watchers, so the signal is ready once the object
 * exists. SetToolInstalled and DeleteToolInstalled share a set of tool names and report on
 * PreparationToolInstalled whether any name is pending. Dispose releases the watchers and all four
 * subjects.
 */
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;

using DorriTix.Updater.Client.Services.Abstractions;
using DorriTix.Updater.Client.Services.Models;

namespace DorriTix.Updater.Client.Services
{
    public class ToolsLocalObserver : IToolsLocalObserver
    {
        /// <summary>
        /// Holds each pending tool name once; a duplicate name is ignored.
        /// </summary>
        private readonly HashSet<string> _queueTools = [];

        private bool _disposedValue;
        private FileSystemWatcher _fileSystemWatcherRelease;
        private FileSystemWatcher _fileSystemWatcherPreRelease;

        public Subject<ToolInstallInfo> ToolInstalled { get; } = new();
        public Subject<ToolInstallInfo> ToolUninstalled { get; } = new();
        public Subject<ProgressInfo> ToolProgressChanged { get; } = new();
        public Subject<bool> PreparationToolInstalled { get; } = new();

        public ToolsLocalObserver()
        {
            SubscribeFileChanged();
        }

        ~ToolsLocalObserver()
        {
            Dispose(false);
        }

        public IObservable<Unit> InstallFolderChanged { get; private set; }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        public void SetToolInstalled(string name)
        {
            // HashSet.Add returns false for a name already present, so repeating a name emits
            // nothing.
            if (_queueTools.Add(name))
            {
                PreparationToolInstalled?.OnNext(true);
            }
        }

        public void DeleteToolInstalled(string name)
        {
            _queueTools.Remove(name);
            // Emits on every call, even for an absent name; with {A, B} pending, removing A emits
            // true, then removing B emits false.
            PreparationToolInstalled?.OnNext(_queueTools.Count != 0);
        }

        void SubscribeFileChanged()
        {
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var autodeskReleasePath = Path.Combine(appData, @"Autodesk\ApplicationPlugins");
            var autodeskPreReleasePath = Path.Combine(appData, @"Autodesk\Revit\Addins");

            // FileSystemWatcher throws for a path that does not exist, so both folders are created
            // before the watchers.
            if (!Directory.Exists(autodeskReleasePath))
            {
                Directory.CreateDirectory(autodeskReleasePath);
            }

            if (!Directory.Exists(autodeskPreReleasePath))
            {
                Directory.CreateDirectory(autodeskPreReleasePath);
            }

            _fileSystemWatcherRelease = new FileSystemWatcher(autodeskReleasePath)
            {
                NotifyFilter = NotifyFilters.FileName
                    | NotifyFilters.DirectoryName,
                EnableRaisingEvents = true,
                IncludeSubdirectories = true
            };

            _fileSystemWatcherPreRelease = new FileSystemWatcher(autodeskPreReleasePath)
            {
                NotifyFilter = NotifyFilters.FileName
                    | NotifyFilters.DirectoryName,
                EnableRaisingEvents = true,
                IncludeSubdirectories = true
            };

            // Only Deleted events are hooked, attached when a subscriber arrives. Each folder's
            // stream emits after 2000 ms without a further deletion there, so removing a whole
            // plugin folder gives one Unit, and deletions in both folders can give two.
            InstallFolderChanged = Observable.Merge(
                Observable.FromEventPattern<FileSystemEventHandler, FileSystemEventArgs>(
                        h => _fileSystemWatcherRelease.Deleted += h,
                        h => _fileSystemWatcherRelease.Deleted -= h)
                    .Throttle(TimeSpan.FromMilliseconds(2000))
                    .Select(_ => Unit.Default),

                Observable.FromEventPattern<FileSystemEventHandler, FileSystemEventArgs>(
                        h => _fileSystemWatcherPreRelease.Deleted += h,
                        h => _fileSystemWatcherPreRelease.Deleted -= h)
                    .Throttle(TimeSpan.FromMilliseconds(2000))
                    .Select(_ => Unit.Default)
            );
        }

        private void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                // Watchers and subjects are released only on an explicit Dispose, since during
                // finalization they may already be finalized.
                if (disposing)
                {
                    _fileSystemWatcherRelease.Dispose();
                    _fileSystemWatcherPreRelease.Dispose();
                    ToolInstalled.Dispose();
                    ToolUninstalled.Dispose();
                    ToolProgressChanged.Dispose();
                    PreparationToolInstalled.Dispose();
                }

                _disposedValue = true;
            }
        }
    }
}
