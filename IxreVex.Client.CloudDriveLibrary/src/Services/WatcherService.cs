using System.Collections.Generic;
using System.IO;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Interfaces.Callbacks;
using Microsoft.Extensions.Logging;

namespace IxreVex.Client.CloudDriveLibrary.Services
{
    /// <summary>
    /// Watches the sync root and hands each change to its callback: a created file to the file
    /// create callback, a created folder to the folder create callback, a content change to the file
    /// update callback, an attribute (pin) change to its pin handler and a rename to the rename
    /// callback. Stop removes the watchers that Initialize created.
    /// </summary>
    public class WatcherService : IWatcherService
    {
        private readonly IConfigService _configService;
        private readonly ICallbackFileCreate _callbackFileCreate;
        private readonly ICallbackFolderCreate _callbackFolderCreate;
        private readonly ICallbackFileUpdate _callbackFileUpdate;
        private readonly ICallbackRenameOrMove _callbackRenameOrMove;
        private readonly ILogger<WatcherService> _logger;
        private readonly List<FileSystemWatcher> _watchers = new();

        public WatcherService(
            IConfigService configService,
            ICallbackFileCreate callbackFileCreate,
            ICallbackFolderCreate callbackFolderCreate,
            ICallbackFileUpdate callbackFileUpdate,
            ICallbackRenameOrMove callbackRenameOrMove,
            ILogger<WatcherService> logger)
        {
            _configService = configService;
            _callbackFileCreate = callbackFileCreate;
            _callbackFolderCreate = callbackFolderCreate;
            _callbackFileUpdate = callbackFileUpdate;
            _callbackRenameOrMove = callbackRenameOrMove;
            _logger = logger;
        }

        public void Initialize()
        {
            Stop();
            var root = _configService.CloudDriveContext.LocalRootFolder;

            var files = CreateWatcher(root, NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.Size);
            files.Created += _callbackFileCreate.Handle;
            files.Changed += _callbackFileUpdate.Handle;
            files.Renamed += _callbackRenameOrMove.WatcherServiceHandler;

            var folders = CreateWatcher(root, NotifyFilters.DirectoryName);
            folders.Created += _callbackFolderCreate.Handle;

            var attributes = CreateWatcher(root, NotifyFilters.Attributes);
            attributes.Changed += _callbackFileUpdate.OnPinWatcherChange;

            foreach (var watcher in _watchers)
            {
                watcher.EnableRaisingEvents = true;
            }
            _logger.LogInformation("Watchers started on " + root);
        }

        public void Stop()
        {
            foreach (var watcher in _watchers)
            {
                watcher.EnableRaisingEvents = false;
                watcher.Dispose();
            }
            _watchers.Clear();
        }

        private FileSystemWatcher CreateWatcher(string root, NotifyFilters filters)
        {
            var watcher = new FileSystemWatcher(root)
            {
                IncludeSubdirectories = true,
                NotifyFilter = filters,
            };
            _watchers.Add(watcher);
            return watcher;
        }
    }
}
