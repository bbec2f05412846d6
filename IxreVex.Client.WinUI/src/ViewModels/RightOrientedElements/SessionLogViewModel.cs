/*
 * Shows one page of the current session's events, 20 at a time, and keeps it in step with live
 * changes. Loads query the mediator for the current page and either rebuild the rows or prepend
 * one. Prism SessionEventsChangedEvent messages add or replace rows while the view is active.
 * Every collection edit is queued on the dispatcher captured in OnPageLoaded, and nothing loads
 * before that call. A second query supplies the page count, run at once at most every three
 * seconds and debounced otherwise; its result drives the page text and the enabled state of the
 * four navigation commands.
 */
using System.Windows.Input;
using AutoMapper;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using Prism.Events;
using IxreVex.Client.Common.Events;
using IxreVex.Client.Common.Models;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Core.Controls.Queries.SessionEvents;
using IxreVex.Client.Data.Entities;
using IxreVex.Client.WinUI.Helpers;
using IxreVex.Client.WinUI.Models;
using IxreVex.Client.WinUI.ViewModels.Bases;
using Microsoft.UI.Dispatching;

namespace IxreVex.Client.WinUI.ViewModels.RightOrientedElements;

public class SessionLogViewModel : PageViewModel
{
    private readonly IMediator _mediator;
    private readonly IMapper _mapper;
    private readonly IEventAggregator _eventAggregator;
    private readonly ILogger<SessionLogViewModel> _logger;
    /// <summary>
    /// Takes page-count refreshes that arrive within _interval of the previous one; see
    /// RecalculatePages.
    /// </summary>
    private readonly Debouncer _debouncer;
    private const int SessionLogDebounceTimer = 3;
    private readonly string DefaultFolderColor = "Orange";
    private DispatcherQueue dispatcherQueue;

    private int _currentPage;
    private string _paginationText = string.Empty;
    private int _totalPages;
    private const int DefaultPageSize = 20;

    /// <summary>
    /// Time of the last page-count refresh; MinValue makes the first call run at once.
    /// </summary>
    private DateTime _lastExecutionTime = DateTime.MinValue;
    private readonly TimeSpan _interval = TimeSpan.FromSeconds(SessionLogDebounceTimer);

    public int CurrentPage
    {
        get => _currentPage;
        private set
        {
            // A new page number reloads that page and refreshes the count directly, bypassing the
            // throttle, so the page text follows navigation at once.
            if (SetProperty(ref _currentPage, value))
            {
                OnPropertyChanged(nameof(CurrentPage));
                LoadSessionLogs(LoadSessionLogsAction.RerenderAll, skipDebounce: true);
            }
        }
    }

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

    private RefreshableObservableCollection<SessionEventDto> _sessionEventFiles;
    public RefreshableObservableCollection<SessionEventDto> SessionEventFiles
    {
        get => _sessionEventFiles;
        set
        {
            // OnPropertyChanged is raised even when SetProperty sees the same instance, and the
            // self-assignments below rely on this to redraw the list.
            SetProperty(ref _sessionEventFiles, value);
            OnPropertyChanged(nameof(SessionEventFiles));
        }
    }

    public ICommand GoToFirstPageCommand { get; }
    public ICommand GoToPreviousPageCommand { get; }
    public ICommand GoToNextPageCommand { get; }
    public ICommand GoToLastPageCommand { get; }

    public SessionLogViewModel(IMediator mediator, IMapper mapper, IEventAggregator eventAggregator, ILogger<SessionLogViewModel> logger)
    {
        _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        _eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _debouncer = new Debouncer(TimeSpan.FromSeconds(SessionLogDebounceTimer));
        SessionEventFiles = new RefreshableObservableCollection<SessionEventDto>();

        // ThreadOption.UIThread makes Prism invoke the handler on the UI thread.
        _eventAggregator.GetEvent<SessionEventsChangedEvent>().Subscribe(OnSessionEventsChanged, ThreadOption.UIThread);

        GoToFirstPageCommand = new RelayCommand(GoToFirstPage, CanGoToFirstPage);
        GoToPreviousPageCommand = new RelayCommand(GoToPreviousPage, CanGoToPreviousPage);
        GoToNextPageCommand = new RelayCommand(GoToNextPage, CanGoToNextPage);
        GoToLastPageCommand = new RelayCommand(GoToLastPage, CanGoToLastPage);
    }

    private void OnSessionEventsChanged(SessionEventsChangedEventMessage message)

    {
        // Changes that arrive while the view is inactive are dropped, and a later OnPageLoaded
        // reloads from the query. Action types other than Create and Update are ignored.
        if (!IsActive) 
        {
            return;
        }           

        switch (message.ActionType)
        {
            case SessionEventChangeAction.Create:
                {
                    NewSessionLogEventHandler(message.SessionEventDto);
                    break;
                }
            case SessionEventChangeAction.Update:
                {
                    UpdateSessionLog(message.SessionEventDto);   
                    break;
                }
        }       
    }

    public void OnPageLoaded()
    {
        // The dispatcher must be captured before CurrentPage changes, because setting it starts a
        // load, and that load returns early while dispatcherQueue is null.
        dispatcherQueue = DispatcherQueue.GetForCurrentThread();
        if (dispatcherQueue == null)
        {
            return;
        }

        // Returning to the view always starts on page 1.
        if (CurrentPage != 1)
        {
            CurrentPage = 1; 
        }

        LoadSessionLogs(LoadSessionLogsAction.RerenderAll); 
    }


    /// <summary>
    /// This is async void, so each failure is caught and logged here instead of reaching the
    /// caller. RerenderAll replaces the whole page, while InsertNew maps only the first row of the
    /// queried page and prepends it.
    /// </summary>
    private async void LoadSessionLogs(LoadSessionLogsAction action = LoadSessionLogsAction.RerenderAll, bool skipDebounce = false)
    {
        try
        {
            if (dispatcherQueue == null)
            {
                return;
            }

            var result = await _mediator.Send(new GetCurrentSessionEventsQuery
            {
                PageNumber = CurrentPage,
                PageSize = DefaultPageSize
            });

            switch (action)
            {
                case LoadSessionLogsAction.RerenderAll:
                    RerenderAllSessionEvents(result);
                    break;

                case LoadSessionLogsAction.InsertNew:
                    // ElementAt(0) throws on an empty result, and the catch below logs it.
                    var newEvent = _mapper.Map<SessionEventDto>(result.ElementAt(0));
                    newEvent.HexColor = SkinningConfig.Color ?? DefaultFolderColor;
                    AddNewSessionLogToCurrentPage(newEvent);
                    break;
            }

            // When skipDebounce is set, the count query runs at once as well as through the
            // throttled call below, so navigation never waits for the debouncer.
            if (skipDebounce)
            {
                ExecuteRecalculatePages(null);
            }

            //always re/calculate pagination
            RecalculatePages();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while loading session logs: {Message}", ex.Message);
        }
    }

    private void RerenderAllSessionEvents(IEnumerable<SessionEvent> sessionEvents)
    {
        if (dispatcherQueue == null)
        {
            return;
        }

        // The clear and the refill happen in one queued action, so the UI thread does not render
        // between them.
        dispatcherQueue.TryEnqueue(() =>
        {
            SessionEventFiles.Clear();
            foreach (var sessionEvent in sessionEvents)
            {
                var sessionEventDto = _mapper.Map<SessionEventDto>(sessionEvent);
                sessionEventDto.HexColor = SkinningConfig.Color ?? DefaultFolderColor;
                SessionEventFiles.Add(sessionEventDto);
            }
        });
    }

    private void NewSessionLogEventHandler(SessionEventDto sessionEventDto)
    {
        // On page 1 the message's DTO is prepended without a query. On other pages the current
        // page is queried again and its first row is prepended instead.
        if (CurrentPage == 1)
        {
            AddNewSessionLogToCurrentPage(sessionEventDto);
        }
        else
        {
            LoadSessionLogs(LoadSessionLogsAction.InsertNew);
        }
    }

    private void AddNewSessionLogToCurrentPage(SessionEventDto sessionEventDto)
    {
        if (dispatcherQueue == null)
        {
            return;
        }

        // The colour is set before queuing, so the row is complete when it becomes visible.
        sessionEventDto.HexColor = SkinningConfig.Color ?? DefaultFolderColor;

        dispatcherQueue.TryEnqueue(() =>
        {
            SessionEventFiles.Insert(0, sessionEventDto);
            // Keeps the page at DefaultPageSize: with 20 rows, the insert makes 21 and the last
            // row is dropped.
            if (SessionEventFiles.Count > DefaultPageSize)
            {
                SessionEventFiles.RemoveAt(SessionEventFiles.Count - 1);
            }

            //force UI redraw
            SessionEventFiles = _sessionEventFiles;
        });
        // A new event can change the page count, so the count is refreshed, possibly deferred by
        // the throttle.
        RecalculatePages();
    }

    private void UpdateSessionLog(SessionEventDto sessionEventDto)
    {
        if (dispatcherQueue == null || sessionEventDto == null)
        {
            return;
        }

        sessionEventDto.HexColor = SkinningConfig.Color ?? DefaultFolderColor;

        // Rows are matched by Id. An event not on the current page gives -1, and its update is
        // ignored.
        var existingItem =
            SessionEventFiles.FirstOrDefault(s => s.Id == sessionEventDto.Id);

        var index = SessionEventFiles.IndexOf(existingItem);
        if (index < 0)
        {
            return;
        }

        // The index is looked up again when the queued action runs, since a row inserted by an
        // add queued before it moves the event down (or off the page).
        dispatcherQueue.TryEnqueue(() =>
        {
            index = _sessionEventFiles.IndexOf(existingItem);
            if (index < 0)
            {
                return;
            }
            _sessionEventFiles[index] = sessionEventDto;

            //force UI redraw
            SessionEventFiles = _sessionEventFiles;
        });
    }

    private void RecalculatePages()
    {
        // A call made at least _interval (3 s) after the last refresh runs at once. For example,
        // with calls at 0 s and 1 s, the first runs immediately and the second goes to the
        // debouncer.
        var now = DateTime.UtcNow;
        // Check if the action can be executed based on the interval
        if (now - _lastExecutionTime >= _interval)
        {
            _lastExecutionTime = now;
            ExecuteRecalculatePages(null); // Execute the action immediately

            return;
        }

        // Debounce the subsequent actions
        _debouncer.Debounce(obj =>
        {
            _lastExecutionTime = DateTime.UtcNow; // Update the last execution time
            ExecuteRecalculatePages(obj); // Execute the action after debounce timer
        });
    }

    /// <summary>
    /// This is async void. A failed count query is logged and returns early, leaving the page text
    /// and command states unchanged.
    /// </summary>
    private async void ExecuteRecalculatePages(object obj)
    {
        if (dispatcherQueue == null)
        {
            return;
        }

        try
        {
            var result = await _mediator.Send(new GetCurrentSessionEventsPagesNumberQuery()
            {
                PageSize = DefaultPageSize,
            });

            _totalPages = result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while counting session log pages: {Message}", ex.Message);
            return;
        }

        dispatcherQueue.TryEnqueue(() =>
        {
            // Math.Max keeps the text at no less than "1 of 1", so an empty log with 0 pages, or
            // page 0 before the first load, does not show "0 of 0". The commands' CanExecute
            // depends on _currentPage and _totalPages, so each command is re-queried after the
            // count changes.
            CurrentPageText = $"{Math.Max(1, _currentPage)} of {Math.Max(1, _totalPages)}";
            ((IRelayCommand)GoToFirstPageCommand).NotifyCanExecuteChanged();
            ((IRelayCommand)GoToPreviousPageCommand).NotifyCanExecuteChanged();
            ((IRelayCommand)GoToNextPageCommand).NotifyCanExecuteChanged();
            ((IRelayCommand)GoToLastPageCommand).NotifyCanExecuteChanged();
        });
    }

    private void GoToFirstPage()
    {
        CurrentPage = 1;
    }

    /// <summary>
    /// First and Previous use the same test, since both need a page before the current one.
    /// </summary>
    private bool CanGoToFirstPage()
    {
        return CurrentPage > 1;
    }

    private void GoToPreviousPage()
    {
        if (CurrentPage > 1)
        {
            CurrentPage--;
        }
    }

    private bool CanGoToPreviousPage()
    {
        return CurrentPage > 1;
    }

    private void GoToNextPage()
    {
        // _totalPages is only as fresh as the last finished count query. Its initial value of 0
        // keeps Next and Last disabled until a count arrives.
        if (CurrentPage < _totalPages)
        {
            CurrentPage++;
        }
    }

    private bool CanGoToNextPage()
    {
        return CurrentPage < _totalPages;
    }

    private void GoToLastPage()        
    {
        // Jumps straight to the last page the most recent count reported, and the setter then
        // reloads that page.
        CurrentPage = _totalPages;
    }

    private bool CanGoToLastPage()
    {
        return CurrentPage < _totalPages;
    }
}
