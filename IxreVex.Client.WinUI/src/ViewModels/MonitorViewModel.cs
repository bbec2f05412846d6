/*
 * Keeps a live status view of failed, queued, uploading, downloading and incoming changes, plus a
 * connection banner and a window-pin flag. Session-event messages from the event aggregator go
 * into a channel. A background pump reads that channel, applies each message to a private working
 * state, and every 50 ms copies that state into an immutable snapshot. When a snapshot differs
 * from the previous one, it is posted to the UI dispatcher queue, which sets the bound properties.
 * InitializeAsync must load the initial state before the pump starts, and Dispose stops the pump
 * and detaches the handlers added here.
 */
using System.Text.Json;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Events;
using IxreVex.Client.Common.Interfaces;
using IxreVex.Client.Common.Services;
using IxreVex.Client.Core.Controls.Commands.Folder;
using IxreVex.Client.Core.Controls.Commands.SysTray;
using IxreVex.Client.Core.Controls.Commands.Url;
using IxreVex.Client.Core.Controls.Queries.Authorization;
using IxreVex.Client.Core.Controls.Queries.DriveName;
using IxreVex.Client.Core.Controls.Queries.SessionEvents;
using IxreVex.Client.Core.Controls.Queries.SysTray;
using IxreVex.Client.WinUI.ViewModels.Bases;
using MediatR;
using Prism.Events;
using System.Threading.Channels;
using System.Threading;
using Microsoft.UI.Xaml;
using IxreVex.Client.WinUI.Interfaces;

#pragma warning disable CA1416

namespace IxreVex.Client.WinUI.ViewModels;

/// <summary>
///     MonitorViewModel: event-driven updates batched to UI every ~50ms.
/// </summary>
public class MonitorViewModel : PageViewModel, IDisposable
{
    #region Private fields
    /// <summary>
    /// These defaults are the same values UpdateBanner sets when connected, so the banner shows
    /// online before its first dispatched update runs.
    /// </summary>
    private string _bannerIcon = "\uEC3F";
    private string _bannerColor = nameof(Colors.Green);
    private string _bannerMessage = nameof(Strings.Resources.l_online);
    /// <summary>
    /// The file-status backing fields below are written through their property setters by the
    /// callback that PushUiSnapshot posts to the dispatcher queue, never directly by the pump.
    /// </summary>
    private string _lastFailedFileName = string.Empty;
    private DateTime _lastFailedDateTime;
    private int _totalFailedFilesCount;
    private int _filesWaitingForUploadCount;
    private string _currentUploadingFileName = string.Empty;
    private int _filesWaitingForDownloadCount;
    private string _currentDownloadingFileName = string.Empty;
    private string _lastIncomingChangeFromSignalRFileName = string.Empty;
    private string _lastIncomingChangeFromSignalREmailUser = string.Empty;
    private bool _monitorPinned;
    private readonly IMediator _mediator;
    private readonly IEventAggregator _eventAggregator;
    private readonly ILogger<MonitorViewModel> _logger;
    private readonly IInternetConnectionMonitorService _internetConnectionMonitorService;
    /// <summary>
    /// Taken from the root window in the constructor; every change to a bound property that starts
    /// off the UI path is posted through this queue.
    /// </summary>
    private readonly DispatcherQueue _dispatcherQueue;
    private readonly ILocalizationService _localizationService;

    // Background pump
    private readonly Channel<SessionEventsChangedEventMessage> _eventChannel =
        Channel.CreateUnbounded<SessionEventsChangedEventMessage>(new UnboundedChannelOptions
        {
            SingleReader = true,
            SingleWriter = false
        });

    /// <summary>
    /// Working copy that ApplyEventToState and LoadInitialSnapshotAsync change and PushUiSnapshot
    /// reads. It is never bound. Its input comes through the channel above, which allows concurrent
    /// writers but only one reader, the pump.
    /// </summary>
    private readonly MonitorState _state = new();
    /// <summary>
    /// Cancelling this token ends RunPumpAsync through the OperationCanceledException thrown by the
    /// timer wait; Dispose cancels it and then disposes it.
    /// </summary>
    private CancellationTokenSource _cts = new();
    /// <summary>
    /// Stays null until InitializeAsync has loaded the initial state and started the pump; Dispose
    /// only waits on it when set.
    /// </summary>
    private Task? _pumpTask;
    /// <summary>
    /// Sets how often snapshots can reach the UI: a burst of events between ticks becomes at most
    /// one dispatched update.
    /// </summary>
    private static readonly TimeSpan UiTick = TimeSpan.FromMilliseconds(50);
    /// <summary>
    /// Guards _uiSnapshot, because PushUiSnapshot can run both on the pump and from
    /// LoadInitialSnapshotAsync.
    /// </summary>
    private readonly object _snapshotLock = new();
    /// <summary>
    /// Last snapshot sent to the UI. It starts all-empty and zero, so a loaded state that is still
    /// empty causes no dispatch.
    /// </summary>
    private MonitorSnapshot _uiSnapshot = new(0, string.Empty, default, 0, string.Empty, 0, string.Empty,
        string.Empty, string.Empty);
    /// <summary>
    /// Kept in a field so Dispose can remove the same delegate instance the constructor added; a
    /// new lambda would not match it.
    /// </summary>
    private Action<bool>? _connectionHandler;

    /// <summary>
    /// The string fields can be null until LoadInitialSnapshotAsync fills them or an event sets
    /// them; PushUiSnapshot turns null into an empty string.
    /// </summary>
    private sealed class MonitorState
    {
        public int TotalFailedFilesCount;
        public string LastFailedFileName;
        /// <summary>
        /// Nullable so that "never loaded" is possible; PushUiSnapshot maps null to
        /// default(DateTime), which HasLastFailedDateTime reads as no date.
        /// </summary>
        public DateTime? LastFailedDateTime;
        public int FilesWaitingForUploadCount;
        public string CurrentUploadingFileName;
        public int FilesWaitingForDownloadCount;
        public string CurrentDownloadingFileName;
        public string LastIncomingChangeFromSignalRFileName;
        public string LastIncomingChangeFromSignalREmailUser;
    }

    /// <summary>
    /// A record struct compares by value across all nine fields, strings by content, which lets
    /// PushUiSnapshot skip a dispatch when nothing changed.
    /// </summary>
    private readonly record struct MonitorSnapshot(
        int TotalFailedFilesCount,
        string LastFailedFileName,
        DateTime LastFailedDateTime,
        int FilesWaitingForUploadCount,
        string CurrentUploadingFileName,
        int FilesWaitingForDownloadCount,
        string CurrentDownloadingFileName,
        string LastIncomingChangeFromSignalRFileName,
        string LastIncomingChangeFromSignalREmailUser);
    #endregion

    #region Bindables

    /// <summary>
    /// Each bindable below follows one pattern: it stores the value and raises PropertyChanged only
    /// when the value differs, so setting the same value twice causes no UI work.
    /// </summary>
    public string BannerIcon
    {
        get => _bannerIcon;
        set
        {
            if (_bannerIcon != value)
            {
                _bannerIcon = value;
                OnPropertyChanged(nameof(BannerIcon));
            }
        }
    }
    
    public string BannerColor
    {
        get => _bannerColor;
        set
        {
            if (_bannerColor != value)
            {
                _bannerColor = value;
                OnPropertyChanged(nameof(BannerColor));
            }
        }
    }

    public string BannerMessage
    {
        get => _bannerMessage;
        set
        {
            if (_bannerMessage != value)
            {
                _bannerMessage = value;
                OnPropertyChanged(nameof(BannerMessage));
            }
        }
    }

    public int TotalFailedFilesCount
    {
        get => _totalFailedFilesCount;
        set
        {
            if (_totalFailedFilesCount != value)
            {
                _totalFailedFilesCount = value;
                OnPropertyChanged(nameof(TotalFailedFilesCount));
            }
        }
    }

    /// <summary>
    /// Also raises LastFailedFileDisplay, because that text is derived from this name.
    /// </summary>
    public string LastFailedFileName
    {
        get => _lastFailedFileName;
        set
        {
            if (_lastFailedFileName != value)
            {
                _lastFailedFileName = value;
                OnPropertyChanged(nameof(LastFailedFileName));
                OnPropertyChanged(nameof(LastFailedFileDisplay));
            }
        }
    }

    /// <summary>
    /// Also raises HasLastFailedDateTime, because that flag depends on this value.
    /// </summary>
    public DateTime LastFailedDateTime
    {
        get => _lastFailedDateTime;
        set
        {
            if (_lastFailedDateTime != value)
            {
                _lastFailedDateTime = value;
                OnPropertyChanged(nameof(LastFailedDateTime));
                OnPropertyChanged(nameof(HasLastFailedDateTime));
            }
        }
    }

    public int FilesWaitingForUploadCount
    {
        get => _filesWaitingForUploadCount;
        set
        {
            if (_filesWaitingForUploadCount != value)
            {
                _filesWaitingForUploadCount = value;
                OnPropertyChanged(nameof(FilesWaitingForUploadCount));
            }
        }
    }

    public string CurrentUploadingFileName
    {
        get => _currentUploadingFileName;
        set
        {
            if (_currentUploadingFileName != value)
            {
                _currentUploadingFileName = value;
                OnPropertyChanged(nameof(CurrentUploadingFileName));
                OnPropertyChanged(nameof(CurrentUploadingFileDisplay));
            }
        }
    }

    public int FilesWaitingForDownloadCount
    {
        get => _filesWaitingForDownloadCount;
        set
        {
            if (_filesWaitingForDownloadCount != value)
            {
                _filesWaitingForDownloadCount = value;
                OnPropertyChanged(nameof(FilesWaitingForDownloadCount));
            }
        }
    }

    public string CurrentDownloadingFileName
    {
        get => _currentDownloadingFileName;
        set
        {
            if (_currentDownloadingFileName != value)
            {
                _currentDownloadingFileName = value;
                OnPropertyChanged(nameof(CurrentDownloadingFileName));
                OnPropertyChanged(nameof(CurrentDownloadingFileDisplay));
            }
        }
    }

    public string LastIncomingChangeFromSignalRFileName
    {
        get => _lastIncomingChangeFromSignalRFileName;
        set
        {
            if (_lastIncomingChangeFromSignalRFileName != value)
            {
                _lastIncomingChangeFromSignalRFileName = value;
                OnPropertyChanged(nameof(LastIncomingChangeFromSignalRFileName));
                OnPropertyChanged(nameof(LastIncomingChangeFromSignalRFileDisplay));
            }
        }
    }

    public string LastIncomingChangeFromSignalREmailUser
    {
        get => _lastIncomingChangeFromSignalREmailUser;
        set
        {
            if (_lastIncomingChangeFromSignalREmailUser != value)
            {
                _lastIncomingChangeFromSignalREmailUser = value;
                OnPropertyChanged(nameof(LastIncomingChangeFromSignalREmailUser));
                OnPropertyChanged(nameof(HasLastIncomingChangesFromSignalREmailUser));
            }
        }
    }

    /// <summary>
    /// Set from the persisted value in InitializeAsync and flipped by ToggleSysTrayPin;
    /// SetWindowPinnedState applies it to the monitor window.
    /// </summary>
    public bool MonitorPinned
    {
        get => _monitorPinned;
        set
        {
            if (_monitorPinned != value)
            {
                _monitorPinned = value;
                OnPropertyChanged(nameof(MonitorPinned));
            }
        }
    }
    
    public IAsyncRelayCommand OpenFolderCommand { get; }
    public IAsyncRelayCommand OpenWebCommand { get; }
    public IRelayCommand OpenAppCommand { get; }
    public IRelayCommand ExitAppCommand { get; }
    public IRelayCommand ToggleSysTrayPinCommand { get; }
    /// <summary>
    /// Read once in the constructor from SkinningConfig; it has no setter, so it raises no change
    /// notification.
    /// </summary>
    public bool OpenBrowserIsVisible { get; }
    #endregion

    #region Computed properties for display
    /// <summary>
    /// Falls back to the localized l_NoFailedFiles text when the count is zero or less or the name
    /// is blank. For example, a count of 2 with name "a.txt" shows "a.txt", while a count of 0 with
    /// the same name shows the fallback.
    /// </summary>
    public string LastFailedFileDisplay
    {
        get
        {
            if (TotalFailedFilesCount <= 0 || string.IsNullOrWhiteSpace(LastFailedFileName))
            {
                return _localizationService["l_NoFailedFiles"];
            }

            return LastFailedFileName;
        }
    }

    /// <summary>
    /// default(DateTime) equals DateTime.MinValue, so both an unset time (null in the state) and
    /// the MinValue written by a recovery with no failures left give false.
    /// </summary>
    public bool HasLastFailedDateTime =>
        LastFailedDateTime != default
        && LastFailedDateTime != DateTime.MinValue;

    /// <summary>
    /// Returns the localized l_NoActiveUpload text for a null, empty or whitespace name; the
    /// download and incoming-change displays below use the same rule with their own keys.
    /// </summary>
    public string CurrentUploadingFileDisplay
    {
        get
        {
            if (string.IsNullOrWhiteSpace(CurrentUploadingFileName))
            {
                return _localizationService["l_NoActiveUpload"];
            }

            return CurrentUploadingFileName;
        }
    }

    public string CurrentDownloadingFileDisplay
    {
        get
        {
            if (string.IsNullOrWhiteSpace(CurrentDownloadingFileName))
            {
                return _localizationService["l_NoActiveDownload"];
            }

            return CurrentDownloadingFileName;
        }
    }

    public string LastIncomingChangeFromSignalRFileDisplay
    {
        get
        {
            if (string.IsNullOrWhiteSpace(LastIncomingChangeFromSignalRFileName))
            {
                return _localizationService["l_NoIncomingChanges"];
            }

            return LastIncomingChangeFromSignalRFileName;
        }
    }

    /// <summary>
    /// Uses IsNullOrEmpty rather than IsNullOrWhiteSpace, so a whitespace-only user string still
    /// counts as present.
    /// </summary>
    public bool HasLastIncomingChangesFromSignalREmailUser =>
        !string.IsNullOrEmpty(LastIncomingChangeFromSignalREmailUser);
    #endregion

    #region Ctor / lifecycle
    /// <summary>
    /// Wires commands, subscribes to session events once, starts the async setup without awaiting
    /// it, and attaches the connection handler. Because InitializeAsync is not awaited, the page
    /// can show before state is loaded.
    /// </summary>
    public MonitorViewModel(IMediator mediator,
        IEventAggregator eventAggregator,
        ILogger<MonitorViewModel> logger,
        IInternetConnectionMonitorService internetConnectionMonitorService,
        ILocalizationService localizationService)
    {
        _mediator = mediator;
        _eventAggregator = eventAggregator;
        _logger = logger;
        _internetConnectionMonitorService = internetConnectionMonitorService;
        // Throws if the root window has no dispatcher queue, so this view model can only be built
        // after that window exists.
        _dispatcherQueue = App.RootWindow.DispatcherQueue
                           ?? throw new InvalidOperationException("UI DispatcherQueue is null");
        _localizationService = localizationService;

        OpenFolderCommand = new AsyncRelayCommand(OpenRootFolder);
        OpenWebCommand = new AsyncRelayCommand(OpenInBrowser);
        OpenAppCommand = new RelayCommand(OpenApplication);
        ExitAppCommand = new RelayCommand(ExitApplication);
        ToggleSysTrayPinCommand = new RelayCommand(ToggleSysTrayPin);

        // Subscribe once; do not re-subscribe in OnPageLoaded.
        _eventAggregator.GetEvent<SessionEventsChangedEvent>().Subscribe(msg =>
        {
            // don't block UI or signal engine
            _eventChannel.Writer.TryWrite(msg);
        }, ThreadOption.BackgroundThread);

        // Async initial setup
        _ = InitializeAsync();

        // Initial banner state is defaulted by the field initializers, but compute now for restart-safety
        UpdateBanner(_internetConnectionMonitorService.IsConnected);
        // The handler goes through UpdateBanner, which posts to the dispatcher queue, so the
        // service may raise the event on any thread.
        _connectionHandler = isConnected => UpdateBanner(isConnected);
        _internetConnectionMonitorService.ConnectionStatusChanged += _connectionHandler;

        // SkinningConfig is loaded here only when it is still null, before OpenBrowserIsVisible
        // and OpenInBrowser read it.
        if (SkinningConfig == null)
        {
            SkinningConfig = SkinningService.LoadConfig();
        }

        OpenBrowserIsVisible = SkinningConfig.OpenBrowserIsVisible;
    }

    /// <summary>
    /// Order matters: the pin state is read first, then the window-initialized handler is attached,
    /// then the state is loaded, and only after that is the pump started. If any step throws, the
    /// error is logged, the pump is never started, and queued events stay in the channel unread.
    /// </summary>
    private async Task InitializeAsync()
    {
        try
        {
            // Pin state
            bool pinned = await _mediator.Send(new GetSysTrayPinStateQuery());
            // Assigned before the handler below is attached, so a window that signals
            // initialization later picks up the stored pin value.
            MonitorPinned = pinned;

            // Window events
            App.MonitorWindowInitialized += SetWindowPinnedState;

            // Hydrate + Start background worker (this OWNS UI updates now)
            await LoadInitialSnapshotAsync();
            // The task is kept rather than awaited so Dispose can wait briefly for it to finish.
            _pumpTask = RunPumpAsync(_cts.Token);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "MonitorViewModel.InitializeAsync failed");
        }
    }

    public void OnPageLoaded()
    {
        // Purposely a no-op: we don't want to reload from DB on every re-show.
    }

    /// <summary>
    /// Disposing stops the pump and detaches handlers. OnPageLoaded does nothing, so nothing in
    /// this class restarts updates after this.
    /// </summary>
    public void OnPageUnloaded()
    {
        _logger.LogCritical("MonitorViewModel OnPageUnloaded");
        Dispose();
    }

    /// <summary>
    /// Replaces every counter and name in the working state with the query result, discarding what
    /// events had accumulated, then pushes a snapshot right away without waiting for a tick.
    /// </summary>
    public async Task ResetMonitorTab()
    {
        // If you want explicit reset, it reloads from DB once.
        await LoadInitialSnapshotAsync();
    }

    /// <summary>
    /// Copies each field of the monitor-tab query result into _state and pushes at once, so the UI
    /// is filled before the first pump tick.
    /// </summary>
    private async Task LoadInitialSnapshotAsync()
    {
        var dto = await _mediator.Send(new GetSessionLogForMonitorTabQuery());
        _state.TotalFailedFilesCount = dto.TotalFailedFilesCount;
        _state.LastFailedFileName = dto.LastFailedFileName;
        _state.LastFailedDateTime = dto.LastFailedFileDateTime;
        _state.FilesWaitingForUploadCount = dto.FilesWaitingForUploadCount;
        _state.CurrentUploadingFileName = dto.CurrentUploadingdFileName;
        _state.FilesWaitingForDownloadCount = dto.FilesWaitingForDownloadCount;
        _state.CurrentDownloadingFileName = dto.CurrentDownlodingFileName;
        _state.LastIncomingChangeFromSignalRFileName = dto.LastIncomingChangeFromSignalRFileName;
        _state.LastIncomingChangeFromSignalREmailUser = dto.LastIncomingChangeFromSignalREmailUser;
        PushUiSnapshot();
    }
    #endregion

    #region Event pump + state reducers
    /// <summary>
    /// Each pass drains every message now in the channel, waits for the next tick, and then pushes
    /// one snapshot. For example, 200 messages arriving within 30 ms are applied in one drain and
    /// reach the UI in one dispatch. Any exception other than cancellation is logged and ends the
    /// pump.
    /// </summary>
    private async Task RunPumpAsync(CancellationToken ct)
    {
        // PeriodicTimer does not queue up missed ticks: if applying events takes longer than 50
        // ms, the next wait returns at once, only one time.
        using var timer = new PeriodicTimer(UiTick);
        try
        {
            while (!ct.IsCancellationRequested)
            {
                // Messages are awaited one at a time in arrival order, because several cases query
                // the mediator and later messages depend on the state those queries set.
                while (_eventChannel.Reader.TryRead(out var msg))
                    await ApplyEventToState(msg);

                // Cancellation makes this wait throw OperationCanceledException, which is the
                // normal way the loop exits.
                await timer.WaitForNextTickAsync(ct);
                // Pushes after every tick even if nothing was read; the equality check inside
                // PushUiSnapshot keeps unchanged ticks from reaching the dispatcher.
                PushUiSnapshot();
            }
        }
        catch (OperationCanceledException)
        {
            // ignored
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "MonitorViewModel.RunPumpAsync crashed");
        }
    }

    /// <summary>
    /// Reduces one session event into _state. ActionStatus picks the case and ActionType picks the
    /// counter. Counters are decremented with Math.Max(0, n - 1), so 0 stays 0 instead of going to
    /// -1.
    /// </summary>
    private async Task ApplyEventToState(SessionEventsChangedEventMessage message)
    {
        var dto = message?.SessionEventDto;
        // A null message or a message without a DTO is dropped without changing the state.
        if (dto is null) return;

        var status = dto.ActionStatus;
        var type = dto.ActionType;
        // A null file name becomes an empty string, so the name comparisons below never compare
        // against null.
        var file = dto.FileName ?? string.Empty;
        var isFolder = dto.IsFolder;

        switch (status)
        {
            // A failure always records the name and start time and adds one to the failure count.
            // It then gives back the queue slot that matches the event type.
            case ActionStatus.Failed:
                _state.LastFailedFileName = file;
                _state.LastFailedDateTime = dto.StartTime;
                _state.TotalFailedFilesCount++;
                // Unlike the Pending and InProgress cases, this test does not check IsFolder.
                var isLocalDiskChange = type is ActionType.Create or ActionType.Update;
                if (isLocalDiskChange)
                    _state.FilesWaitingForUploadCount = Math.Max(0, _state.FilesWaitingForUploadCount - 1);
                else if (type == ActionType.Download)
                {
                    _state.FilesWaitingForDownloadCount = Math.Max(0, _state.FilesWaitingForDownloadCount - 1);
                    if (_state.CurrentDownloadingFileName == file)
                    {
                        // The file being downloaded has failed, so the next download still in
                        // InProgress becomes current. If there is none, the current download is
                        // cleared.
                        var rows = await _mediator.Send(new GetSessionEventsByActionStatusAndActionTypesQuery
                        {
                            ActionStatus = ActionStatus.InProgress,
                            ActionTypes = [ActionType.Download]
                        });
                        // Takes the first InProgress download row from the query; an empty result
                        // clears the current download.
                        _state.CurrentDownloadingFileName = rows.Any() ? rows.First().FileName : string.Empty;
                    }
                }

                // Clears the current upload when the failed file is the one shown, whatever the
                // action type.
                if (_state.CurrentUploadingFileName == file) _state.CurrentUploadingFileName = string.Empty;

                break;

            // A recovery removes one failure (never below zero). The last-failed name changes only
            // when the recovered file is the one on display.
            case ActionStatus.Recovered:
                _state.TotalFailedFilesCount = Math.Max(0, _state.TotalFailedFilesCount - 1);
                if (_state.LastFailedFileName == file)
                {
                    // The newest shown failure was resolved, so another failed Create or Update row
                    // takes its place. If there is none, the name is cleared and the time is set
                    // to MinValue, which HasLastFailedDateTime treats as no date.
                    var rows = await _mediator.Send(new GetSessionEventsByActionStatusAndActionTypesQuery
                    {
                        ActionStatus = ActionStatus.Failed,
                        ActionTypes = [ActionType.Update, ActionType.Create]
                    });
                    // The first failed Update or Create row from the query becomes the new shown
                    // failure.
                    if (rows.Any())
                    {
                        var r = rows.First();
                        _state.LastFailedFileName = r.FileName;
                        _state.LastFailedDateTime = dto.StartTime;
                    }
                    else
                    {
                        _state.LastFailedFileName = string.Empty;
                        _state.LastFailedDateTime = DateTime.MinValue;
                    }
                }
                break;

            case ActionStatus.Pending:
                // Folders are not counted in the upload queue. The InProgress case below applies
                // the same test, so increments and decrements stay paired.
                if ((type is ActionType.Update or ActionType.Create) && !isFolder)
                    _state.FilesWaitingForUploadCount++;
                break;

            // Moves a non-folder upload from waiting to current. For example, Pending then
            // InProgress for "a.txt" takes the count 0→1→0 and sets the current upload to "a.txt".
            // A download only sets the current download here; its waiting count drops on Complete
            // or Failed.
            case ActionStatus.InProgress:
                if ((type is ActionType.Update or ActionType.Create) && !isFolder)
                {
                    _state.FilesWaitingForUploadCount = Math.Max(0, _state.FilesWaitingForUploadCount - 1);
                    _state.CurrentUploadingFileName = file;
                }
                else if (type == ActionType.Download)
                {
                    _state.CurrentDownloadingFileName = file;
                }

                break;
            
            // On completion, Login and Logout change nothing, and other types not listed here fall
            // through with no effect.
            case ActionStatus.Complete:
            {
                switch (type)
                {
                    case ActionType.Login:
                    case ActionType.Logout:
                        break;

                    case ActionType.Update:
                    case ActionType.Create:
                    {
                        // Only file uploads clear the current upload name; a completed folder
                        // Create or Update leaves it as it is.
                        if (!isFolder)
                        {
                            _state.CurrentUploadingFileName = string.Empty;
                            // The upload count already dropped when the file entered InProgress.
                        }

                        break;
                    }

                    case ActionType.Download:
                    {
                        // Removes one download from the waiting count and then asks the mediator
                        // which download is now in progress.
                        _state.FilesWaitingForDownloadCount = Math.Max(0, _state.FilesWaitingForDownloadCount - 1);

                        // When a download succeeds, the current download moves to the first one
                        // still in InProgress, or is cleared if none remains.
                        var rows = await _mediator.Send(new GetSessionEventsByActionStatusAndActionTypesQuery
                        {
                            ActionStatus = ActionStatus.InProgress,
                            ActionTypes = [ActionType.Download]
                        });
                        if (rows.Any()) _state.CurrentDownloadingFileName = rows.First().FileName;
                        else _state.CurrentDownloadingFileName = string.Empty;
                        
                        break;
                    }

                    // The message is split at its last space: the part before it is the file name
                    // and the part after it is the user. For "Team notes.txt userA" this gives
                    // "Team notes.txt" and "userA". A message with no space is taken whole as the
                    // file name, and the user is cleared.
                    case ActionType.SignalR:
                    {
                        if (string.IsNullOrWhiteSpace(dto.Message)) break;

                        var raw = dto.Message;
                        var lastSpace = raw.LastIndexOf(' ');

                        if (lastSpace < 0)
                        {
                            _state.LastIncomingChangeFromSignalRFileName = raw;
                            _state.LastIncomingChangeFromSignalREmailUser = string.Empty;
                        }
                        else
                        {
                            // Splitting at the last space rather than the first keeps spaces
                            // inside file names. A trailing space gives an empty user.
                            _state.LastIncomingChangeFromSignalRFileName = raw.Substring(0, lastSpace);
                            _state.LastIncomingChangeFromSignalREmailUser =
                                raw.Substring(lastSpace + 1, raw.Length - (lastSpace + 1));
                        }

                        break;
                    }

                    // Sets the waiting-download count to the value sent instead of adjusting it. A
                    // message that is blank or not numeric leaves the count unchanged.
                    case ActionType.DownloadTotalCount:
                    {
                        if (!string.IsNullOrWhiteSpace(dto.Message) &&
                            int.TryParse(dto.Message, out var downloadCount))
                        {
                            _state.FilesWaitingForDownloadCount = downloadCount;
                        }

                        break;
                    }
                }

                break;
            }
        }
    }

    /// <summary>
    /// May run on the pump or on the caller of LoadInitialSnapshotAsync. It builds the snapshot
    /// outside the lock, compares and swaps it under the lock, and posts the property updates only
    /// when the snapshot changed.
    /// </summary>
    private void PushUiSnapshot()
    {
        // Null strings and the null date become empty strings and default(DateTime), so the bound
        // properties never receive null.
        var snap = new MonitorSnapshot(
            _state.TotalFailedFilesCount,
            _state.LastFailedFileName ?? string.Empty,
            _state.LastFailedDateTime ?? default,
            _state.FilesWaitingForUploadCount,
            _state.CurrentUploadingFileName ?? string.Empty,
            _state.FilesWaitingForDownloadCount,
            _state.CurrentDownloadingFileName ?? string.Empty,
            _state.LastIncomingChangeFromSignalRFileName ?? string.Empty,
            _state.LastIncomingChangeFromSignalREmailUser ?? string.Empty);

        // Comparing and storing inside one lock means two concurrent callers with the same new
        // snapshot post it only once.
        lock (_snapshotLock)
        {
            if (snap.Equals(_uiSnapshot))
            {
                return;
            }

            _uiSnapshot = snap;
        }

        // The lambda works on its own copy of the struct, so the UI applies the values as they
        // were when the snapshot was built, even if _state changes before the queue runs.
        _dispatcherQueue.TryEnqueue(() =>
        {
            if (TotalFailedFilesCount != snap.TotalFailedFilesCount)
            {
                TotalFailedFilesCount = snap.TotalFailedFilesCount;
            }

            if (LastFailedFileName != snap.LastFailedFileName)
            {
                LastFailedFileName = snap.LastFailedFileName;
            }

            if (LastFailedDateTime != snap.LastFailedDateTime)
            {
                LastFailedDateTime = snap.LastFailedDateTime;
            }

            if (FilesWaitingForUploadCount != snap.FilesWaitingForUploadCount)
            {
                FilesWaitingForUploadCount = snap.FilesWaitingForUploadCount;
            }

            if (CurrentUploadingFileName != snap.CurrentUploadingFileName)
            {
                CurrentUploadingFileName = snap.CurrentUploadingFileName;
            }

            if (FilesWaitingForDownloadCount != snap.FilesWaitingForDownloadCount)
            {
                FilesWaitingForDownloadCount = snap.FilesWaitingForDownloadCount;
            }

            if (CurrentDownloadingFileName != snap.CurrentDownloadingFileName)
            {
                CurrentDownloadingFileName = snap.CurrentDownloadingFileName;
            }

            if (LastIncomingChangeFromSignalRFileName != snap.LastIncomingChangeFromSignalRFileName)
            {
                LastIncomingChangeFromSignalRFileName = snap.LastIncomingChangeFromSignalRFileName;
            }

            if (LastIncomingChangeFromSignalREmailUser != snap.LastIncomingChangeFromSignalREmailUser)
            {
                LastIncomingChangeFromSignalREmailUser = snap.LastIncomingChangeFromSignalREmailUser;
            }
        });
    }
    #endregion

    #region Commands / UI helpers
    /// <summary>
    /// Raised when the monitor window is initialized; applies the current pin flag to that window,
    /// if one exists.
    /// </summary>
    private void SetWindowPinnedState(object? sender, EventArgs e)
    {
        App.MonitorWindow?.SetWindowOverlappedState(MonitorPinned);
    }

    /// <summary>
    /// Asks the mediator for the drive path, then sends an open-folder command with that path.
    /// </summary>
    private async Task OpenRootFolder()
    {
        var folderPath = await _mediator.Send(new GetDrivePathQuery());
        await _mediator.Send(new OpenFolderCommand { FolderPath = folderPath });
        _logger.LogInformation("Open folder");
    }

    private async Task OpenInBrowser()
    {
        _logger.LogInformation("Open in browser");

        // Start with default, overridden for domain accounts
        var openInBrowserUrl = SkinningConfig.OpenBrowserUrl;

        var state = await _mediator.Send(new CheckAuthorizationQuery());
        if (state is AuthenticationState.Authenticated or AuthenticationState.AuthenticatedOffline)
        {
            var domains = await _mediator.Send(new GetUserDomainsQuery());
            if (domains != null)
            {
                // If several domains are marked primary, the first one wins; if none is, the
                // configured URL is kept.
                var primary = domains.FirstOrDefault(x => x.IsPrimary);
                if (primary != null)
                {
                    openInBrowserUrl = "https://app." + primary.Domain;
                }
            }
        }

        await _mediator.Send(new OpenUrlCommand { Url = openInBrowserUrl });
    }

    /// <summary>
    /// Activates the root window, bringing the main application window forward.
    /// </summary>
    private void OpenApplication()
    {
        App.RootWindow.Activate();
    }

    /// <summary>
    /// Ends the process with exit code 0 right away; Dispose on this view model is not called on
    /// this path.
    /// </summary>
    private void ExitApplication()
    {
        Environment.Exit(0);
    }

    /// <summary>
    /// Posts the work to the dispatcher queue so the property change and the window call happen on
    /// the UI queue. The lambda is async and returns void, so the try/catch is what stops a
    /// persistence error from escaping.
    /// </summary>
    private void ToggleSysTrayPin()
    {
        _dispatcherQueue.TryEnqueue(async () =>
        {
            // The flag is flipped and applied to the window before it is saved, so a failed save
            // is only logged and the window keeps the new state.
            MonitorPinned = !MonitorPinned;
            App.MonitorWindow?.SetWindowOverlappedState(MonitorPinned);
            
            try
            {
                await _mediator.Send(new SetSysTrayPinCommand { NewValue = MonitorPinned });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to persist sys tray pin state");
            }
        });
    }

    /// <summary>
    /// BannerMessage receives a resource key name produced by nameof, not localized text, and
    /// BannerColor receives a color name. Both flip together with the icon on each connection
    /// change.
    /// </summary>
    private void UpdateBanner(bool isConnected)
    {
        _dispatcherQueue.TryEnqueue(() =>
        {
            BannerIcon = isConnected ? "\uEC3F" : "\uF476";
            BannerColor = isConnected ? nameof(Colors.Green) : nameof(Colors.Red);
            BannerMessage = isConnected ? nameof(Strings.Resources.l_online) : nameof(Strings.Resources.l_progress_offline);
        });
    }
    #endregion

    #region Dispose
    /// <summary>
    /// Can be called more than once. A second Cancel on the disposed source throws inside the try
    /// and is ignored, removing the handlers again does nothing, and disposing again is allowed.
    /// </summary>
    public void Dispose()
    {
        try
        {
            _cts.Cancel();
        }
        catch
        {
            /* ignore */
        }

        try
        {
            // Blocks the calling thread for at most 100 ms while the pump sees the cancellation.
            // If it has not finished by then, disposal goes on without it.
            _pumpTask?.Wait(100);
        }
        catch
        {
            /* ignore */
        }
        
        if (_connectionHandler != null)
        {
            _internetConnectionMonitorService.ConnectionStatusChanged -= _connectionHandler;
        }

        App.MonitorWindowInitialized -= SetWindowPinnedState;

        // Disposed last, after cancellation has been requested and the pump has had its short
        // wait.
        _cts.Dispose();
    }
    #endregion
}
