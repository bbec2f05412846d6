/*
 * Hosts the main window's two panels: ActiveLeftViewModel and ActiveRightViewModel are swapped
 * when Prism events report a tab or left-side view change. It also reacts to two
 * notification-service events by opening windows on the UI thread: a public link window and file
 * conflict windows. Conflict windows are tracked per full path, so a path gets at most one window,
 * which a later notification can close. All window work goes through the stored DispatcherQueue,
 * which OnLoad replaces with the calling thread's queue.
 */
using Prism.Events;
using IxreVex.Client.Core.Interfaces;
using IxreVex.Client.WinUI.Events;
using IxreVex.Client.WinUI.Models;
using IxreVex.Client.WinUI.ViewModels.Bases;
using IxreVex.Client.WinUI.ViewModels.LeftOrientedElements;
using IxreVex.Client.WinUI.ViewModels.RightOrientedElements;
using CommunityToolkit.Mvvm.DependencyInjection;
using System;
using System.Collections.Generic;
using IxreVex.Client.Common.Models.DTOs;

using Microsoft.Extensions.Logging;
using IxreVex.Client.WinUI.Views;
using Microsoft.UI.Dispatching;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Windowing;
using WinRT.Interop;
using Windows.Graphics;
using WinUIEx;
using IxreVex.Client.Common.Interfaces;
using MediatR;
using System.Linq;


namespace IxreVex.Client.WinUI.ViewModels
{
    public class MainViewModel : PageViewModel
    {
        /// <summary>
        /// Used only to subscribe to the tab and left-view events.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;
        private readonly INotificationHandlerService _notificationHandlerService;
        /// <summary>
        /// The UI thread's queue, which every dialog method enqueues on; taken from the root window
        /// so that notifications arriving before OnLoad find it too.
        /// </summary>
        private DispatcherQueue _dispatcherQueue = App.RootWindow.DispatcherQueue;
        private readonly ILogger<MainViewModel> _logger;


        public AboutViewModel AboutViewModel { get; }
        public StorageViewModel StorageViewModel { get; }
        public ShareListViewModel ShareListViewModel { get; }
        public SessionLogViewModel SessionLogViewModel { get; }
        public SettingsViewModel SettingsViewModel { get; }
        public FailedFilesViewModel FailedFilesViewModel { get; }
        public PublicLinkViewModel PublicLinkViewModel { get; }
        public FileConflictViewModel FileConflictViewModel { get; }
        private PageViewModel _activeRightViewModel;
        /// <summary>
        /// Bound to the right panel; the setter raises the change and logs only when the reference
        /// actually changes.
        /// </summary>
        public PageViewModel ActiveRightViewModel
        {
            get => _activeRightViewModel;
            set
            {
                if (_activeRightViewModel != value)
                {
                    _activeRightViewModel = value;
                    OnPropertyChanged();
                    _logger.LogInformation($"ActiveRightViewModel changed to: {value}");
                }
            }
        }

        private PageViewModel _activeLeftViewModel;
        public PageViewModel ActiveLeftViewModel
        {
            get => _activeLeftViewModel;
            set
            {
                if (_activeLeftViewModel != value)
                {
                    _activeLeftViewModel = value;
                    OnPropertyChanged();
                    _logger.LogInformation($"ActiveLeftViewModel changed to: {value}");
                }
            }
        }
        /// <summary>
        /// Keyed by full path; an entry is added when a conflict window opens and removed when it
        /// closes. It is only touched inside callbacks queued on _dispatcherQueue.
        /// </summary>
        private readonly Dictionary<string, FileConflictView> _fileConflictDialogs =
            new Dictionary<string, FileConflictView>();

        public MainViewModel(IEventAggregator eventAggregator,
                             AboutViewModel aboutViewModel,
                             StorageViewModel storageViewModel,
                             ILogger<MainViewModel> logger,
                             INotificationHandlerService notificationHandlerService,
                             PublicLinkViewModel publicLinkViewModel,
                             FileConflictViewModel fileConflictViewModel)
        {
            AboutViewModel = aboutViewModel;
            StorageViewModel = storageViewModel;
            PublicLinkViewModel = publicLinkViewModel;
            FileConflictViewModel = fileConflictViewModel;
            // Must be assigned before ActiveLeftViewModel, whose setter logs through it.
            _logger = logger;
            // The left panel starts on storage; ProfileView switches it (LeftSideViewChangedEvent).
            ActiveLeftViewModel = StorageViewModel;
            _eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
            _notificationHandlerService = notificationHandlerService ?? throw new ArgumentNullException(nameof(notificationHandlerService));

            // These four come from the default service locator rather than the constructor;
            // GetService returns null for an unregistered type, which would leave that tab's panel
            // empty.
            ShareListViewModel = Ioc.Default.GetService<ShareListViewModel>();
            SessionLogViewModel = Ioc.Default.GetService<SessionLogViewModel>();
            SettingsViewModel = Ioc.Default.GetService<SettingsViewModel>();
            FailedFilesViewModel = Ioc.Default.GetService<FailedFilesViewModel>();

            // Item2 decides whether the link window opens; Item1 is the domain, Item3 the file,
            // Item4 the company settings and Item5 the clipboard flag. The returned task is not
            // awaited.
            _notificationHandlerService.CreatePublicLinkNotificationReceived += (sender, args) =>
            {
                if (args.Item2)
                {
                    ShowPublicLinkDialog(args.Item1, args.Item3, args.Item4,args.Item5);
                }
            };
            // Item3 true opens a window using Item1 as full path, Item2 relative path, Item4 file
            // name and Item5 user name; false closes the window open for Item1.
            _notificationHandlerService.FileConflictNotification += (sender, args) =>
            {

                if (args.Item3)
                {
                    OpenFileConflictDialog(args.Item1, args.Item2, args.Item4, args.Item5);
                }
                else
                {
                    CloseConflictFileDialog(args.Item1);
                }
            };

            // Subscribes only after every panel view model has been assigned, so a handler never
            // selects an unset one.
            InitializeSubscribeEvents();
        }

        /// <summary>
        /// Must run on the UI thread, since the queue it captures is used for every window created
        /// afterward.
        /// </summary>
        public void OnLoad()
        {
            _dispatcherQueue = DispatcherQueue.GetForCurrentThread();
        }


        /// <summary>
        /// The view model is shared, so one link dialog is open at a time: CreatePublicLink sends no
        /// second request while one is open.
        /// </summary>
        private async Task ShowPublicLinkDialog(string domain,VirtualFileDto virtualFile, CompanyDto companySettings, bool createPublicLinkInClipboard)
        {
            PublicLinkView dialog = null;

            // The window is created inside the queued callback because WinUI windows must be built
            // on the UI thread. The shared view model is filled before Activate so the view reads
            // the new values. The method returns before the callback runs.
            _dispatcherQueue.TryEnqueue(() =>
                                        {
                                            dialog = new PublicLinkView();

                                            PublicLinkViewModel.VirtualFile = virtualFile;

                                            PublicLinkViewModel.Domain = domain;
                                            PublicLinkViewModel.CompanySettings = companySettings;
                                            PublicLinkViewModel.CreatePublicLinkInClipboard = createPublicLinkInClipboard;
                                            dialog.Activate();
                                        });
        }
        /// <summary>
        /// A second open request for a path that already has a window does nothing, not even
        /// updating the view model. FileConflictViewModel is a single instance, so it holds the
        /// values of the most recently opened window.
        /// </summary>
        private async Task OpenFileConflictDialog(string fullPath, string relativePath, string virtualFileName, string userName)
        {
            _dispatcherQueue.TryEnqueue(() =>
            {

                if (!_fileConflictDialogs.ContainsKey(fullPath))
                {
                    var view = new FileConflictView();
                    _fileConflictDialogs[fullPath] = view; // Add the dialog to the dictionary

                    FileConflictViewModel.VirtalFileName = virtualFileName;
                    FileConflictViewModel.Username = userName;
                    FileConflictViewModel.RelativePath = relativePath;
                    view.Activate();

                    // Attach an event handler for when the dialog is closed to remove it from the dictionary
                    view.Closed += (s, e) =>
                    {
                        // Removal is queued so the dictionary is still changed only from the
                        // dispatcher thread.
                        _dispatcherQueue.TryEnqueue(() =>
                        {
                            _fileConflictDialogs.Remove(fullPath);

                        });
                    };
                }
            });
        }
        private async Task CloseConflictFileDialog(string fullPath)
        {
            _dispatcherQueue.TryEnqueue(() =>
            {
                // Close raises Closed, whose handler queues another Remove; that later call finds
                // no key and changes nothing.
                if (_fileConflictDialogs.TryGetValue(fullPath, out var dialog))
                {
                    dialog.Close();
                    _fileConflictDialogs.Remove(fullPath);
                }
            });
        }


        private void InitializeSubscribeEvents()
        {
            _eventAggregator.GetEvent<ActiveTabChangedEvent>().Subscribe(OnActiveTabChanged);
            _eventAggregator.GetEvent<LeftSideViewChangedEvent>().Subscribe(OnLeftViewChanged);
        }

        /// <summary>
        /// Tab names are label keys; any unrecognised name sets the right panel to null, leaving it
        /// empty.
        /// </summary>
        private void OnActiveTabChanged(TabItem tab)
        {
            
            switch (tab.Name)
            {
                case "l_ShareView":
                    ActiveRightViewModel = ShareListViewModel;
                    break;
                case "l_SessionLog":
                    ActiveRightViewModel = SessionLogViewModel;
                    break;
                case "l_SettingsHeader":
                    ActiveRightViewModel = SettingsViewModel;
                    break;
                case "l_FailedFiles":
                    ActiveRightViewModel = FailedFilesViewModel;
                    break;
                default:
                    ActiveRightViewModel = null;
                    break;
            }
        }

        /// <summary>
        /// Any value other than Storage or About falls back to the storage panel.
        /// </summary>
        private void OnLeftViewChanged(LeftSideView view)
        {
            switch (view)
            {
                case LeftSideView.Storage:
                    ActiveLeftViewModel = StorageViewModel;
                    break;
                case LeftSideView.About:
                    ActiveLeftViewModel = AboutViewModel;
                    break;
                default:
                    ActiveLeftViewModel = StorageViewModel;
                    break;
            }
        }

    }
}
