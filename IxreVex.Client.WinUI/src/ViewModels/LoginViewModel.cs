/*
 * Runs the login page: the login command asks the mediator to authorize and checks whether the
 * device is blocked. On success it starts the cloud drive, stores the signed-in user and profile
 * picture, and records the user's companies. It then warns about blocked domains, syncs shares
 * twice around connecting to the hubs, and starts three background services. The bindable logo,
 * message, loading and cancel-button properties are updated at each stage so the view can follow.
 * A run that reaches the end hands its authentication state to the navigation service.
 */
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.ApiClient.Helpers;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Helpers;
using IxreVex.Client.Common.Interfaces;
using IxreVex.Client.Common.Models;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Common.Models.Toasts;
using IxreVex.Client.Common.Services;
using IxreVex.Client.Core.Controls.Commands.Authorization;
using IxreVex.Client.Core.Controls.Commands.CloudDrive;
using IxreVex.Client.Core.Controls.Commands.CommandRequests;
using IxreVex.Client.Core.Controls.Commands.Companies;
using IxreVex.Client.Core.Controls.Commands.Notification;
using IxreVex.Client.Core.Controls.Commands.SignalR;
using IxreVex.Client.Core.Controls.Commands.Sync;
using IxreVex.Client.Core.Controls.Commands.Users;
using IxreVex.Client.Core.Controls.Queries.Devices;
using IxreVex.Client.Core.Controls.Queries.Users;
using IxreVex.Client.WinUI.Interfaces;
using IxreVex.Client.WinUI.ViewModels.Bases;
using IxreVex.Client.WinUI.ViewModels.RightOrientedElements;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace IxreVex.Client.WinUI.ViewModels
{
    public class LoginViewModel : PageViewModel
    {
        /// <summary>
        /// Used only to drop the listed shares when a different user signs in on this machine.
        /// </summary>
        private readonly ShareListViewModel _shareListViewModel;
        private readonly IMediator _mediator;
        private readonly ILogger<LoginViewModel> _logger;
        private readonly ILanguageLabelService _languageLabelService;
        private readonly IExecuteCommandRequestSchedulerService _executeCommandRequestSchedulerService;
        private readonly ILocalScanningForUploadFilesAndFoldersBackgroundService _localScanningForUploadFilesAndFoldersBackgroundService;
        private readonly ICleanupSchedulerService _cleanupSchedulerService;
        /// <summary>
        /// Supplies the domains whose sign-in failed; after a successful login each one the user
        /// belongs to is reported as a warning.
        /// </summary>
        private readonly DomainBlocklist _domainBlocklist;

        /// <summary>
        /// AsyncRelayCommand passes Login a cancellation token, which CancelLogin cancels through
        /// Cancel().
        /// </summary>
        public IAsyncRelayCommand LoginCommand { get; }
        public IAsyncRelayCommand CancelLoginCommand { get; }

        /// <summary>
        /// Packaged default logo; the constructor swaps in a tenant logo when one exists on disk.
        /// </summary>
        private string _logoPath = "ms-appx:///Skinning/Logo.png";
        public string LogoPath
        {
            get => _logoPath;
            set
            {
                if (value == _logoPath)
                {
                    return;
                }
                _logoPath = value;
                OnPropertyChanged(nameof(LogoPath));
            }
        }

        /// <summary>
        /// Enabled when a login starts and disabled by CancelLogin, so the cancel button cannot be
        /// pressed twice for one run.
        /// </summary>
        private bool _canClickCancel = true;
        public bool CanClickCancel
        {
            get => _canClickCancel;
            set
            {
                if (value == _canClickCancel)
                {
                    return;
                }
                _canClickCancel = value;
                OnPropertyChanged(nameof(CanClickCancel));
            }
        }

        /// <summary>
        /// Visible only while a login is in progress; it is hidden once authentication succeeds, on
        /// cancel and at the end of Login.
        /// </summary>
        private bool _showCancel = false;
        public bool ShowCancel
        {
            get => _showCancel;
            set
            {
                if (value == _showCancel)
                {
                    return;
                }
                _showCancel = value;
                OnPropertyChanged(nameof(ShowCancel));
            }
        }
        /// <summary>
        /// Reset when the signed-in user differs from the user stored locally.
        /// </summary>
        private readonly MonitorViewModel _monitorViewModel;

        public LoginViewModel(IMediator mediator,
            INavigationService navigationService,
            ILogger<LoginViewModel> logger,
            ShareListViewModel shareListViewModel,
            IExecuteCommandRequestSchedulerService executeCommandRequestSchedulerService,
            ILocalScanningForUploadFilesAndFoldersBackgroundService localScanningForUploadFilesAndFoldersBackgroundService,
            ICleanupSchedulerService cleanupSchedulerService,
            DomainBlocklist domainBlocklist,
            ILanguageLabelService languageLabelService,
            MonitorViewModel monitorViewModel)
        {
            _shareListViewModel = shareListViewModel;
            _mediator = mediator;

            LoginCommand = new AsyncRelayCommand(Login);
            CancelLoginCommand = new AsyncRelayCommand(CancelLogin);
            _logger = logger;
            _executeCommandRequestSchedulerService = executeCommandRequestSchedulerService;
            _localScanningForUploadFilesAndFoldersBackgroundService = localScanningForUploadFilesAndFoldersBackgroundService;
            _cleanupSchedulerService = cleanupSchedulerService;
            _domainBlocklist = domainBlocklist;
            _languageLabelService = languageLabelService;

            var tenantPath = SkinningService.GetImagePath("Logo.png");
            LogoPath = System.IO.File.Exists(tenantPath) ? "file://" + tenantPath : "ms-appx:///Skinning/Logo.png";
            _monitorViewModel = monitorViewModel;
        }

        /// <summary>
        /// Cancels the running Login's token and puts the view back in its idle state. Only the
        /// authorization send receives the token, so cancellation takes effect there. The
        /// blocked-device branch also calls this method to reset the flags.
        /// </summary>
        public async Task CancelLogin()
        {
            LoginCommand.Cancel();
            LoginCommand.CanExecute(true);
            IsLoading = false;
            ShowCancel = false;
            CanClickCancel = false;
        }

        private async Task Login(CancellationToken cancellationToken)
        {
            // Progress and the cancel button are set up before the first await, so the view shows
            // them while authorization runs.
            IsLoading = true;
            _logger.LogInformation("Authentication started");
            Message = "l_authenticating";
            CanClickCancel = true;
            ShowCancel = true;

            // The only step given the cancellation token.
            var authState = await _mediator.Send(new InitiateAuthorizationCommand(), cancellationToken);

            // The device check runs whatever authState is. A failing query is handled like a
            // blocked device: an error is shown, Logout(Failed) runs and the method returns
            // without reaching navigation.
            try
            {
                if (await _mediator.Send(new GetIsDeviceBlockedQuery()))
                {
                    await CancelLogin();
                    await _mediator.Send(new ShowNotificationCommand() { Notification = new Error("Login_Header", "Error", "l_BlockedDevices") });
                    Logout(AuthenticationState.Failed);
                    return;
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e.Message, e);
                await _mediator.Send(new ShowNotificationCommand() { Notification = new Error("Login_Header", "Error", "l_BlockedDevices") });
                Logout(AuthenticationState.Failed);
                return;
            }

            // Only Authenticated continues into setup; any other state shows a not-logged-in error
            // and falls through to the common ending below.
            if (authState == AuthenticationState.Authenticated)
            {
                ShowCancel = false;
                await _mediator.Send(new ShowNotificationCommand() { Notification = new Success("Login_Header", "l_Success") });

                // The cloud drive must start before the user is read and shares are synced; if it
                // reports false, setup is skipped but the authenticated state is still passed to
                // navigation.
                var cloudDriveStarted = await _mediator.Send(new StartCloudDriveCommand());
                Message = "l_InitSync";
                if (cloudDriveStarted)
                {
                    var user = await _mediator.Send(new GetUserQuery());

                    // Without a user, navigation is told Failed and the method returns early.
                    if (user == null)
                    {
                        _navigationService.HandleLoginResult(AuthenticationState.Failed);
                        return;
                    }

                    var currentLocalUser = await _mediator.Send(new GetLocalUserQuery());

                    // Local data is wiped only when a stored user with a non-null email differs
                    // from the signed-in one. For example, local a@x and remote b@x wipes it; no
                    // local user, or a local user without email, keeps it.
                    if (user.Email != currentLocalUser?.Email && currentLocalUser?.Email != null)
                    {
                        _logger.LogInformation("User in local db is different from logged in user. Clearing db and syncroot");

                        // The shares, database, sync root and monitor tab are cleared before the
                        // new user is saved below.
                        _shareListViewModel.ResetShares();
                        await _mediator.Send(new ClearDbAndSyncRootCommand());
                        await _monitorViewModel.ResetMonitorTab();
                    }

                    // An empty picture deletes any stale file at the profile path so the previous
                    // picture is not shown; otherwise the base64 data is written there.
                    var path = FilePaths.GetProfilePicturePath();
                    await _mediator.Send(new SaveLocalUserCommand() { CurrentUser = user });
                    if (String.IsNullOrEmpty(user.ProfilePicture))
                    {
                        if (System.IO.File.Exists(path)) System.IO.File.Delete(path);
                    }
                    else
                    {
                        await _mediator.Send(new SaveImageToLocalFilesSystemCommand() { ImagePath = path, Base64String = user.ProfilePicture });
                    }

                    // get user companies
                    var domains = user.Domains;
                    var companies = await _mediator.Send(new GetUserCompaniesQuery() { Domains = domains.ToList(), UserId = user.Id });

                    // Companies are stored locally only when the query returns at least one.
                    if (companies != null && companies.Count() > 0)
                    {
                        await _mediator.Send(new AddCompaniesLocalCommand() { Companies = companies.ToList() });
                    }

                    // Show failed domains
                    var blockedDomains = _domainBlocklist.GetBlockedDomains();
                    // A null blocklist counts as empty.
                    if (blockedDomains?.Any() ?? false)
                    {
                        foreach (var blockedDomain in domains.Where(d => blockedDomains.Contains(d.Domain)))
                        {
                            // The translated label's placeholder receives the domain name, giving
                            // one logged and shown warning per blocked domain of this user.
                            var msg = string.Format(_languageLabelService.GetTranslation("l_LoginToDomainFailed"), blockedDomain.Domain);
                            _logger.LogWarning(msg);
                            await _mediator.Send(new ShowNotificationCommand() { Notification = new Warning("l_syncronizing", msg) });
                        }
                    }

                    _logger.LogInformation("[LOGINVIEWMODEL] Start synhronization in {Time}", DateTime.Now);
                    // The first sync forces virtual-file sync before the hubs are connected; a
                    // second, unforced sync follows the connection.
                    await _mediator.Send(new SyncSharesCommand { ForceSyncVirtualFile = true });

                    _logger.LogInformation("[LOGINVIEWMODEL] End synhronization {Time}", DateTime.Now);
                    await _mediator.Send(new ShowNotificationCommand() { Notification = new Success("l_syncronizing", "l_ShareView", "l_FolderView") });

                    await _mediator.Send(new ConnectToAllHubCommand());
                    await _mediator.Send(new SyncSharesCommand());

                    // The three background services start last, after both syncs and the hub
                    // connection.
                    _executeCommandRequestSchedulerService.Start();
                    _localScanningForUploadFilesAndFoldersBackgroundService.Start();
                    _cleanupSchedulerService.Start();
                }
                else
                {
                    await _mediator.Send(new ShowNotificationCommand() { Notification = new Error("l_syncronizing", "l_Program_error") });
                }
            }
            else
            {
                await _mediator.Send(new ShowNotificationCommand() { Notification = new Error("Login_Header", "Error", "Login_NotLoggedIn") });
                Message = "l_authentication";
            }

            // Logged as information when authenticated, as an error otherwise.
            _logger.Log(authState == AuthenticationState.Authenticated ? LogLevel.Information : LogLevel.Error, $"Authentication ended with state: {authState}");
            // Reached by the authenticated path, including when the cloud drive failed to start,
            // and by the unauthenticated path; it clears the progress state before navigating.
            Message = "";
            IsLoading = false;
            ShowCancel = false;
            _navigationService.HandleLoginResult(authState);
        }
    }
}
