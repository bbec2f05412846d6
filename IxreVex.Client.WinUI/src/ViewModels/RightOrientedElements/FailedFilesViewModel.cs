/*
 * Manages a paged list of failed and recovered delete or share session events, and recovers their
 * files or folders into a folder the user picks. OnPageLoaded captures the UI thread's dispatcher
 * queue, which every later load, update and recount needs; without it they all return early.
 * Events published on a background thread arrive through OnSessionEventsChanged and change the
 * bound collection only through enqueued UI-thread work. Page totals come from RecalculatePages,
 * which limits how often the count query runs. Recovery copies the data out, removes the local
 * virtual file record, marks the event Recovered by path, and then reloads the current page.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using AutoMapper;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Dispatching;
using Microsoft.Windows.AppLifecycle;
using Prism.Events;
using IxreVex.Client.Common.Events;
using IxreVex.Client.Common.Interfaces;
using IxreVex.Client.Common.Models;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Core.Controls.Commands.CloudDrive;
using IxreVex.Client.Core.Controls.Commands.Files;
using IxreVex.Client.Core.Controls.Commands.SessionEvents;
using IxreVex.Client.Core.Controls.Queries.Files;
using IxreVex.Client.Core.Controls.Queries.SessionEvents;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.WinUI.Helpers;
using IxreVex.Client.WinUI.Models;
using IxreVex.Client.WinUI.ViewModels.Bases;
using Windows.ApplicationModel.Activation;
using Windows.Storage;
using Windows.Storage.Pickers;
using System.Windows.Forms;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Helpers;

#pragma warning disable VSTHRD105 // Avoid method overloads that assume TaskScheduler.Current

namespace IxreVex.Client.WinUI.ViewModels.RightOrientedElements
{
	public class FailedFilesViewModel : PageViewModel
	{
		private readonly ILanguageLabelService _languageLabelService;
		private readonly IMediator _mediator;
		private readonly IMapper _mapper;
		private readonly IEventAggregator _eventAggregator;
		private readonly ILogger<SessionLogViewModel> _logger;
		private readonly IConfigService _configService;
		/// <summary>
		/// Handles recount requests that arrive within the same three-second window as the previous
		/// recount.
		/// </summary>
		private readonly Debouncer _debouncer;

		/// <summary>
		/// Seconds, shared by the debouncer and by _interval, so both throttles use one window.
		/// </summary>
		private const int SessionLogDebounceTimer = 3;

		/// <summary>
		/// Set only in OnPageLoaded; while it is null, loading, updating, inserting and recounting
		/// all do nothing.
		/// </summary>
		private DispatcherQueue? dispatcherQueue;
		//Pagination models
		private int _currentPage;
		private int _totalPages;
		/// <summary>
		/// Used by the page query, by the page-count query, and as the row limit when a new row is
		/// pushed onto the visible page.
		/// </summary>
		private const int DefaultPageSize = 20;
		/// <summary>
		/// Fallback row colour used whenever SkinningConfig.Color is null.
		/// </summary>
		private readonly string DefaultFolderColor = "Orange";
		private string _paginationText = string.Empty;



		public int CurrentPage
		{
			get => _currentPage;
			// A real change reloads that page with skipDebounce true, so the page label is
			// recounted at once; setting the same page again does nothing because SetProperty
			// returns false.
			private set
			{
				if (SetProperty(ref _currentPage, value))
				{
					OnPropertyChanged(nameof(CurrentPage));
					LoadSessionLogs(LoadSessionLogsAction.RerenderAll, true);
				}
			}
		}
		/// <summary>
		/// Holds text such as "2 of 5"; only ExecuteRecalculatePages writes it.
		/// </summary>
		public string CurrentPageText
		{
			get => _paginationText;
			private set
			{
				if (SetProperty(ref _paginationText, value))
				{
					OnPropertyChanged(nameof(CurrentPageText));
				}
			}
		}

		/// <summary>
		/// Starting at MinValue makes the first RecalculatePages call run at once instead of going
		/// to the debouncer.
		/// </summary>
		private DateTime _lastExecutionTime = DateTime.MinValue;
		private readonly TimeSpan _interval = TimeSpan.FromSeconds(SessionLogDebounceTimer);

		//Session list 
		private RefreshableObservableCollection<SessionEventDto>? _sessionEventFailedFiles;
		public RefreshableObservableCollection<SessionEventDto>? SessionEventFailedFiles
		{
			get => _sessionEventFailedFiles;
			set => SetProperty(ref _sessionEventFailedFiles, value);
		}

		private bool _isEnabledRecoveryAllButton;
		public bool IsEnabledRecoveryAllButton
		{
			get => _isEnabledRecoveryAllButton;
			// Raises change notification on every assignment, even when the value stays the same.
			set
			{
				_isEnabledRecoveryAllButton = value;
				OnPropertyChanged(nameof(IsEnabledRecoveryAllButton));
			}
		}

		/// <summary>
		/// These commands re-check whether they can run only when ExecuteRecalculatePages calls
		/// NotifyCanExecuteChanged after a recount.
		/// </summary>
		public ICommand GoToFirstPageCommand { get; }
		public ICommand GoToPreviousPageCommand { get; }
		public ICommand GoToNextPageCommand { get; }
		public ICommand GoToLastPageCommand { get; }

		/// <summary>
		/// Constructor for failed files page
		/// </summary>
		/// <param name="mediator"></param>
		/// <param name="mapper"></param>
		/// <param name="eventAggregator"></param>
		/// <param name="logger"></param>
		/// <param name="languageLabelService"></param>
		/// <param name="configService"></param>
		/// <exception cref="ArgumentNullException"></exception>
		public FailedFilesViewModel(IMediator mediator, IMapper mapper, IEventAggregator eventAggregator, ILogger<SessionLogViewModel> logger, ILanguageLabelService languageLabelService, IConfigService configService)
		{
			_mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
			_mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
			_eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
			_logger = logger ?? throw new ArgumentNullException(nameof(logger));
			_languageLabelService = languageLabelService ?? throw new ArgumentNullException(nameof(languageLabelService));
			_configService = configService;
			_debouncer = new Debouncer(TimeSpan.FromSeconds(SessionLogDebounceTimer));

			SessionEventFailedFiles = new RefreshableObservableCollection<SessionEventDto>();
			
			// The handler runs on a background thread, which is why every change to the bound
			// collection is enqueued on the dispatcher queue.
			_eventAggregator.GetEvent<SessionEventsChangedEvent>().Subscribe(OnSessionEventsChanged, ThreadOption.BackgroundThread);

			GoToFirstPageCommand = new RelayCommand(GoToFirstPage, CanGoToFirstPage);
			GoToPreviousPageCommand = new RelayCommand(GoToPreviousPage, CanGoToPreviousPage);
			GoToNextPageCommand = new RelayCommand(GoToNextPage, CanGoToNextPage);
			GoToLastPageCommand = new RelayCommand(GoToLastPage, CanGoToLastPage);
		}

		/// <summary>
		/// Only Failed events whose type is Delete or Share are handled: Create adds a row and
		/// Update replaces one, and any other change action is ignored.
		/// </summary>
		private void OnSessionEventsChanged(SessionEventsChangedEventMessage message)
		{
			if (!IsActive)
			{
				return;
			}

			if (message != null)
			{
				if (message.SessionEventDto?.ActionStatus == Common.Enums.ActionStatus.Failed
					&& (message.SessionEventDto?.ActionType == Common.Enums.ActionType.Delete
					|| message.SessionEventDto?.ActionType == Common.Enums.ActionType.Share))
				{
					switch (message.ActionType) {
						case SessionEventChangeAction.Create:
							NewSessionLogEventHandler(message.SessionEventDto!);
							break;
						case SessionEventChangeAction.Update:
							UpdateSessionLog(message.SessionEventDto!);
							break;
					}
				}
			}
		}

		/// <summary>
		/// Must be called on the UI thread, because it captures that thread's queue. On first load
		/// _currentPage is 0, so setting it to 1 reloads through the setter with an immediate
		/// recount, and the next line loads again with the throttled recount.
		/// </summary>
		public void OnPageLoaded() {
			dispatcherQueue = DispatcherQueue.GetForCurrentThread();
			if (dispatcherQueue == null)
			{
				return;
			}
			if (CurrentPage != 1) { CurrentPage = 1; } //trigger LoadSessionLogs()
			LoadSessionLogs(LoadSessionLogsAction.RerenderAll, false); //Refresh after a while
		}

		/// <summary>
		/// The query returns one page of DefaultPageSize rows with both Failed and Recovered
		/// status, so recovered items stay on the list. InsertNew takes only the first row of the
		/// current page; an empty result makes ElementAt throw, which the catch logs.
		/// </summary>
		private async void LoadSessionLogs(LoadSessionLogsAction action = LoadSessionLogsAction.RerenderAll, bool skipDebounce = false)
		{
			try
			{
				if (dispatcherQueue == null)
				{
					return;
				}
				IEnumerable<SessionEvent> sessionEvents = await _mediator.Send(new GetCurrentSessionEventsQuery
				{
					PageNumber = CurrentPage,
					PageSize = DefaultPageSize,
					ActionStatuses = [Common.Enums.ActionStatus.Failed, Common.Enums.ActionStatus.Recovered],
					ActionTypes = [Common.Enums.ActionType.Delete, Common.Enums.ActionType.Share]
				});

				switch (action)
				{
					case LoadSessionLogsAction.RerenderAll:
						RerenderAllSessionEvents(sessionEvents);
						break;
					case LoadSessionLogsAction.InsertNew:
						SessionEventDto e = _mapper.Map<SessionEventDto>(sessionEvents.ElementAt(0));
						e.HexColor = SkinningConfig.Color ?? DefaultFolderColor;
						AddNewSessionLogToCurrentPage(e);
						break;
				}

				// With skipDebounce the count runs at once and RecalculatePages also runs, so one
				// load can query the page count twice.
				if (skipDebounce) ExecuteRecalculatePages();
				RecalculatePages();
			}
			catch (Exception ex)
			{
				_logger.LogError($"Error while loading session logs: {ex.Message}", ex);
			}
		}

		/// <summary>
		/// The whole clear-and-refill runs as one UI-thread work item, so the list is never filled
		/// from the background thread.
		/// </summary>
		private void RerenderAllSessionEvents(IEnumerable<SessionEvent> sessionEvents)
		{
			if (dispatcherQueue == null)
			{
				return;
			}

			dispatcherQueue.TryEnqueue(() =>
			{
				try
				{
					SessionEventFailedFiles!.Clear();
					foreach (SessionEvent sessionEvent in sessionEvents)
					{
						SessionEventDto sessionEventDto = _mapper.Map<SessionEventDto>(sessionEvent);
						sessionEventDto.HexColor = SkinningConfig.Color ?? DefaultFolderColor;
						SessionEventFailedFiles!.Add(sessionEventDto);
					}
				}
				catch (Exception ex)
				{
					_logger.LogError("RerenderAllSessionEvents dispatcherQueue {ex}", ex.Message);
				}
			});
		}

		/// <summary>
		/// On page 1 the incoming DTO goes straight to the top. On any other page the current page
		/// is queried again and its first row is inserted at the top.
		/// </summary>
		private void NewSessionLogEventHandler(SessionEventDto sessionEventDto)
		{
			if (this.CurrentPage == 1)
			{
				AddNewSessionLogToCurrentPage(sessionEventDto);
			} else
			{
				LoadSessionLogs(LoadSessionLogsAction.InsertNew);
			}
		}

		/// <summary>
		/// A row is matched by Id. When the row is not on the visible page, the update is inserted
		/// at the top like a new event. Otherwise the replacement is queued for the UI thread.
		/// </summary>
		private void UpdateSessionLog(SessionEventDto sessionEventDto)
		{
			if (dispatcherQueue == null || sessionEventDto == null)
			{
				return;
			}

			sessionEventDto.HexColor = SkinningConfig.Color ?? DefaultFolderColor;
			SessionEventDto? current = SessionEventFailedFiles!.FirstOrDefault(s => s.Id == sessionEventDto.Id);
			int index = SessionEventFailedFiles!.IndexOf(current!);
			if (index < 0)
			{
				AddNewSessionLogToCurrentPage(sessionEventDto);
			} else
			{
				dispatcherQueue.TryEnqueue(() =>
				{
					try
					{
						// Looked up again here: a row inserted by an earlier queued add moves it.
						_sessionEventFailedFiles![_sessionEventFailedFiles.IndexOf(current!)] = sessionEventDto;
						SessionEventFailedFiles = _sessionEventFailedFiles;
					}
					catch (Exception ex)
					{
						_logger.LogError("UpdateSessionLog dispatcherQueue {ex}", ex.Message);
					}
				});
			}

			// Computed from the collection as it is now, before the queued replacement runs;
			// ExecuteRecalculatePages computes it again on the UI thread after its recount.
			_isEnabledRecoveryAllButton = SessionEventFailedFiles.Any(x => x.ActionStatus == Common.Enums.ActionStatus.Failed);
			IsEnabledRecoveryAllButton = _isEnabledRecoveryAllButton;
			RecalculatePages();
		}

		/// <summary>
		/// The colour is set before enqueueing. Inside the work item the row goes to index 0 and
		/// the last row is dropped past the limit: 20 rows plus 1 gives 21, and removing the last
		/// row leaves 20.
		/// </summary>
		private void AddNewSessionLogToCurrentPage(SessionEventDto sessionEventDto)
		{
			if (dispatcherQueue == null)
			{
				return;
			}

			sessionEventDto.HexColor = SkinningConfig.Color ?? DefaultFolderColor;
			dispatcherQueue.TryEnqueue(() =>
			{
				try
				{
					SessionEventFailedFiles!.Insert(0, sessionEventDto);
					if (SessionEventFailedFiles!.Count > DefaultPageSize)
					{
						SessionEventFailedFiles.RemoveAt(SessionEventFailedFiles.Count - 1);
					}
					SessionEventFailedFiles = _sessionEventFailedFiles;
				}
				catch (Exception ex)
				{
					_logger.LogError("AddNewSessionLogToCurrentPage dispatcherQueue {ex}", ex.Message);
				}
			});
			RecalculatePages();
		}

		/// <summary>
		/// When 3 seconds or more have passed since the last run, the recount runs now and the time
		/// is recorded. For example, a call at t=0 runs at once, and a call at t=1 goes to
		/// _debouncer, whose callback records the time when it runs and then recounts.
		/// </summary>
		private void RecalculatePages()
		{
			DateTime currentTime = DateTime.UtcNow;
			if (currentTime - _lastExecutionTime >= _interval)
			{
				_lastExecutionTime = currentTime;
				ExecuteRecalculatePages();
			}
			else
			{
				_debouncer.Debounce(obj => {
					_lastExecutionTime = DateTime.UtcNow;
					ExecuteRecalculatePages(obj);
				});
			}

		}

		/// <summary>
		/// The page count uses the same status and type filters as the list query, so _totalPages
		/// matches the pages LoadSessionLogs can return. If the query fails, the method returns
		/// before touching the UI, so the old label and button states stay.
		/// </summary>
		private async void ExecuteRecalculatePages(object? obj = null)
		{
			if (dispatcherQueue == null)
			{
				return;
			}
			try
			{
				int totalPages = await _mediator.Send(new GetCurrentSessionEventsPagesNumberQuery
					{
						PageSize = DefaultPageSize,
						ActionStatuses = [Common.Enums.ActionStatus.Failed, Common.Enums.ActionStatus.Recovered], 
						ActionTypes = [Common.Enums.ActionType.Delete, Common.Enums.ActionType.Share]
					}
				);
				_totalPages = totalPages;
			}
			catch (Exception ex)
			{
				_logger.LogError($"Error while counting failed files pages: {ex.Message}", ex);
				return;
			}
			dispatcherQueue.TryEnqueue(() =>
			{
				try
				{		
					// Math.Max keeps the label sensible before any rows exist: _currentPage 0 and
					// _totalPages 0 show "1 of 1".
					CurrentPageText = $"{Math.Max(1, _currentPage)} of {Math.Max(1, _totalPages)}";
					((IRelayCommand)GoToFirstPageCommand).NotifyCanExecuteChanged();
					((IRelayCommand)GoToPreviousPageCommand).NotifyCanExecuteChanged();
					((IRelayCommand)GoToNextPageCommand).NotifyCanExecuteChanged();
					((IRelayCommand)GoToLastPageCommand).NotifyCanExecuteChanged();
					
					_isEnabledRecoveryAllButton = SessionEventFailedFiles.Any(x => x.ActionStatus == Common.Enums.ActionStatus.Failed);
					IsEnabledRecoveryAllButton = _isEnabledRecoveryAllButton;
				}
				catch (Exception ex)
				{
					_logger.LogError("ExecuteRecalculatePages dispatcherQueue {ex}", ex.Message);
				}
			});
		}

		private void GoToFirstPage() => CurrentPage = 1;
		private bool CanGoToFirstPage() => CurrentPage > 1;
		
		private void GoToPreviousPage()
		{
			if (CurrentPage > 1)
			{
				CurrentPage--;
			}
		}
		private bool CanGoToPreviousPage() => CurrentPage > 1;
		
		private void GoToNextPage()
		{
			// _totalPages comes from the latest recount, so the limit can lag behind rows added
			// since then.
			if (CurrentPage < _totalPages)
			{
				CurrentPage++;
			}
		}
		private bool CanGoToNextPage() => CurrentPage < _totalPages;
		
		/// <summary>
		/// With no pages counted, _totalPages is 0, but CanGoToLastPage is then false for any page
		/// of 1 or more.
		/// </summary>
		private void GoToLastPage() => CurrentPage = _totalPages;
		private bool CanGoToLastPage() => CurrentPage < _totalPages;

		/// <summary>
		/// A cancelled picker yields a null folder and nothing happens. After a successful recovery
		/// the event is marked Recovered by its file path, and the page reloads with an immediate
		/// recount.
		/// </summary>
		public async Task OnOpenSelectedFolder(SessionEventDto item)
		{
			StorageFolder? folder = await OpenRecoverFolder();
			string? recoveryFolderPath = folder?.Path; 
			if (!string.IsNullOrEmpty(recoveryFolderPath))
			{
				_logger.LogInformation("Recover process - Destination folder {folderPath}", recoveryFolderPath);
				bool isRecovered = await RecoverySessionEvent(item, recoveryFolderPath);
				if (isRecovered) {
					await _mediator.Send(new UpdateLocalSessionEventCommand { ActionType = item.ActionType, ActionStatus = Common.Enums.ActionStatus.Recovered, FullPath = item.FilePath });
					LoadSessionLogs(LoadSessionLogsAction.RerenderAll, true);
				}
			}
		}

		/// <summary>
		/// Recovers every failed Delete or Share event in storage, not only the visible page, one
		/// after another into the same folder. The page reloads once at the end, and only if at
		/// least one item was recovered.
		/// </summary>
		public async Task RecoverAllFailedFiles()
		{
			StorageFolder? folder = await OpenRecoverFolder();
			if (folder is not null)
			{
				IEnumerable<SessionEvent> sessionFailedEvents = await _mediator.Send(new GetSessionEventsByActionStatusAndActionTypesQuery { ActionStatus = Common.Enums.ActionStatus.Failed, ActionTypes = [Common.Enums.ActionType.Delete, Common.Enums.ActionType.Share] });
				bool isAnyRecovered = false;
				foreach (SessionEvent sessionEvent in sessionFailedEvents)
				{
					SessionEventDto failedSessionEventDto = _mapper.Map<SessionEventDto>(sessionEvent);
					bool isRecovered = await RecoverySessionEvent(failedSessionEventDto, folder.Path);
					if (isRecovered) {
						isAnyRecovered = true;
						await _mediator.Send(new UpdateLocalSessionEventCommand { ActionType = failedSessionEventDto.ActionType, ActionStatus = Common.Enums.ActionStatus.Recovered, FullPath = failedSessionEventDto.FilePath });
					}
				}
				if (isAnyRecovered){
					LoadSessionLogs(LoadSessionLogsAction.RerenderAll, true);
				}
			}
		}

		/// <summary>
		/// The source folder itself is recreated under the destination. For example,
		/// "C:\Drive\Docs\" is trimmed to "C:\Drive\Docs", the name "Docs" is taken, and the copy
		/// goes to "D:\Rec\Docs". An existing folder of that name is merged into.
		/// </summary>
		private async Task<bool> CopyDirectoryIncludingRoot(string sourceDir, string destinationRoot) {
			if(Directory.Exists(sourceDir) && CheckDestinationPath(destinationRoot)) {
				string folderName = Path.GetFileName(sourceDir.TrimEnd(Path.DirectorySeparatorChar));
				string destinationDir = Path.Combine(destinationRoot, folderName);
				await CopyDirectoryAsync(sourceDir, destinationDir, true);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Post-order walk: each file's virtual file record is deleted before that file is copied,
		/// then subfolders are handled recursively, and the folder's own record is deleted last.
		/// The token is checked before each file and each subfolder.
		/// </summary>
		private async Task CopyDirectoryAsync(string sourceDirectory, string targetDirectory, bool copySubDirectories = true, System.Threading.CancellationToken ct = default) {
			// A missing source folder copies nothing; CopyDirectoryIncludingRoot returns false for
			// a missing root before calling this.
			if (!Directory.Exists(sourceDirectory))
			{
				return;
			}

			Directory.CreateDirectory(targetDirectory);

			foreach (string file in Directory.EnumerateFiles(sourceDirectory))
			{
				ct.ThrowIfCancellationRequested();

				string fileName = Path.GetFileName(file);
				string destinationFile = Path.Combine(targetDirectory, fileName);

				// The path relative to the drive context is the key for finding the local virtual
				// file record.
				string path = PathHelper.GetRelativePath(_configService.CloudDriveContext, file);
				VirtualFile? virtualFile = await _mediator.Send(new GetLocalVirtualFileByPathQuery { Path = path });
				if (virtualFile is not null)
				{
					await _mediator.Send(new DeletePermanentlyLocalVirtualFileCommand { Id = virtualFile.Id });
				}

				await CopyFileAsync(file, destinationFile, ct).ConfigureAwait(false);
				_logger.LogInformation("Recover process - Copy file from {source} to {destination}", file, destinationFile);
			}

			if (copySubDirectories)
			{
				foreach (string directory in Directory.EnumerateDirectories(sourceDirectory))
				{
					ct.ThrowIfCancellationRequested();

					string directoryName = Path.GetFileName(directory);
					string destinationDirectory = Path.Combine(targetDirectory, directoryName);

					await CopyDirectoryAsync(directory, destinationDirectory, copySubDirectories, ct).ConfigureAwait(false);
				}
			}
			
			string cloudPath = PathHelper.GetRelativePath(_configService.CloudDriveContext, sourceDirectory);
			VirtualFile? cloudVirtualFile = await _mediator.Send(new GetLocalVirtualFileByPathQuery { Path = cloudPath });
			if (cloudVirtualFile is not null) 
			{	
				await _mediator.Send(new DeletePermanentlyLocalVirtualFileCommand { Id = cloudVirtualFile.Id });
			}
		}

		/// <summary>
		/// FileMode.Create overwrites an existing destination file, and FileShare.None keeps others
		/// out of it while the 64 KB buffered copy runs.
		/// </summary>
		private static async Task CopyFileAsync(string sourceFile, string destinationFile, CancellationToken ct)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(destinationFile)!);

			await using FileStream src = new(
				sourceFile,
				FileMode.Open,
				FileAccess.Read,
				FileShare.Read,
				bufferSize: 64 * 1024,
				useAsync: true);
			await using FileStream dst = new(
				destinationFile,
				FileMode.Create,
				FileAccess.Write,
				FileShare.None,
				bufferSize: 64 * 1024,
				useAsync: true);

			await src.CopyToAsync(dst, bufferSize: 64 * 1024, ct).ConfigureAwait(false);
		}
		private async Task<StorageFolder?> OpenRecoverFolder()
		{
			FolderPicker folderPicker = new()
			{
				SuggestedStartLocation = PickerLocationId.Desktop
			};
			// WinUI desktop pickers must be tied to a window handle before they are shown; the
			// process main window is used.
			IntPtr hwnd = Process.GetCurrentProcess().MainWindowHandle;
			WinRT.Interop.InitializeWithWindow.Initialize(folderPicker, hwnd);
			// The picker needs at least one file type filter entry; "*" allows everything.
			folderPicker.FileTypeFilter.Add("*"); 
			return await folderPicker.PickSingleFolderAsync();
		}

		/// <summary>
		/// Returns true only for Delete or Share events whose data was copied. A folder is copied,
		/// and its source is deleted only for Delete. A file is first refused if it is open, then
		/// copied under a unique name. After that its source is deleted for Delete, or for Share
		/// its placeholder is rebuilt from the same record.
		/// </summary>
		private async Task<bool> RecoverySessionEvent(SessionEventDto item, string recoveryFolderPath)
		{
			// Share & Delete
			if (item.ActionType == Common.Enums.ActionType.Delete || item.ActionType == Common.Enums.ActionType.Share)
			{
				//is folder type
				if (item.IsFolder)
				{
					try
					{
						// Copying stops with false when the destination lies inside the synced drive
						// root or the folder is gone, and then nothing is deleted or marked recovered.
						bool isCopied = await CopyDirectoryIncludingRoot(item.FilePath, recoveryFolderPath);
						// Share events leave the source folder in place; only Delete removes it
						// after a successful copy.
						if (isCopied) {
							if (item.ActionType == Common.Enums.ActionType.Delete) {
								Directory.Delete(item.FilePath, true);
							}
						} else {
							return false;
						}
					}
					catch (Exception ex)
					{
						_logger.LogError("Could not copy folder for recovery " + item.FilePath + ". " + ex.Message);
						return false;
					}
				}
				else //file type
				{
					// For some reason, I can't check after recovery, so check it first.
					bool isFileOpened = await _mediator.Send(new CheckIsFileOpenCommand { FullPath = item.FilePath });
					// The user is told the file is in use and the event stays failed, so it can be
					// retried later.
					if (isFileOpened)
					{
						string? translatedText = _languageLabelService.GetTranslation("Error");
						string msg = _languageLabelService.GetTranslation("SolveFileInUse") + " \n " + item.FileName;
						MessageBox.Show(msg, translatedText, MessageBoxButtons.OK);
						return false;
					}
					try
					{
						if (File.Exists(item.FilePath))
						{
							if(CheckDestinationPath(recoveryFolderPath)) {
								string destinationPath = GetUniqueDestinationPath(recoveryFolderPath, item.FilePath);
								// overwrite false is safe here because GetUniqueDestinationPath
								// has just picked a name that does not exist.
								File.Copy(item.FilePath, destinationPath, overwrite: false);

								string path = PathHelper.GetRelativePath(_configService.CloudDriveContext, item.FilePath);
								VirtualFile? virtualFile = await _mediator.Send(new GetLocalVirtualFileByPathQuery { Path = path });
								// A failed share keeps its record, which rebuilds the placeholder
								// below.
								if (virtualFile is not null && item.ActionType == Common.Enums.ActionType.Delete)
								{
									await _mediator.Send(new DeletePermanentlyLocalVirtualFileCommand { Id = virtualFile.Id });
								}
							} else {
								return false;
							}
						} else {
							return false;
						}

					}
					catch (Exception ex)
					{
						_logger.LogError("Could not copy file for recovery " + item?.FilePath + ". " + ex.Message);
						return false;
					}

					if (item.ActionType == Common.Enums.ActionType.Delete)
					{
						// Runs outside the try, so a failure here leaves the method as an
						// exception instead of a false result.
						File.Delete(item.FilePath);
					} else { //Share
						string path = PathHelper.GetRelativePath(_configService.CloudDriveContext, item.FilePath);
						VirtualFile? virtualFile = await _mediator.Send(new GetLocalVirtualFileByPathQuery { Path = path });
						if (virtualFile is not null)
						{
							// A new placeholder is created from the same record only when the old
							// one was reported deleted.
							bool isPlaceholderDeleted = await _mediator.Send(new DeletePlaceholderCommand { Id = virtualFile.Id });
							if (isPlaceholderDeleted)
							{
								await _mediator.Send(new CreatePlaceholderCommand { VirtualFile = virtualFile });
							}
						}
					}
				}
				
				return true;
			}
			return false;
		}

		/// <summary>
		/// Picks a name that does not exist yet: if "report.pdf" exists, "report (1).pdf" is tried,
		/// then "report (2).pdf", and so on.
		/// </summary>
		private static string GetUniqueDestinationPath(string folder, string sourceFilePath)
		{
			string nameWithoutExt = Path.GetFileNameWithoutExtension(sourceFilePath);
			string ext = Path.GetExtension(sourceFilePath); // includes the dot, e.g. ".png"

			// first try the original name
			string candidate = Path.Combine(folder, nameWithoutExt + ext);
			if (!File.Exists(candidate))
				return candidate;

			// then try appending (1), (2), …
			for (int i = 1; i < int.MaxValue; i++)
			{
				candidate = Path.Combine(folder, $"{nameWithoutExt} ({i}){ext}");
				if (!File.Exists(candidate))
					return candidate;
			}

			// extremely unlikely to get here, but just in case:
			throw new IOException("Could not generate a unique destination file name.");
		}

		/// <summary>
		/// Refuses any destination whose path text contains the local root folder path, and tells
		/// the user with a message box. For example, with root "C:\Drive", the destination
		/// "C:\Drive\Backup" is refused. During recover-all this check runs once per item.
		/// </summary>
		private bool CheckDestinationPath(string destinationPath) {
			string cloundPath = _configService.CloudDriveContext.LocalRootFolder;
			if(destinationPath.Contains(cloundPath)) {
				string? translatedText = _languageLabelService.GetTranslation("InformationHeader");
				MessageBox.Show(_languageLabelService.GetTranslation("l_CloudFolderForbidden"), translatedText, MessageBoxButtons.OK);
				return false;
			}
			return true;
		}
	}
}
