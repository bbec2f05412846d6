/*
 * Keeps a name-sorted, observable list of shares with their disk usage for the UI, filled from the
 * storage usage service and kept current by notifications. The constructor starts the initial load
 * and subscribes to three events: per-share changes (add, remove, rename or size update), a
 * blocked-account signal, and a full resync. Size updates go through a debouncer unless flagged to
 * skip it. They are applied in the storage usage service first, and the returned DTO is then
 * written into the list, with the parent share updated as well. Many list edits are queued on the
 * dispatcher captured at construction, and Shares is then reassigned to notify bindings.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Dispatching;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Enums.Shares;
using IxreVex.Client.Common.Helpers;
using IxreVex.Client.Common.Models;
using IxreVex.Client.Common.Models.DTOs.Shares;
using IxreVex.Client.Common.Models.DTOs.Skinning;
using IxreVex.Client.Common.Services;
using IxreVex.Client.Core.Controls.Commands.Folder;
using IxreVex.Client.Core.Controls.Commands.Shares;
using IxreVex.Client.Core.Controls.Queries.DriveName;
using IxreVex.Client.Core.Controls.Queries.Shares;
using IxreVex.Client.Core.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.WinUI.Extensions;
using IxreVex.Client.WinUI.Interfaces;
using IxreVex.Client.WinUI.ViewModels.Bases;
using System.Collections.ObjectModel;
using Path = System.IO.Path;

namespace IxreVex.Client.WinUI.ViewModels.RightOrientedElements
{
    public class ShareListViewModel : PageViewModel
    {
        private readonly IMediator _mediator;
        private readonly ILogger<ShareListViewModel> _logger;
        /// <summary>
        /// Captured from the constructing thread; GetForCurrentThread returns null on a thread
        /// without a dispatcher queue, so every TryEnqueue below depends on construction happening
        /// on a UI thread.
        /// </summary>
        private DispatcherQueue _dispatcherQueue;

        private readonly INotificationHandlerService _notificationHandlerService;
        private readonly IConfigService _configService;
        protected static SkinningConfigDto SkinningConfig;

        /// <summary>
        /// After each queued edit, callers assign _shares back to this property.
        /// </summary>
        public ObservableCollection<ShareViewModelDto> Shares
        {
            get => _shares;
            set => SetProperty(ref _shares, value);
        }

        private ObservableCollection<ShareViewModelDto> _shares = new();

        /// <summary>
        /// The default is overwritten in the constructor by the skinning config colour and becomes
        /// HexColor for shares added at runtime.
        /// </summary>
        private string ShareColor = "#FA6F14";

        private readonly Debouncer _debouncer;
        /// <summary>
        /// Passed to TimeSpan.FromSeconds, so the debouncer is built with a one-second span.
        /// </summary>
        private const int ShareListDebounceTimer = 1;  // Debounce time in seconds
        private readonly IStorageUsageService _storageUsageService;

        public ShareListViewModel(IMediator mediator, ILogger<ShareListViewModel> logger, INotificationHandlerService notificationHandlerService,
            IConfigService configService, IStorageUsageService storageUsageService)
        {
            var userConfig = SkinningService.LoadConfig();
            ShareColor = userConfig.Color;

            _mediator = mediator;
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _notificationHandlerService = notificationHandlerService;
            _configService = configService;
            _debouncer = new Debouncer(TimeSpan.FromSeconds(ShareListDebounceTimer));
            _dispatcherQueue = DispatcherQueue.GetForCurrentThread();
            _storageUsageService = storageUsageService;
            // Starts filling the list from the storage usage service; the event handlers are
            // attached right after this call returns.
            InitializeShares();
            // Add, Remove and Rename change membership or names; any other action is treated as a
            // size change and passes the debounce flag and both sizes to UpdateShare.
            _notificationHandlerService.ShareDiskUsageUpdatedNotificationReceived += (object? sender, (string ShareId, long FileSize, ShareActionType Action, string NewName, bool IgnoreDebounce, long SizeOnDisk, bool isNeedRecalulation)
                options) =>
            {
                if (options.Action == ShareActionType.Add || options.Action == ShareActionType.Remove || options.Action == ShareActionType.Rename)
                {
                    AddOrRemoveShare(options.ShareId, options.Action, options.NewName);
                }
                else
                {
                    UpdateShare(options.ShareId, options.IgnoreDebounce, options.FileSize, options.SizeOnDisk, options.isNeedRecalulation);
                }
            };

            // The user message is ignored; every blocked notification logs out with the Blocked
            // state, run on the dispatcher thread.
            _notificationHandlerService.BlockedNotificationReceived += (object? sender, (string UserMessage, AuthenticationState State) options) =>
            {
                _dispatcherQueue.TryEnqueue(() =>
                {
                    Logout(AuthenticationState.Blocked, true);
                });
            };
            // A full sync replaces the whole list rather than patching single entries.
            _notificationHandlerService.SharesSyncedNotificationReceived += async (object? sender, EventArgs _) =>
            {
                await ReloadSharesAsync();
            };
        }

        /// <summary>
        /// Re-reads local shares and their disk usages and refreshes the share list in the UI.
        /// </summary>
        private async Task ReloadSharesAsync()
        {
            // InitialStorageUsage repopulates SharesWithDiskUsages, which is then sorted by name
            // before anything is queued. The UI thread only clears and refills the existing
            // collection instance, so bindings to it stay attached. Failures are logged and not
            // rethrown.
            try
            {
                await _storageUsageService.InitialStorageUsage();

                var fresh = _storageUsageService.SharesWithDiskUsages.OrderBy(x => x.Name).ToList();
                _dispatcherQueue.TryEnqueue(() =>
                {
                    _shares.Clear();

                    foreach (var item in fresh)
                        _shares.Add(item);
                    Shares = _shares;
                });
            }
            catch (Exception ex)
            {
                _logger.LogError($"Failed to reload share list after shares synced. Message: {ex.Message}");
            }
        }

        /// <summary>
        /// The share folder is the drive root from GetDrivePathQuery joined with the share name by
        /// Path.Combine; a root of "X:\" and a share "Team" give "X:\Team", which OpenFolderCommand
        /// then opens.
        /// </summary>
        public async Task OnShareItemClicked(ShareViewModelDto clickedShare)
        {
            _logger.LogInformation($"Double click on share");
            var drivePath = await _mediator.Send(new GetDrivePathQuery());
            var sharePath = Path.Combine(drivePath, clickedShare.Name);
            await _mediator.Send(new OpenFolderCommand { FolderPath = sharePath });

            _logger.LogInformation($"Open share path: {sharePath}");
        }

        private async Task InitializeShares()
        {
            _logger.LogInformation($"Initialize shares...");
            // _shares is created at its declaration, so this branch runs only if Shares was set to
            // null earlier.
            if (Shares == null)
            {
                Shares = [];
            }

            _logger.LogInformation("Get local shares query");
            await _storageUsageService.InitialStorageUsage();

            var sharesWithUsages = _storageUsageService.SharesWithDiskUsages;

            // Entries are sorted by name with the default string comparer, the same order that
            // ReloadSharesAsync and the Add branch of AddOrRemoveShare keep.
            _shares.AddRange(sharesWithUsages.ToList().OrderBy(x => x.Name));
        }

        /// <summary>
        /// With ignoreDebounce set, the update runs at once on the calling thread. Otherwise the
        /// arguments are packed into one UpdateShareArgs object and handed to _debouncer.
        /// </summary>
        private void UpdateShare(string shareId, bool ignoreDebounce, long fileSize, long sizeOnDisk, bool isNeedRecalulation)
        {
            try
            {
                var state = new UpdateShareArgs(shareId, fileSize, sizeOnDisk, isNeedRecalulation);
                if (ignoreDebounce)
                {
                    ExecuteUpdateShare(state);
                    return;
                }
                _debouncer.Debounce(ExecuteUpdateShare, state);
            }
            catch (Exception exception)
            {
                _logger.LogError("Error updating share list", exception.Message);
            }
        }

        /// <summary>
        /// Takes object? so that it fits the debouncer callback. It ignores any state that is not
        /// UpdateShareArgs and any empty share id.
        /// </summary>
        private void ExecuteUpdateShare(object? state)
        {
            try
            {
                if (state is not UpdateShareArgs args)
                {
                    return;
                }

                var (shareId, fileSize, sizeOnDisk, isNeedRecalulation) = args;

                if (string.IsNullOrEmpty(shareId))
                {
                    return;
                }

                _logger.LogInformation($"Update share {shareId}", shareId);

                // ApplyChanges returns the share's updated DTO, or null. The DTO is located in the
                // list by IndexOf, and a share that is not in the list is skipped.
                var updatedShare = _storageUsageService.ApplyChanges(shareId, fileSize, sizeOnDisk, isNeedRecalulation);

                if (updatedShare is not null)
                {
                    var indexInList = Shares.IndexOf(updatedShare);
                    if (indexInList != -1)
                    {

                        // The slot is written on the calling thread; only the property
                        // reassignment is queued.
                        _shares[indexInList] = updatedShare;

                        _dispatcherQueue.TryEnqueue(() =>
                        {
                            try
                            {
                                Shares = _shares;
                            }
                            catch (Exception ex)
                            {
                                _logger.LogError($"Failed to update share info in TryEnqueue. Message {ex.Message}.", ex);
                            }
                        });
                    }

                    // When the share has a parent, the same fileSize and sizeOnDisk are applied to
                    // the parent, and its row is refreshed the same way.
                    if (!string.IsNullOrEmpty(updatedShare.ParentShareId))
                    {
                        var updatedParentShare = _storageUsageService.ApplyChanges(updatedShare.ParentShareId, fileSize,sizeOnDisk, isNeedRecalulation);
                        if (updatedParentShare is not null)
                        {
                            var parentIndexInList = Shares.IndexOf(updatedParentShare);
                            if (parentIndexInList != -1)
                            {
                                _shares[parentIndexInList] = updatedParentShare;

                                _dispatcherQueue.TryEnqueue(() =>
                                {
                                    try
                                    {
                                        Shares = _shares;
                                    }
                                    catch (Exception ex)
                                    {
                                        _logger.LogError($"Failed to update parent share info in TryEnqueue. Message {ex.Message}.", ex);
                                    }
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"Failed to update share info. Message {ex.Message}.", ex);
            }
        }

        /// <summary>
        /// For Add, the share is fetched by id and its folder under LocalRootFolder is measured on
        /// disk.
        /// </summary>
        private async Task AddOrRemoveShare(string shareId, ShareActionType action, string newName)
        {
            if (action == ShareActionType.Add)
            {
                var localShare = await _mediator.Send(new GetLocalShareByIdQuery { Id = shareId });

                var folderPath = Path.Combine(_configService.CloudDriveContext.LocalRootFolder, localShare.Name);
                long sizeOnDisk = FolderHelpers.GetFolderSizeOnDisk(folderPath);
                long fileSize = FolderHelpers.GetFolderSize(folderPath);

                // UsedSpacePercentage multiplies before dividing so integer division keeps
                // precision: sizeOnDisk 300 and fileSize 1200 give 30000 / 1200 = 25. A fileSize
                // of 0 yields 0 instead of dividing by zero. UsedForTotalSpace is true only for
                // shares with no parent.
                var newShare = new ShareViewModelDto
                {
                    Id = localShare.Id,
                    Name = localShare.Name,
                    CompanyName = localShare.Company.Name,
                    UsedSpacePercentage = fileSize != 0 ? (int)(sizeOnDisk * 100 / fileSize) : 0,
                    TotalSpaceInBytes = fileSize,
                    UsedSpaceInBytes = sizeOnDisk,
                    HexColor = ShareColor,
                    ParentShareId = localShare.ParentShareId,
                    ParentShareWithNoAccessId = localShare.ParentShareWithNoAccessId,
                    UsedForTotalSpace = localShare.ParentShareId == null
                };

                // The share is registered with the storage service even when its id is already
                // listed; only the list insert is skipped on a duplicate id.
                _storageUsageService.AddShare(newShare);
                if (!_shares.Any(x => x.Id == newShare.Id))
                {
                    // The insert position comes from a sorted copy, so the list stays ordered by
                    // name: with [Alpha, Delta] and new share Beta, the index is 1.
                    var orderedShares = new ObservableCollection<ShareViewModelDto>(_shares.Concat([newShare]).OrderBy(x => x.Name));
                    var index = orderedShares.IndexOf(newShare);
                    _dispatcherQueue.TryEnqueue(() =>
                    {
                        _shares.Insert(index, newShare);
                        Shares = _shares;
                    });
                }
            }
            else if (action == ShareActionType.Remove)
            {
                // An id that is not in the list does nothing, and the storage service is not
                // touched either.
                var share = _shares.FirstOrDefault(p => p.Id == shareId);
                if (share is not null)
                {
                    _storageUsageService.RemoveShare(share);
                    _dispatcherQueue.TryEnqueue(() =>
                    {
                        _shares.Remove(share);
                        Shares = _shares;
                    });
                }
            }
            else if (action == ShareActionType.Rename)
            {
                // The name is changed on the item at once, while the slot reassignment is queued.
                // The list is not re-sorted after a rename, and an empty new name is ignored.
                var s = _shares.FirstOrDefault(s => s.Id == shareId);
                if (s is not null && !string.IsNullOrEmpty(newName))
                {
                    var index = _shares.IndexOf(s);
                    s.Name = newName;
                    _dispatcherQueue.TryEnqueue(() =>
                    {
                        _shares[index] = s;
                        Shares = _shares;
                    });
                }
            }
        }

        /// <summary>
        /// True when the name contains any of the nine characters that Windows forbids in file
        /// names.
        /// </summary>
        private static bool ContainsInvalidChars(string name) => new List<char> { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }.Any(c => name.Contains(c));

        /// <summary>
        /// Validation uses the trimmed texts. An empty name, an unchanged name, "." or a name with
        /// a forbidden character resets NewShareName to the current name and leaves rename mode
        /// without sending a command. The command is sent share.NewShareName as entered.
        /// </summary>
        public async void UpdateLocalShareName(ShareViewModelDto share)
        {
            var invalidNames = new List<string> { "." };
            var shareNewName = share.NewShareName.Trim();
            var shareName = share.Name.Trim();
            if (shareNewName.Length == 0 || shareNewName == shareName || invalidNames.Contains(shareNewName) || ContainsInvalidChars(shareNewName))
            {
                share.NewShareName = share.Name;
                HandleChangedName(share);
                return;
            }

            await _mediator.Send(new UpdateLocalShareNameCommand { ShareId = share.Id, ShareName = share.NewShareName, OldShareName = share.Name });
            HandleChangedName(share);
        }

        /// <summary>
        /// Leaves rename mode and copies NewShareName into Name on the list item matched by id.
        /// Reassigning the same item to its slot makes ObservableCollection raise a Replace change,
        /// so the row redraws.
        /// </summary>
        void HandleChangedName(ShareViewModelDto share)
        {
            var shareInList = _shares.FirstOrDefault(s => s.Id == share.Id);
            if (shareInList is not null)
            {
                var index = _shares.IndexOf(shareInList);
                shareInList.IsRename = false;
                shareInList.Name = share.NewShareName;
                _dispatcherQueue.TryEnqueue(() =>
                {
                    _shares[index] = shareInList;
                    Shares = _shares;
                });
            }
        }
        public void OnOpenCloseRenameClicked(ShareViewModelDto share, bool open = false)
        {
            var shareInList = _shares.FirstOrDefault(s => s.Id == share.Id);
            if (shareInList is not null)
            {
                if (open)
                {
                    // Seeds the edit box with the current name each time rename mode opens.
                    shareInList.NewShareName = shareInList.Name;
                }
                // Only one row may be in rename mode at a time. Opening one closes any other that
                // is open. Closing (open false) touches only this row.
                var renaming = open ? _shares.ToList().FirstOrDefault(s => s.IsRename) : null;
                // Stays -1 unless another row was in rename mode. If this same row was already
                // open, its flag is cleared and then set back to true below.
                var renamingIndex = -1;
                if (renaming is not null && open)
                {
                    renamingIndex = _shares.IndexOf(renaming);
                    renaming.IsRename = false;
                }
                var index = _shares.IndexOf(shareInList);
                shareInList.IsRename = open;
                _dispatcherQueue.TryEnqueue(() =>
                {
                    _shares[index] = shareInList;
                    if (renamingIndex != -1 && renaming is not null)
                    {
                        _shares[renamingIndex] = renaming;
                    }
                    Shares = _shares;
                });
            }
        }
        /// <summary>
        /// Swaps in a new empty collection on the dispatcher thread; the storage usage service's
        /// share data is left as it is.
        /// </summary>
        public void ResetShares()
        {
            var emptyShares = new ObservableCollection<ShareViewModelDto>();

            _dispatcherQueue.TryEnqueue(() =>
            {
                Shares = emptyShares;
            });
        }

        /// <summary>
        /// A positional record, so ExecuteUpdateShare can deconstruct it. It carries one update
        /// through the debouncer as a single state object.
        /// </summary>
        private record UpdateShareArgs(string ShareId, long FileSize, long SizeOnDisk, bool IsNeedRecalulation);
    }
}
