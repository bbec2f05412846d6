/*
 * Drives start-up and logout from the splash page, sending each step as a MediatR request. On
 * activation it takes the logout path when the navigation service carries a logout payload.
 * Otherwise it checks authorization and rejects blocked devices; for a full login it runs Sync
 * before connecting hubs and starting background services. Sync reports back through
 * _syncSucceeded and _userMissing, which OnActivated reads right after awaiting it. A connection
 * handler registered in the constructor starts or stops the command scheduler as the network comes
 * and goes.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.ApiClient.Helpers;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Helpers;
using IxreVex.Client.Common.Interfaces;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Common.Models.DTOs.Skinning;
using IxreVex.Client.Common.Models.Toasts;
using IxreVex.Client.Common.Services;
using IxreVex.Client.Core.Controls.Commands.Authorization;
using IxreVex.Client.Core.Controls.Commands.CloudDrive;
using IxreVex.Client.Core.Controls.Commands.Companies;
using IxreVex.Client.Core.Controls.Commands.Notification;
using IxreVex.Client.Core.Controls.Commands.Settings;
using IxreVex.Client.Core.Controls.Commands.SignalR;
using IxreVex.Client.Core.Controls.Commands.Sync;
using IxreVex.Client.Core.Controls.Commands.Users;
using IxreVex.Client.Core.Controls.Queries.Authorization;
using IxreVex.Client.Core.Controls.Queries.Devices;
using IxreVex.Client.Core.Controls.Queries.Registry;
using IxreVex.Client.Core.Controls.Queries.Settings;
using IxreVex.Client.Core.Controls.Queries.Users;
using IxreVex.Client.WinUI.Interfaces;
using IxreVex.Client.WinUI.ViewModels.Bases;

namespace IxreVex.Client.WinUI.ViewModels;

public class SplashViewModel : PageViewModel
{
    private readonly IMediator _mediator;
    private readonly INavigationService _navigationService;
    private readonly IThemeSelectorService _themeSelectorService;
    private readonly ILogger<SplashViewModel> _logger;
    private readonly ILanguageLabelService _languageLabelService;
    private readonly IInternetConnectionMonitorService _internetConnectionMonitorService;
    private readonly SkinningConfigDto _skinningConfig;
    private readonly IExecuteCommandRequestSchedulerService _executeCommandRequestSchedulerService;
    private readonly ILocalScanningForUploadFilesAndFoldersBackgroundService _localScanningForUploadFilesAndFoldersBackgroundService;
    private readonly ICleanupSchedulerService _cleanupSchedulerService;
    private readonly DomainBlocklist _domainBlocklist;
    /// <summary>
    /// Set only when Sync reaches its last step. Both flags are reset at the start of every Sync
    /// call.
    /// </summary>
    private bool _syncSucceeded;
    /// <summary>
    /// Marks that Sync found no user and has already navigated to Failed itself.
    /// </summary>
    private bool _userMissing;

    public SplashViewModel(IMediator mediator,
        INavigationService navigationService,
        IThemeSelectorService themeSelectorService,
        ILogger<SplashViewModel> logger,
        ILanguageLabelService languageLabelService,
        IInternetConnectionMonitorService internetConnectionMonitorService,
        IExecuteCommandRequestSchedulerService executeCommandRequestSchedulerService,
        ILocalScanningForUploadFilesAndFoldersBackgroundService localScanningForUploadFilesAndFoldersBackgroundService,
        ICleanupSchedulerService cleanupSchedulerService,
        DomainBlocklist domainBlocklist)
    {
        _mediator = mediator;
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _navigationService = navigationService ?? throw new ArgumentNullException(nameof(navigationService));
        _themeSelectorService = themeSelectorService ?? throw new ArgumentNullException(nameof(themeSelectorService));
        _languageLabelService = languageLabelService ?? throw new ArgumentNullException(nameof(languageLabelService));
        _internetConnectionMonitorService = internetConnectionMonitorService ?? throw new ArgumentNullException(nameof(internetConnectionMonitorService));
        // Read once here. Its ProductName later fills the %0 placeholder of the sync success
        // toast.
        _skinningConfig = SkinningService.LoadConfig();
        _executeCommandRequestSchedulerService = executeCommandRequestSchedulerService;
        _localScanningForUploadFilesAndFoldersBackgroundService = localScanningForUploadFilesAndFoldersBackgroundService;
        _cleanupSchedulerService = cleanupSchedulerService;
        _domainBlocklist = domainBlocklist;

        // The handler is attached in the constructor and never detached, so it runs for as long as
        // the monitor lives. On reconnect the command scheduler restarts only for a full Authenticated
        // state, not AuthenticatedOffline. Sync(false) is not awaited, so it runs without touching the
        // splash Message.
        _internetConnectionMonitorService.ConnectionStatusChanged += (async isConnected =>
        {
            if (isConnected)
            {
                AuthenticationState state;
                try
                {
                    // If the check throws, the handler only logs. The scheduler is neither started
                    // nor stopped.
                    state = await _mediator.Send(new CheckAuthorizationQuery());
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Authorization check after reconnecting failed");
                    return;
                }
                if (state == AuthenticationState.Authenticated)
                {
                    _executeCommandRequestSchedulerService.Start();
                    _ = Sync(false);
                }
            }
            else
            {
                // Any disconnect stops the scheduler, whatever the authentication state.
                _executeCommandRequestSchedulerService.Stop();
            }
        });
    }


    /// <summary>
    /// Has two exclusive paths. When a logout payload is present the method signs out and returns
    /// before any start-up work runs.
    /// </summary>
    protected override async void OnActivated()
    {
        _logger.LogInformation("On activeted SplashViewModel");

        base.OnActivated();

        if (_navigationService.LogoutPayload is { } logoutPayload)
        {
            _logger.LogInformation("Logout");

            AuthenticationState state = logoutPayload.AuthenticationState;
            bool showMessage = logoutPayload.ShowMessage;

            // If LogoutCommand reports failure, nothing is torn down. An error toast appears only
            // when the payload asks for messages, and the page is left as it is.
            bool logoutResult = await _mediator.Send(new LogoutCommand());
            if (logoutResult is false)
            {
                if (showMessage)
                {
                    await _mediator.Send(new ShowNotificationCommand
                                         {
                                             Notification = new Error($"Logout_Button", $"Error")
                                         });
                }

                return;
            }

            // Past this point the loader shows. The cloud drive is stopped and its access removed
            // before the hubs disconnect.
            IsLoading = true;
            Message = _languageLabelService.GetTranslation("Logout_Button");

            await _mediator.Send(new StopCloudDriveCommand());
            await _mediator.Send(new HideAndRemoveAccessCloudDriveCommand());

            await _mediator.Send(new DisconnectFromAllHubComand());

            _logger.LogInformation($"Handle login result: {state}");
            // The monitor window is reloaded before navigating. HandleLoginResult gets the state
            // carried in the payload, not a freshly checked one.
            App.MonitorWindow?.ReloadContent();
            _navigationService.HandleLoginResult(state);

            if (logoutPayload.ShowMessage)
            {
                await _mediator.Send(new ShowNotificationCommand
                {
                    Notification = new Success($"Logout_Button", $"l_Success")
                });
            }

            // These two services are resolved from Ioc.Default rather than taken from the injected
            // fields.
            Ioc.Default.GetService<IExecuteCommandRequestSchedulerService>()
                .Stop();

            Ioc.Default.GetService<ILocalScanningForUploadFilesAndFoldersBackgroundService>()
                .Stop();

            return;
        }

        // SetAutomaticStart is not awaited, so its settings reads can overlap the authorization
        // check below. It runs after SetFirstRunCommand has completed.
        await _mediator.Send(new SetFirstRunCommand());
        SetRequestedTheme();
        SetAutomaticStart();

        _logger.LogInformation("Check Authorization");
        Message = _languageLabelService.GetTranslation("l_authenticating");
        // Sent once. Every branch below compares this single result.
        AuthenticationState authenticationState = await _mediator.Send(new CheckAuthorizationQuery());

        if (authenticationState is AuthenticationState.Authenticated or AuthenticationState.AuthenticatedOffline)
        {
            // Both online and offline logins go through the device check. A true result and any
            // exception from the query are handled the same way: an error toast, then Logout with
            // Blocked.
            try
            {
                bool blockedByClientPolicy = await _mediator.Send(new GetIsDeviceBlockedQuery());
                if (blockedByClientPolicy)
                {
                    await _mediator.Send(new ShowNotificationCommand
                                         {
                                             Notification = new Error("Login_Header", "Error", "l_BlockedDevices")
                                         });
                    // Returning right after Logout skips the HandleLoginResult call at the end of
                    // this method.
                    Logout(AuthenticationState.Blocked, false);
                    return;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message, ex);
                await _mediator.Send(new ShowNotificationCommand
                                     {
                                         Notification = new Error("Login_Header", "Error", "l_BlockedDevices")
                                     });
                Logout(AuthenticationState.Blocked, false);
                return;
            }
        }

        if (authenticationState is AuthenticationState.AuthenticatedOffline)
        {
            // An offline login starts the drive but skips Sync, the hubs and the background
            // services. Only a warning toast tells the user.
            await _mediator.Send(new StartCloudDriveCommand());
            await _mediator.Send(new ShowNotificationCommand
            {
                Notification = new Warning("InformationHeader", "l_progress_offline")
            });
        }
        else if (authenticationState is AuthenticationState.Authenticated)
        {
            _logger.LogInformation("Successfully logged in. Start Cloud. Sync shares. Sync Virtual files...");
            // Sync runs first so the drive, user and companies are in place before the hubs
            // connect. The second share sync then marks every share for scan, and only after that
            // do the background services start. A missing user has already navigated to Failed;
            // a drive that did not start leaves the hubs and background services stopped.
            await Sync();
            if (_userMissing)
            {
                return;
            }
            if (_syncSucceeded)
            {
                await _mediator.Send(new ConnectToAllHubCommand());
                await _mediator.Send(new SyncSharesCommand { MarkAllSharesForScan = true });

                _executeCommandRequestSchedulerService.Start();
                _localScanningForUploadFilesAndFoldersBackgroundService.Start();
                _cleanupSchedulerService.Start();
            }
        }


        _logger.LogInformation($"Handle login result: {authenticationState}");
        // Every state that is not Authenticated or AuthenticatedOffline comes straight here with nothing
        // started.
        _navigationService.HandleLoginResult(authenticationState);
    }

    /// <summary>
    /// Starts the cloud drive, then refreshes the local user, the profile picture, companies and
    /// shares. The outcome goes into the two flags. With showLoader false, as the reconnect handler
    /// calls it, Message is never changed.
    /// </summary>
    private async Task Sync(bool showLoader = true)
    {
        _syncSucceeded = false;
        _userMissing = false;
        if (await _mediator.Send(new StartCloudDriveCommand()))
        {
            var user = await _mediator.Send(new GetUserQuery());
            // A null user navigates to Failed from here. OnActivated then sees _userMissing and
            // returns without making its own HandleLoginResult call.
            if (user == null)
            {
                _navigationService.HandleLoginResult(AuthenticationState.Failed);
                _userMissing = true;
                return;
            }

            string profilePicturePath = FilePaths.GetProfilePicturePath();
            await _mediator.Send(new SaveLocalUserCommand { CurrentUser = user });
            // The local picture follows the server. An empty ProfilePicture deletes any local
            // copy; otherwise the base64 string is written to the same path.
            if (string.IsNullOrEmpty(user.ProfilePicture))
            {
                if (File.Exists(profilePicturePath))
                {
                    File.Delete(profilePicturePath);
                }
            }
            else
            {
                await _mediator.Send(new SaveImageToLocalFilesSystemCommand { ImagePath = profilePicturePath, Base64String = user.ProfilePicture });
            }

            var domains = await _mediator.Send(new GetUserDomainsQuery());
            IEnumerable<CompanyDto> companies = await _mediator.Send(new GetUserCompaniesQuery { Domains = domains.ToList(), UserId = user.Id});
            // Companies are queried for every user domain. A null or empty result sends no
            // AddCompaniesLocalCommand.
            if (companies is not null && companies.Count() > 0)
            {
                await _mediator.Send(new AddCompaniesLocalCommand { Companies = companies.ToList() });
            }

            List<string> blockedDomains = _domainBlocklist.GetBlockedDomains();

            // Each user domain on the blocklist gets its own warning toast with the domain name
            // formatted into the l_LoginToDomainFailed text; two blocked domains give two toasts.
            // Sync carries on either way.
            if (blockedDomains?.Any() is true)
            {
                foreach (var domain in domains.Where(d => blockedDomains.Contains(d.Domain)))
                {
                    var message = string.Format(_languageLabelService.GetTranslation("l_LoginToDomainFailed"), domain.Domain);
                    _logger.LogWarning(message);
                    await _mediator.Send(new ShowNotificationCommand
                                         {
                                             Notification = new Warning("l_syncronizing", message)
                                         });
                }
            }

            if (showLoader)
            {
                Message = _languageLabelService.GetTranslation("l_InitSync");
            }
            _logger.LogInformation("[SPLASHVIEWMODEL] Start synhronization {Time}", DateTime.Now);
            // This share sync runs without MarkAllSharesForScan. OnActivated sends the marking
            // sync separately once the hubs are connected.
            await _mediator.Send(new SyncSharesCommand());
            _logger.LogInformation("[SPLASHVIEWMODEL] End synhronization {Time}", DateTime.Now);
            if (showLoader)
            {
                Message = _languageLabelService.GetTranslation("l_progress_catchup");
            }
            // The SYS000 text may contain a full-width percent sign. It is turned into an ASCII %
            // first so that %0 can then be replaced with the product name.
            string message2 = _languageLabelService
                .GetTranslation("SYS000")
                .Replace("％", "%")
                .Replace("%0", _skinningConfig.ProductName);
            await _mediator.Send(new ShowNotificationCommand
            {
                Notification = new Success("l_syncronizing", message2)
            });
            // Stays false if any earlier request throws, because the exception leaves Sync before
            // this line.
            _syncSucceeded = true;
        }
        else
        {
            // When the drive does not start, only an error toast is shown and both flags stay
            // false. OnActivated then skips the hubs and background services but still calls
            // HandleLoginResult with Authenticated.
            await _mediator.Send(new ShowNotificationCommand
                                 {
                                     Notification = new Error("l_syncronizing", "l_Program_error")
                                 });
        }
    }

    private void SetRequestedTheme()
    {
        _logger.LogInformation("Set requested theme.");
        // The returned task is not awaited, so start-up continues while the theme is applied.
        _themeSelectorService.SetRequestedThemeAsync();
    }

    private async void SetAutomaticStart()
    {
        var settings = await _mediator.Send(new GetSettingsQuery());
        // Automatic start is switched on when it is already enabled or when settings mark this as
        // the first run. The command is sent without awaiting.
        if (await _mediator.Send(new GetAutomaticStartQuery()) || settings.FirstRun)
        {
            _ = _mediator.Send(new SetAutomaticStartCommand(true));
        }
    }
}
