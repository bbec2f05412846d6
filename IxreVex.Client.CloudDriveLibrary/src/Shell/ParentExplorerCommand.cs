/*
 * Supplies the product's entry in the Explorer context menu: a COM command whose subcommands
 * depend on the single selected item. The shell calls GetState first. Through the external
 * delegates, it looks up the item's lock state, its share and company association and its virtual
 * file record, and stores them in instance fields. For a folder directly under an "s" folder, it
 * also looks up the share. EnumSubCommands then rebuilds the subcommand lists from those fields
 * while online and returns the share, folder or file list. Each subcommand runs one of the public
 * methods, which pass a path relative to the local root to the delegates or enqueue a download.
 */
using Microsoft.Extensions.DependencyInjection;
using IxreVex.Client.CloudDriveLibrary.Extensions;
using IxreVex.Client.CloudDriveLibrary.Helpers;
using IxreVex.Client.CloudDriveLibrary.Interfaces;
using IxreVex.Client.CloudDriveLibrary.Models;
using IxreVex.Client.CloudDriveLibrary.Services;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Enums.Shares;
using IxreVex.Client.Common.Helpers;
using IxreVex.Client.Common.Interfaces;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Data.Entities;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Vanara.PInvoke;
using static Vanara.PInvoke.Kernel32;
using static Vanara.PInvoke.Shell32;

namespace IxreVex.Client.CloudDriveLibrary.Shell
{
    /// <summary>
    /// The fixed GUID is the COM class identity used to create this command.
    /// </summary>
    [ComVisible(true), Guid("4ed0aa40-3aa9-4cfa-9149-4708ec157488")]
    public class ParentExplorerCommand : IExplorerCommand
    {
        private object _site;
        /// <summary>
        /// Set by GetState for the current selection and read by EnumSubCommands and
        /// SetExplorerCommands; these fields persist between calls on the same instance.
        /// </summary>
        private bool _isFolder = false;
        private bool _isShare = false;
        /// <summary>
        /// True when the share association is not its default value; it gates the lock and public
        /// link commands.
        /// </summary>
        private bool _showAdditionalShellCommands = false;

        private ShareAssociationType _shareAssociationType;
        private AssociationType _companyAssociationType;

        private Share _share;
        private VirtualFile _virtualFile;
        /// <summary>
        /// Chooses between the Unlock and Lock file command.
        /// </summary>
        private bool _isVfLocked;

        /// <summary>
        /// Start empty so EnumSubCommands can return a list even if no build has run yet, e.g. when
        /// offline from the first call.
        /// </summary>
        private IExplorerCommand[] subCommandsFile = [];
        private IExplorerCommand[] subCommandsFolder = [];
        private IExplorerCommand[] subCommandsShare = [];

        private readonly IExternalDelegatesService _externalDelegatesService;
        private readonly IConfigService _configService;
        private readonly ILanguageLabelService _languageLabelService;
        private readonly IDownloadQueueService _downloadQueueService;
        private readonly IInternetConnectionMonitorService _internetConnectionMonitorService;
        private readonly MediatR.IMediator _mediator;

        public ParentExplorerCommand(
            IExternalDelegatesService externalDelegatesService,
            IConfigService configService,
            ILanguageLabelService languageLabelService,
            IDownloadQueueService downloadQueueService,
            IInternetConnectionMonitorService internetConnectionMonitorService,
            MediatR.IMediator mediator)
        {
            // The first four services are required and throw ArgumentNullException when null; the
            // connection monitor and mediator are stored as given.
            _externalDelegatesService = externalDelegatesService ?? throw new ArgumentNullException(nameof(externalDelegatesService));
            _configService = configService ?? throw new ArgumentNullException(nameof(configService));
            _languageLabelService = languageLabelService ?? throw new ArgumentNullException(nameof(languageLabelService));
            _downloadQueueService = downloadQueueService ?? throw new ArgumentNullException(nameof(downloadQueueService));
            _internetConnectionMonitorService = internetConnectionMonitorService;
            _mediator = mediator;
        }

        public async Task CreatePublicLink(string fullPath, bool createPublicLinkInClipboard)
        {
            // The delegate gets the path relative to the local root, not the full path.
            string relativePath = PathHelper.GetRelativePath(_configService.CloudDriveContext, fullPath);

            // The flag is set before the delegate runs so that SetExplorerCommands leaves out the
            // link commands while the link page is open. It is cleared here only when the delegate
            // returns false. A menu built before the page opened (or kept while offline) still
            // offers the commands, so a click there is ignored: the one page keeps its file.
            if (PublicLinksHelper.IsOpenPublicLinkViewPage)
            {
                return;
            }
            PublicLinksHelper.IsOpenPublicLinkViewPage = true;

            bool result = await _externalDelegatesService.ExternalDelegates.OnCreatePublicLinkDelegate.Invoke(relativePath, createPublicLinkInClipboard);
            if (!result)
            {
                PublicLinksHelper.IsOpenPublicLinkViewPage = false;
            }

            return;
        }

        public async Task LockOrUnlockFile(string fullPath)
        {
            string relativePath = PathHelper.GetRelativePath(_configService.CloudDriveContext, fullPath);
            // Unlike the other delegates, this one receives both the relative and the full path.
            await _externalDelegatesService.ExternalDelegates.OnLockOrUnlockFileDelegate.Invoke(relativePath, fullPath);
        }

        public async Task EnqueueDownload(string fullPath)
        {
            // GetAttributes throws for a missing path. A folder reports the count of all files at
            // any depth: a folder with 2 files and a subfolder holding 3 reports 5. A file reports
            // 1.
            if ((File.GetAttributes(fullPath) & FileAttributes.Directory) == FileAttributes.Directory)
            {
                int totalNumberOfFiles = GetTotalNumberFiles(fullPath);
                await _externalDelegatesService.ExternalDelegates.OnDownloadCountDelegate.Invoke(fullPath, totalNumberOfFiles);
            }
            else
            {
                await _externalDelegatesService.ExternalDelegates.OnDownloadCountDelegate.Invoke(fullPath, 1);
            }

            // The download is queued only after the count delegate has completed.
            _downloadQueueService.EnqueueTask(new QueueTask { Type = OperationType.Download, FullPath = fullPath });

            return;
        }

        public async Task StartStopShareSync(string fullPath)
        {
            // The local flag flips before the delegate is called, so the label built next time
            // shows the new state whatever the delegate returns.
            _share.SyncStarted = !_share.SyncStarted;
            string relativePath = PathHelper.GetRelativePath(_configService.CloudDriveContext, fullPath);

            bool result = await _externalDelegatesService.ExternalDelegates.OnShareStartSyncDelegate.Invoke(relativePath);
            // Files are fetched only when sync has just been turned on and the delegate reports
            // success.
            if (_share.SyncStarted && result)
            {
                EnqueueDownload(fullPath);
            }

            return;
        }

        public async Task StartStopVirtualFileSync(string fullPath)
        {

            _virtualFile.SyncStarted = !_virtualFile.SyncStarted;
            string relativePath = PathHelper.GetRelativePath(_configService.CloudDriveContext, fullPath);

            bool result = await _externalDelegatesService.ExternalDelegates.OnVirtualFileStartSyncDelegate.Invoke(relativePath);
            if (_virtualFile.SyncStarted && result)
            {
                EnqueueDownload(fullPath);
            }

            return;
        }

        public HRESULT GetTitle(IShellItemArray psiItemArray, out string ppszName)
        {
            // The menu title is the product name from the skinning configuration.
            ppszName = Common.Services.SkinningService.LoadConfig().ProductName;
            return Vanara.PInvoke.HRESULT.S_OK;
        }

        public HRESULT GetIcon(IShellItemArray psiItemArray, out string ppszIcon)
        {
            string folderLocation = Windows.ApplicationModel.Package.Current.InstalledLocation.Path;
            ppszIcon = Common.Services.SkinningService.GetImagePath("Icon.ico"); ;
            return Vanara.PInvoke.HRESULT.S_OK;
        }

        public HRESULT GetToolTip(IShellItemArray psiItemArray, out string ppszInfotip)
        {
            ppszInfotip = "test tooltip";
            return Vanara.PInvoke.HRESULT.S_OK;
        }

        public HRESULT GetCanonicalName(out Guid pguidCommandName)
        {
            pguidCommandName = Guid.Empty;
            // E_NOTIMPL tells the shell this command has no canonical name.
            return HRESULT.E_NOTIMPL;
        }

        public HRESULT GetState(IShellItemArray psiItemArray, bool fOkToBeSlow, out EXPCMDSTATE pCmdState)
        {
            pCmdState = EXPCMDSTATE.ECS_ENABLED;

            // The command is hidden unless exactly one item is selected.
            if (psiItemArray == null || psiItemArray.GetCount() == 0 || psiItemArray.GetCount() >= 2) // if we selected more than 1 file or 0 file we return early
            {
                pCmdState = EXPCMDSTATE.ECS_HIDDEN;
                return Vanara.PInvoke.HRESULT.S_OK;
            }

            if (psiItemArray != null && psiItemArray.GetCount() == 1)
            {
                IShellItem item = psiItemArray.GetItemAt(0);
                if (item != null)
                {
                    // Only the folder attribute is requested.
                    SFGAO att = item.GetAttributes(SFGAO.SFGAO_FOLDER);

                    string path = item.GetDisplayName(SIGDN.SIGDN_FILESYSPATH);
                    if (!string.IsNullOrEmpty(path))
                    {
                        // Each async lookup runs on the thread pool while this call blocks on it,
                        // so the fields are set before GetState returns and EnumSubCommands can
                        // read them.
                        Task.Run(() => GetHasUserWriteRights(path)).GetAwaiter().GetResult();
                        Task.Run(() => GetVirtualFile(path)).GetAwaiter().GetResult();

                        // Reset for every item; only a root share sets it again below.
                        _isShare = false;
                        if (att.HasFlag(SFGAO.SFGAO_FOLDER))
                        {
                            _isFolder = true;
                            // check if folder is a share
                            if (IsRootShare(path))
                            {
                                // Reached only for a folder whose parent is named "s"; with
                                // _isShare set, EnumSubCommands returns the share list.
                                Task.Run(() => GetShare(path)).GetAwaiter().GetResult();
                                _isShare = true;
                                return Vanara.PInvoke.HRESULT.S_OK;
                            }
                        }
                        else
                        {
                            _isFolder = false;
                            return Vanara.PInvoke.HRESULT.S_OK;
                        }
                    }
                }
            }
            return Vanara.PInvoke.HRESULT.S_OK;
        }

        public HRESULT Invoke(IShellItemArray psiItemArray, System.Runtime.InteropServices.ComTypes.IBindCtx pbc)
        {
            return Vanara.PInvoke.HRESULT.S_OK;
        }

        public HRESULT GetFlags(out EXPCMDFLAGS pFlags)
        {
            // Tells the shell this command opens a submenu filled by EnumSubCommands.
            pFlags = EXPCMDFLAGS.ECF_HASSUBCOMMANDS;
            return Vanara.PInvoke.HRESULT.S_OK;
        }

        public HRESULT EnumSubCommands(out IEnumExplorerCommand ppEnum)
        {
            // Offline, the lists from the last connected build are reused, so their labels and
            // commands come from that earlier state.
            if (_internetConnectionMonitorService.IsConnected)
            {
                SetExplorerCommands();
            }
            // A root share gets only the share list, not the folder commands.
            if (_isShare)
            {
                ppEnum = new ExplorerCommandEnumerator(subCommandsShare);
            }
            else if (_isFolder)
            {
                ppEnum = new ExplorerCommandEnumerator(subCommandsFolder);
            }
            else
            {
                ppEnum = new ExplorerCommandEnumerator(subCommandsFile);
            }
            return Vanara.PInvoke.HRESULT.S_OK;
        }

        #region Private Methods
        private bool IsRootShare(string fullPath)
        {
            DirectoryInfo dir = new DirectoryInfo(fullPath);
            DirectoryInfo parentDir = dir.Parent;

            // Compares only the parent's name, case-insensitively: C:\Drive\s\Team gives true,
            // C:\Drive\s\Team\Docs gives false.
            return parentDir != null && parentDir.Name.Equals("s", StringComparison.OrdinalIgnoreCase);
        }

        private static string GetShareName(string fullPath)
        {
            // E.g. C:\Drive\s\Team\doc.txt gives "Team". Array.IndexOf matches ordinally, so only
            // a lowercase "s" segment counts, and the first one wins. The result is empty when
            // there is no such segment or it is the last one.
            string targetSegment = "s";
            string[] segments = fullPath.Split(Path.DirectorySeparatorChar);
            int index = Array.IndexOf(segments, targetSegment);

            if (index != -1 && index < segments.Length - 1)
            {
                return segments[index + 1];
            }

            return string.Empty;
        }


        private async Task GetHasUserWriteRights(string fullPath)
        {
            // The association is looked up by share name, which is empty for a path with no "s"
            // segment before the item.
            string shareName = GetShareName(fullPath);
            string relativePath = PathHelper.GetRelativePath(_configService.CloudDriveContext, fullPath);

            _isVfLocked = await _externalDelegatesService.ExternalDelegates
                              .OnGetIsVirtualFileLockedDelegate.Invoke(relativePath);

            ShareAndCompanyAssociation association = await _externalDelegatesService.ExternalDelegates
                                  .OnGetShareAndCompanyAssociationDelegat.Invoke(shareName);

            _shareAssociationType = association.ShareAssociationType;
            _companyAssociationType = association.CompanyAssociationType;

            // default is the enum's zero value, so any nonzero share association turns on the lock
            // and link commands.
            _showAdditionalShellCommands = _shareAssociationType != default;
        }
        private async Task GetShare(string fullPath)
        {
            string shareName = GetShareName(fullPath);
            _share = await _externalDelegatesService.ExternalDelegates.OnGetShareDelegate.Invoke(shareName);
        }

        private async Task GetVirtualFile(string fullPath)
        {
            string relativePath = PathHelper.GetRelativePath(_configService.CloudDriveContext, fullPath);
            // The record is looked up by relative path; its IsFile and SyncStarted values drive
            // the folder sync command.
            _virtualFile = await _externalDelegatesService.ExternalDelegates.OnGetVirtualFileDelegate.Invoke(relativePath, "");
        }

        private void SetExplorerCommands()
        {
            string downloadCommandName;
            string downloadCommandDesc;

            // The share list is rebuilt only when a share has been loaded; otherwise the previous
            // array stays.
            if (_share is not null)
            {
                string toggleSyncName = _share.SyncStarted ? _languageLabelService.GetTranslation("l_Toggle_Syncronization_Off") : _languageLabelService.GetTranslation("l_Toggle_Syncronization_On");
                string toggleSyncDesc = "Start/Stop sync process";
                subCommandsShare =
                [
                    new DynamicExplorerCommand(toggleSyncName, toggleSyncDesc, () =>
                        Task.Run(() => StartStopShareSync(DynamicExplorerCommand.SelectedFilePath)))
                ];
            }

            downloadCommandName = _languageLabelService.GetTranslation("l_download");
            downloadCommandDesc = _languageLabelService.GetTranslation("l_Download_direcotory");
            // Every rebuild starts the folder and file lists from the download command alone, then
            // appends to them.
            subCommandsFolder =
            [
                new DynamicExplorerCommand(downloadCommandDesc, "Download the selected file", () =>
                    Task.Run(() => EnqueueDownload(DynamicExplorerCommand.SelectedFilePath))),
            ];

            // Only a virtual file record for a folder adds the sync toggle.
            if (_virtualFile is not null && !_virtualFile.IsFile)
            {
                string toggleSyncName = _virtualFile.SyncStarted ? _languageLabelService.GetTranslation("l_Toggle_Syncronization_Off") : _languageLabelService.GetTranslation("l_Toggle_Syncronization_On");
                string toggleSyncDesc = "Start/Stop sync process";

                subCommandsFolder = [.. subCommandsFolder,
                    new DynamicExplorerCommand(toggleSyncName, toggleSyncDesc, () =>
                        Task.Run(() => StartStopVirtualFileSync(DynamicExplorerCommand.SelectedFilePath)))];
            }

            subCommandsFile =
            [
                new DynamicExplorerCommand(downloadCommandName, "Download the selected file", () =>
                    Task.Run(() => EnqueueDownload(DynamicExplorerCommand.SelectedFilePath)))
            ];


            // Lock or unlock goes on the file list only; the folder list never gets it.
            if (_showAdditionalShellCommands)
            {
                string lockCommandName = _languageLabelService.GetTranslation("l_LockFile");
                string unlockCommandName = _languageLabelService.GetTranslation("l_UnlockFile");
                if (_isVfLocked)
                {
                    subCommandsFile = [.. subCommandsFile,
                        new DynamicExplorerCommand(unlockCommandName??"", "Unlock the selected file", () =>
                            LockOrUnlockFile(DynamicExplorerCommand.SelectedFilePath))
                    ];
                }
                else
                {
                    subCommandsFile = [.. subCommandsFile,
                        new DynamicExplorerCommand(lockCommandName??"", "Lock the selected file", () =>
                            LockOrUnlockFile(DynamicExplorerCommand.SelectedFilePath))
                    ];
                }

                // only want to put these commands on files and folders
                if (!PublicLinksHelper.IsOpenPublicLinkViewPage)
                {
                    // Checked at build time, so a menu built while the link page is open has no
                    // link commands until the page closes and the menu is rebuilt online.
                    string createLink = _languageLabelService.GetTranslation("l_createLink");
                    string createLinkInEmail = _languageLabelService.GetTranslation("l_createLinkMail");

                    subCommandsFolder = [.. subCommandsFolder,
                        new DynamicExplorerCommand(createLink, "Create link in clipboard", () =>
                          CreatePublicLink(DynamicExplorerCommand.SelectedFilePath, true)),

                        new DynamicExplorerCommand(createLinkInEmail, "Send link in Email", () =>
                          CreatePublicLink(DynamicExplorerCommand.SelectedFilePath, false))
                ];

                    subCommandsFile = [.. subCommandsFile,
                        new DynamicExplorerCommand(createLink, "Create link in clipboard", () =>
                         CreatePublicLink(DynamicExplorerCommand.SelectedFilePath, true)),

                        new DynamicExplorerCommand(createLinkInEmail, "Send link in Email", () =>
                         CreatePublicLink(DynamicExplorerCommand.SelectedFilePath, false))
                ];
                }
            }
        }


        private int GetTotalNumberFiles(string fullPath)
        {
            int count = 0;

            // Enumerates files in all subfolders lazily; folders themselves aren't counted, and an
            // empty tree gives 0.
            foreach (string file in Directory.EnumerateFiles(fullPath, "*", SearchOption.AllDirectories))
            {
                count++;
            }
            return count;
        }
        #endregion
    }
}
