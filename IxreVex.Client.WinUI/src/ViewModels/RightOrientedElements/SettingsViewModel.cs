/*
 * Backs a settings page by exposing language, theme, keep period, drive name, file-message and
 * auto-start settings as bindable properties. Most setters send a MediatR command before updating
 * the backing field. OnLoaded must run to fill the properties from MediatR queries and the OS, and
 * because it assigns through the public setters, loading can itself send the matching set
 * commands. Automatic start is kept in step between the stored value and the Windows StartupTask:
 * the setter saves the value and then applies it to the OS in the background. An OS refusal or an
 * error rolls the field back without going through the setter. Log export asks for a folder, zips
 * the logs into it and opens Explorer on the result, or shows an error notification.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Xaml;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Extensions;
using IxreVex.Client.Common.Models.Toasts;
using IxreVex.Client.Core.Controls.Commands.Authorization;
using IxreVex.Client.Core.Controls.Commands.DriveName;
using IxreVex.Client.Core.Controls.Commands.FileMessages;
using IxreVex.Client.Core.Controls.Commands.LogFilesCompression;
using IxreVex.Client.Core.Controls.Commands.Notification;
using IxreVex.Client.Core.Controls.Queries.DriveName;
using IxreVex.Client.Core.Controls.Queries.Registry;
using IxreVex.Client.WinUI.Extensions;
using IxreVex.Client.WinUI.Interfaces;
using IxreVex.Client.WinUI.ViewModels.Bases;
using System.Windows.Input;
using Windows.ApplicationModel;
using Windows.Globalization;
using Windows.ApplicationModel.DataTransfer;
using Microsoft.UI.Input;

namespace IxreVex.Client.WinUI.ViewModels.RightOrientedElements;

public partial class SettingsViewModel : PageViewModel
{
    private readonly IThemeSelectorService _themeSelectorService;
    private readonly IMediator _mediator;
    /// <summary>
    /// Supplies the folder picker used by log export.
    /// </summary>
    private readonly IDialogWindowService _pickerDialogService;
    private readonly ILocalizationService _localizationService;
    private readonly ILogger<SettingsViewModel> _logger;
    /// <summary>
    /// OnLoaded writes the backing field directly, so loading the stored theme raises no change
    /// notification and does not call the theme service.
    /// </summary>
    [ObservableProperty]
    private ElementTheme _elementTheme;
    /// <summary>
    /// Key is the language code and Value its display name; Key stays null until the first
    /// assignment.
    /// </summary>
    private KeyValuePair<string, string> _language;
    public ObservableCollection<KeyValuePair<string,string>> Languages { get; set; }
    public KeyValuePair<string, string> Language
    {
        get => _language;
        set
        {
            if (!_language.Equals(value))
            {
                // True only on the first assignment, when Key is still null or empty (normally the
                // call from OnLoaded); the flag is passed on to Reload.
                var reload = string.IsNullOrEmpty(_language.Key);
                _language = value;
                StringResourceExtension.ClearCache();
                _localizationService.SetLanguage(value.Key);
              
                OnPropertyChanged();
 Reload("l_SettingsHeader", reload);

                _logger.LogInformation($"Language changed to {value}");
            }
        }
    }
    public ObservableCollection<string> KeepPeriods { get; set; }

    private const string StartupTaskId = "IxreVexAutoStart";

    private string _keepPeriod;

    public string KeepPeriod
    {
        get => _keepPeriod;
        set
        {
            if (_keepPeriod != value)
            {
                // Blocks on the command result, and the value is kept only when the command
                // returns true; otherwise the binding keeps reading the previous period.
                var isSetOnOtherDevice = _mediator.Send(new SetKeepPeriodCommand(value)).Result;
                if (isSetOnOtherDevice)
                {
                    SetProperty(ref _keepPeriod, value);
                    _logger.LogInformation("KeepPeriod changed to: " + KeepPeriod);
                    OnPropertyChanged();
                }
            }     
        }
    }
    public SettingsViewModel(IMediator mediator, IThemeSelectorService themeSelectorService,
        ILogger<SettingsViewModel> logger, IDialogWindowService pickerDialogService, ILocalizationService localizationService)
    {
        _mediator = mediator;
        _themeSelectorService = themeSelectorService ?? throw new ArgumentNullException(nameof(themeSelectorService));
        _localizationService = localizationService;
        // Maps each manifest language code to a display name; a culture whose DisplayName is
        // exactly "Chinese (Simplified, China)" shows its parent culture's display name instead.
        Languages = new ObservableCollection<KeyValuePair<string,string>>(Windows.Globalization.ApplicationLanguages.ManifestLanguages.ToDictionary(code => code, code =>
        {
            CultureInfo culture = new CultureInfo(code);
            if (culture.TwoLetterISOLanguageName == "zh" && culture.Parent != CultureInfo.InvariantCulture && culture.DisplayName.Equals("Chinese (Simplified, China)"))
            {
                return culture.Parent.DisplayName;
            }
            return culture.DisplayName;
        }));
        // Lists every KeepPeriodType value, converted to its UI string, in the order
        // Enum.GetValues returns them.
        KeepPeriods = new ObservableCollection<string>(Enum.GetValues<KeepPeriodType>().OfType<KeepPeriodType>().Select(p => p.KeepPeriodTypeToUIUsable()));
        // Both commands wrap async methods in synchronous RelayCommands, so Execute returns before
        // the work finishes.
        SwitchThemeCommand = new RelayCommand<ElementTheme>(async (theme) => await ExecuteThemeChange(theme));
        ExportLogsCommand = new RelayCommand(async () => await ExecuteLogExport());
        _logger = logger;
        _pickerDialogService = pickerDialogService;
    }

    public void OnLoaded()
    {
        
        // Falls back to "en" when no primary language override is set.
        string lang = string.IsNullOrEmpty(ApplicationLanguages.PrimaryLanguageOverride)
            ? "en"
                : ApplicationLanguages.PrimaryLanguageOverride;
        // Applies the same display-name rule as Languages, so the pair compares equal (key and
        // value) to the matching entry in that collection.
        Language = new KeyValuePair<string, string>(lang, new CultureInfo(lang).DisplayName == "Chinese (Simplified, China)" ? new CultureInfo(lang).Parent.DisplayName : new CultureInfo(lang).DisplayName);
        // Goes through the setter, which sends SetKeepPeriodCommand with the loaded value; if that
        // returns false, KeepPeriod stays null.
        KeepPeriod = _mediator.Send(new GetKeepPeriodQuery()).GetAwaiter().GetResult();
        _elementTheme = _themeSelectorService.Theme;
        // The DriveName setter forwards the loaded name with SetDriveNameCommand without waiting
        // for it.
        DriveName = _mediator.Send(new GetDriveNameQuery()).GetAwaiter().GetResult();
        DisableFileMessages = _mediator.Send(new GetFileMessagesDisabledQuery()).GetAwaiter().GetResult();
        // Reconcile persisted setting with the actual OS StartupTask state.
        // The user may have turned auto-start off from Windows Task Manager ->
        // Startup apps, in which case our stored value is stale and the toggle
        // would misleadingly show ON.
        try
        {
            // Waits synchronously so AutomaticStart reflects the OS state before OnLoaded returns.
            var startupTask = StartupTask.GetAsync(StartupTaskId).GetAwaiter().GetResult();
            switch (startupTask.State)
            {
                case StartupTaskState.Enabled:
                    // OS agrees the task is on; reflect it in the UI.
                    AutomaticStart = true;
                    break;
                case StartupTaskState.Disabled:
                    AutomaticStart = false;
                    break;
                case StartupTaskState.DisabledByPolicy:
                case StartupTaskState.DisabledByUser:
                    // Writes the field rather than the setter, so no second save goes through the
                    // setter and ApplyAutomaticStartAsync is not started; the stored value is set
                    // to false on the next line.
                    if (_automaticStart)
                    {
                        _automaticStart = false;
                        OnPropertyChanged(nameof(AutomaticStart));
                    }
                    // The command is sent without waiting for its result.
                    _mediator.Send(new SetAutomaticStartCommand(false)).GetAwaiter();
                    _logger.LogInformation($"StartupTask is {startupTask.State}; keeping AutomaticStart off.");
                    break;
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to read StartupTask state; falling back to stored value.");
            // Only runs when reading the StartupTask throws; the stored value then goes through
            // the setter like the other cases.
            AutomaticStart = _mediator.Send(new GetAutomaticStartQuery()).GetAwaiter().GetResult();
        }
    }

    /// <summary>
    /// Called only from the AutomaticStart setter, after the requested value has already been
    /// saved.
    /// </summary>
    private async Task ApplyAutomaticStartAsync(bool requested)
    {
        try
        {
            var startupTask = await StartupTask.GetAsync(StartupTaskId);

            if (requested)
            {
                // RequestEnableAsync lets the OS prompt the user (and may return
                // DisabledByUser / DisabledByPolicy if they refuse).
                var newState = await startupTask.RequestEnableAsync();
                // Any other returned state, for example DisabledByUser, counts as off, and false
                // is saved in place of the true the setter stored.
                bool enabled = newState == StartupTaskState.Enabled;

                var saved = await _mediator.Send(new SetAutomaticStartCommand(enabled));
                _logger.LogInformation($"Automatic Start requested ON, OS state={newState}, saved={saved}");

                // Rolls the field back directly; using the setter would send another command and
                // start this method again.
                if (!enabled && _automaticStart)
                {
                    _automaticStart = false;
                    OnPropertyChanged(nameof(AutomaticStart));
                }
            }
            else
            {
                startupTask.Disable();
                var saved = await _mediator.Send(new SetAutomaticStartCommand(false));
                _logger.LogInformation($"Automatic Start requested OFF, saved={saved}");
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error applying StartupTask state");
            // Re-read actual OS state so UI matches reality.
            var actual = await ReadOsAutoStartAsync();
            if (_automaticStart != actual)
            {
                _automaticStart = actual;
                OnPropertyChanged(nameof(AutomaticStart));
            }
        }
    }

    /// <summary>
    /// True only for Enabled; every disabled state, including DisabledByUser and DisabledByPolicy,
    /// reads as false.
    /// </summary>
    private async Task<bool> ReadOsAutoStartAsync()
    {
        var startupTask = await StartupTask.GetAsync(StartupTaskId);
        return startupTask.State == StartupTaskState.Enabled;
    }
    #region SwitchTheme

    public ICommand SwitchThemeCommand { get; }

    private async Task ExecuteThemeChange(ElementTheme theme)
    {
        try
        {
            // The theme service is called only for a real change, while the log line is written
            // either way.
            if (ElementTheme != theme)
            {
                ElementTheme = theme;
                await _themeSelectorService.SetThemeAsync(theme);
            }

            _logger.LogInformation($"App theme changed to {theme}");
        }
        catch (Exception e)
        {
            _logger.LogError("Error while changing app theme: " + e.Message, e);
        }
    }
    #endregion

    #region DriveName

    private string _driveName;

    public string DriveName
    {
        get => _driveName;
        set
        {
            if (_driveName == value)
            {
                return;
            }

            // Sent without waiting for its result, so, unlike the other setters, the field updates
            // whether or not the command succeeds.
            _mediator.Send(new SetDriveNameCommand(value));
            SetProperty(ref _driveName, value);
            _logger.LogInformation("DriveName changed to: " + value);
        }
    }
    #endregion

    #region AutomaticStart

    private bool _automaticStart;

    public bool AutomaticStart
	{
        get => _automaticStart;
        set
        {
            if (_automaticStart != value)
            {
                // Blocks on the save; only a true result updates the field and triggers the OS
                // change.
                var isSetOnOtherDevice = _mediator.Send(new SetAutomaticStartCommand(value)).Result;
                if (isSetOnOtherDevice)
                {
                    SetProperty(ref _automaticStart, value);
                    _logger.LogInformation($"Automatic Start changed to: {value}");
                    OnPropertyChanged();
                    // Apply the change to the Windows StartupTask asynchronously.
                    _ = ApplyAutomaticStartAsync(value);
                }
            }
        }
	}
    #endregion

    #region LogsExport

    public ICommand ExportLogsCommand { get; }

    private async Task ExecuteLogExport()
    {
        var compressedLogPath = await _pickerDialogService.OpenFolderPickerWindowAsync();
        // An empty or whitespace path, for example after the picker is cancelled, shows an error
        // notification and exports nothing.
        if (string.IsNullOrWhiteSpace(compressedLogPath))
        {
            await _mediator.Send(new ShowNotificationCommand
            {
                Notification = new Error(
                        "Error",
                        "Retry",
                     isLocalizedStrings: true,
                     severity: NotificationSeverity.Normal)
            });
            return;
        }
        

        // Returns the path of the created zip file, or null when compression fails.
        var filePath = await _mediator.Send(new CreateZipFileFromLogsCommand()
        {
            CompressedFilePath = compressedLogPath
        });

        if (filePath != null)
        {
            // Opens Explorer with the zip path; the notification below is reached only when no
            // path came back.
            Process.Start("explorer.exe", filePath);
            return;
        }

        await _mediator.Send(new ShowNotificationCommand
        {
            Notification = new Error(
                    "Error",
                    "Zip",
                    "l_Failed",
                isLocalizedStrings: true,
                severity: NotificationSeverity.Normal)
        });
    }
    #endregion

    #region Disable fileMessages

    private bool _disableFileMessages;

    public bool DisableFileMessages
    {
        get => _disableFileMessages;
        set
        {
            if (_disableFileMessages != value)
            {
                // Blocks on the command, and the flag changes only when the command returns true.
                var isSetOnOtherDevice = _mediator.Send(new SetFileMessagesDisabledCommand(value)).Result;
                if (isSetOnOtherDevice)
                {
                    SetProperty(ref _disableFileMessages, value);
                    _logger.LogInformation($"DisableFileMessages changed to: {value}");
                    OnPropertyChanged();
                }
            }
        }
    }
    #endregion
}
