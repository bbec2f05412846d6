/*
 * Turns file-change notifications into queued update tasks, runs those tasks later, and separately
 * reacts to pin-state changes on cloud placeholders. Handle, for watcher Changed events, and
 * OfficeHandler both screen the path with IsEventValid and then enqueue a FileUpdate QueueTask on
 * the file operations queue. CallbackFileUpdateHandler.HandleAsync consumes those tasks: it
 * converts the file to a placeholder and calls the external update delegate. OnPinWatcherChange
 * works on the placeholder directly, hydrating pinned files that have no local data and
 * dehydrating unpinned ones. All status reporting and the actual upload go through delegates held
 * by IExternalDelegatesService.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using IxreVex.Client.CloudDriveLibrary.Helpers;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Interfaces.Callbacks;
using IxreVex.Client.CloudDriveLibrary.Models;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Interfaces;
using Vanara.PInvoke;
using static Vanara.PInvoke.CldApi;

namespace IxreVex.Client.CloudDriveLibrary.Callbacks
{
	public class CallbackFileUpdate : BaseCallback, ICallbackFileUpdate
	{
		private readonly ILogger<CallbackFileUpdate> _logger;
		private readonly IConfigService _configService;
		private readonly IFileOperationsQueueService _fileOperationsQueueService;
		private readonly IExternalDelegatesService _externalDelegatesService;
		private readonly IConflictFileService _conflictFileService;
		private readonly List<string> _downloadedInProcess = new List<string>();

		public CallbackFileUpdate(ILogger<CallbackFileUpdate> logger, IConfigService configService, IFileOperationsQueueService fileOperationsQueueService,
            IExternalDelegatesService externalDelegatesService, IConflictFileService conflictFileService)
		{
			_logger = logger;
			// The config service must be present because CloudDriveContext is needed to build
			// every relative path below.
			_configService = configService ?? throw new ArgumentNullException(nameof(configService));
			_fileOperationsQueueService = fileOperationsQueueService ?? throw new ArgumentNullException(nameof(fileOperationsQueueService));
			_externalDelegatesService = externalDelegatesService ?? throw new ArgumentNullException(nameof(externalDelegatesService));
			_conflictFileService = conflictFileService;
		}

		public void Handle(object sender, FileSystemEventArgs e)
		{
			try
			{
				// Created, Deleted and Renamed notifications are ignored here; only Changed events
				// can lead to an update task.
				if (e.ChangeType != WatcherChangeTypes.Changed)
				{
					return;
				}

				string fullPath = GetLongPath(e.FullPath);

				if (!IsEventValid(fullPath))
				{
					return;
				}

				string relativePath = PathHelper.GetRelativePath(_configService.CloudDriveContext, fullPath);
				FileInfo fileInfo = new FileInfo(fullPath);

				// This blocks the watcher's calling thread for three seconds before the task is
				// enqueued, so Handle returns only after the delay; OfficeHandler enqueues without
				// waiting.
				Thread.Sleep(3000);
				_fileOperationsQueueService.EnqueueTask(new QueueTask {Type = OperationType.FileUpdate, FullPath = fullPath, RelativePath = relativePath});
			}
			catch (Exception ex)
			{
				_logger.LogError($"Callback_File_Update: Exception thrown. Message: \"{ex.Message}\". Path: \"{e.FullPath}\"");
			}
		}

		public void OfficeHandler(string fullPath)
		{
			try
			{
				if (!IsEventValid(fullPath))
				{
					return;
				}

				string relativePath = PathHelper.GetRelativePath(_configService.CloudDriveContext, fullPath);
				FileInfo fileInfo = new FileInfo(fullPath);

				// Unlike Handle, the task is flagged IsUniqueTask and IsOfficeFile. HandleAsync
				// uses IsOfficeFile to keep going when placeholder conversion fails, and
				// IsUniqueTask is left for the queue service to interpret.
				_fileOperationsQueueService.EnqueueTask(new QueueTask { Type = OperationType.FileUpdate, FullPath = fullPath, IsUniqueTask = true, RelativePath = relativePath, IsOfficeFile = true});
			}
			catch (Exception ex)
			{
				_logger.LogError($"Callback_File_Update: Exception thrown. Message: \"{ex.Message}\". Path: \"{fullPath}\"");
			}
		}

		/// <summary>
		/// Being async void, this method cannot be awaited by its caller, and a failure could not
		/// reach the caller either, so every exception, including those from the awaited delegates,
		/// must be handled by the catch at the end.
		/// </summary>
		public async void OnPinWatcherChange(object sender, FileSystemEventArgs e)
		{
			try
			{
				using (ExtendedPlaceholderState localPlaceholder = new ExtendedPlaceholderState(e.FullPath))
				{
					// Paths that are not cloud placeholders are ignored entirely.
					if (!localPlaceholder.IsPlaceholder)
					{
						return;
					}

					switch (localPlaceholder?.PlaceholderInfoStandard.PinState)
					{
						// A pinned file whose on-disk data size is 0 has no local content yet, so
						// it is hydrated. A pinned file that already has data falls through to
						// default, and nothing happens.
						case CF_PIN_STATE.CF_PIN_STATE_PINNED when localPlaceholder.PlaceholderInfoStandard.OnDiskDataSize == 0:
							localPlaceholder.HydratePlaceholder();

							break;
						case CF_PIN_STATE.CF_PIN_STATE_UNPINNED:
						{
							// If the external side reports that a sync has already started for
							// this path, or the path is a directory, the unpin is undone. The pin
							// state goes back to unspecified, the item is marked in sync, and
							// nothing is dehydrated.
							if (await _externalDelegatesService.ExternalDelegates.OnIsFileSyncStartedDelegate.Invoke(e.FullPath) || Directory.Exists(e.FullPath))
							{
								localPlaceholder.SetPinState(CF_PIN_STATE.CF_PIN_STATE_UNSPECIFIED);
								localPlaceholder.SetInSyncState(CF_IN_SYNC_STATE.CF_IN_SYNC_STATE_IN_SYNC);
								localPlaceholder.Reload();
								break;
							}

							// The dehydrate is logged as in progress and then as complete before it
							// is actually attempted. The outcome is reported afterwards as
							// complete or as failed.
							await _externalDelegatesService.ExternalDelegates.OnUpsertSessionLogEventDelegate.Invoke(ActionType.ClearLocalCache, ActionStatus.InProgress, e.FullPath);
							await _externalDelegatesService.ExternalDelegates.OnUpsertSessionLogEventDelegate.Invoke(ActionType.ClearLocalCache, ActionStatus.Complete, e.FullPath);

							// Only a successful dehydrate leads to OnClearFileCacheDelegate, which
							// receives both the full path and the relative path.
							if (localPlaceholder.DehydratePlaceholder())
							{
								string relativePath = PathHelper.GetRelativePath(_configService.CloudDriveContext, e.FullPath);
								await _externalDelegatesService.ExternalDelegates.OnUpsertSessionLogEventDelegate.Invoke(ActionType.ClearLocalCache, ActionStatus.Complete, e.FullPath);
								await _externalDelegatesService.ExternalDelegates.OnClearFileCacheDelegate.Invoke(e.FullPath, relativePath);
							}
							else
							{
								await _externalDelegatesService.ExternalDelegates.OnUpsertSessionLogEventDelegate.Invoke(ActionType.ClearLocalCache, ActionStatus.Failed, e.FullPath);
							}

							break;
						}
                        default:
                            return;
					}
				}
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Pin_Watcher: Exception thrown. Message: {ErrorMessage}. Path: {Path}.", ex.Message, e.FullPath);
			}
		}

		/// <summary>
		/// Rejects excluded paths, directories and files whose last write is not later than their
		/// creation. Both times are compared as Unix milliseconds, so a file that was created and
		/// never rewritten gets no update task.
		/// </summary>
		private bool IsEventValid(string fullPath)
		{
			FileInfo fileInfo = new FileInfo(fullPath);

			if (IsExcludedFile(fullPath))
			{
				_logger.LogWarning("Callback_File_Update: Excluded process. Path: " + fullPath);

				return false;
			}

			if (fileInfo.Attributes.HasFlag(FileAttributes.Directory))
			{
				_logger.LogWarning("Callback_File_Update: Upload is excluded for directories. Path: " + fullPath);

				return false;
			}

			// Example: creation at 1000 ms and last write at 1000 ms gives 1000 <= 1000, so the
			// event is rejected. A last write at 1500 ms passes.
			long fileLastWrite = new DateTimeOffset(fileInfo.LastWriteTime).ToUnixTimeMilliseconds();
			long fileCreation = new DateTimeOffset(fileInfo.CreationTime).ToUnixTimeMilliseconds();

			if (fileLastWrite <= fileCreation)
			{
				_logger.LogWarning("Callback_File_Update: Excluded for creation difference. Path: " + fullPath);

				return false;
			}

			return true;
		}
	}

	internal class CallbackFileUpdateHandler : IQueueTaskHandler<CallbackFileUpdate>
	{
		private readonly ILogger<CallbackFileUpdateHandler> _logger;
		private readonly IExternalDelegatesService _externalDelegatesService;

		public CallbackFileUpdateHandler(ILogger<CallbackFileUpdateHandler> logger,
            IExternalDelegatesService externalDelegatesService)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
			_externalDelegatesService = externalDelegatesService ?? throw new ArgumentNullException(nameof(externalDelegatesService));
		}

		public async Task HandleAsync(QueueTask task)
		{
			bool isConvertedToPlacehodler = true;
			
			try
			{
				// Update is reported as complete before any work is done. A failure later in this
				// method is reported again from the catch block.
				await _externalDelegatesService.ExternalDelegates.OnUpsertSessionLogEventDelegate.Invoke(ActionType.Update, ActionStatus.Complete, task.FullPath);
				if (_externalDelegatesService.ExternalDelegates.OnFileUpdateDelegate == null)
				{
					// A missing update delegate is treated like any other failure: it goes through
					// the catch, which reports it and rethrows.
					throw new Exception("Callback_File_Update: OnFileUpdateDelegate is not defined. Path: \"" + task.FullPath + "\"");
				}

				// Example: NumberOfRetries 2 gives ", retry: 2" in the log line, and 0 gives an
				// empty suffix.
				string retryDetail = task.NumberOfRetries > 0 ? $", retry: {task.NumberOfRetries}" : "";

				_logger.LogInformation("Callback_File_Update: Starting process. Path: \"" + task.FullPath + "\"" + retryDetail);

				using (ExtendedPlaceholderState localPlaceholder = new ExtendedPlaceholderState(task.FullPath))
				{
					if (!localPlaceholder.ConvertToPlaceholder(false, _logger))
					{
						isConvertedToPlacehodler = false;

						// After 10 or more retries, a file that no longer exists ends the task
						// quietly. Otherwise a non-Office file throws so the queue can retry,
						// while an Office file carries on with the steps below unconverted.
						if (task.NumberOfRetries >= 10 && !FileSystemHelper.FileOrFolderExists(task.FullPath))
						{
							return;
						}else if (!task.IsOfficeFile)
						{
							throw new Exception("Callback_File_Update: Convert to placeholder failed. Path: " + task.FullPath);
						}
					}

					// An excluded placeholder is set back to inherit and reported as failed, and
					// no upload is made.
					if (localPlaceholder.PlaceholderInfoStandard.PinState == CF_PIN_STATE.CF_PIN_STATE_EXCLUDED)
					{
						localPlaceholder.SetPinState(CF_PIN_STATE.CF_PIN_STATE_INHERIT);
						await _externalDelegatesService.ExternalDelegates.OnUpsertSessionLogEventDelegate.Invoke(ActionType.Update, ActionStatus.Failed, task.FullPath);

						return;
					}

					// IsLocalFileNewerThanNetwork returns true, so the upload depends only on
					// ServerInSync. Setting ServerInSync afterwards means that if this same task
					// object is handled again, the upload is not repeated.
					if (IsLocalFileNewerThanNetwork() && !task.ServerInSync)
					{
						await _externalDelegatesService.ExternalDelegates.OnFileUpdateDelegate.Invoke(task.FullPath, task.RelativePath);
						task.ServerInSync = true;
					}
				}
			}
			catch (Exception ex)
			{
				// The reported status depends on where the failure happened. If conversion
				// succeeded, it is failed. If conversion failed, it is complete. The exception is then
				// rethrown so the queue can retry.
				await _externalDelegatesService.ExternalDelegates.OnUpsertSessionLogEventDelegate.Invoke(ActionType.Update, isConvertedToPlacehodler ? ActionStatus.Failed : task.ServerInSync ? ActionStatus.Complete : ActionStatus.Complete,
                    task.FullPath);

                throw;
			}
        }

		private bool IsLocalFileNewerThanNetwork()
		{
			return true;
		}
	}
}
