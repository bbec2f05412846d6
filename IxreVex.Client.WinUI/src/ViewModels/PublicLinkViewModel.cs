/*
 * Backs a dialog that creates a public link for one virtual file. It fills the expiration, link
 * type and download limit choices from fixed option sets, trimmed by company policy in
 * CompanySettings. It then checks password, recipient email and custom date input, and sends a
 * PublicLinkCommand through MediatR. OnLoad resets the form and must run after CompanySettings is
 * assigned, because every Populate method and the default selections read it. Property setters
 * chain into each other: choosing an option can enable or disable other controls, and setting or
 * clearing an error message recolours the related border.
 */
using System.Collections.ObjectModel;
using System.Net.Mail;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using IxreVex.Client.Common.Interfaces;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Common.Models.DTOs.PublicLink;
using IxreVex.Client.Common.Models.Toasts;
using IxreVex.Client.Core.Controls.Commands.Notification;
using IxreVex.Client.Core.Controls.Commands.PublicLink;
using IxreVex.Client.WinUI.Extensions;
using IxreVex.Client.WinUI.ViewModels.Bases;
using IxreVex.Client.WinUI.Views;
using Windows.System;

namespace IxreVex.Client.WinUI.ViewModels;

/// <summary>
/// Callers must set VirtualFile, Domain and usually CompanySettings and PublicLinkWindow before
/// using the form, since OkButton dereferences VirtualFile and Domain with the null-forgiving
/// operator.
/// </summary>
public class PublicLinkViewModel : PageViewModel
{
    private readonly ILanguageLabelService _languageLabelService;

    public ObservableCollection<ExpirationOption> ExpirationOptions { get; set; } = new ObservableCollection<ExpirationOption>();

    private ExpirationOption? _selectedExpirationOption;

    public ObservableCollection<LinkTypeOption> LinkTypeOptions { get; set; } = new ObservableCollection<LinkTypeOption>();

    private LinkTypeOption? _selectedLinkTypeOption;

    public ObservableCollection<DownloadLimitOption> DownloadLimitOptions { get; set; } = new ObservableCollection<DownloadLimitOption>();

    private DownloadLimitOption? _selectedDownloadLimitOption;

    /// <summary>
    /// ToList builds a new list from Emails on every read, so callers get a snapshot that later
    /// adds or removes do not change.
    /// </summary>
    public List<EmailItem> EmailList => Emails.ToList();

    private readonly IMediator _mediator;
    public bool _checkBoxVisible;
    private bool _downloadLimitIsEnabled;
    private bool _isDatePickerEnabled;
    private string? _selectedDateErrorMessage;
    private string? _password;
    private bool _passwordEnabled;
    private string? _personalMessage;
    private string? _passwordErrorMessage;
    private string? _emailErrorMessage;
    private Visibility _isEmailErrorMessageVisible;
    private string? _emailInput;
    private bool _linkTypeIsVisible;
    private bool _downloadLimitIsVisible;
    private bool _emailEnabled;
    private DateTime? _displayDateStart;
    private DateTime? _displayDateEnd;
    private DateTimeOffset? _selectedExpirationDate;
    private string? _inputBorderColor;
    private string? _pickerBorderColor;

    /// <summary>
    /// Hex colour strings bound as border colours; the error colour marks an input or date picker
    /// that has a validation message.
    /// </summary>
    private const string NeutralColorCode = "#868686";
    private const string ErrorColorCode = "#FF0000";
    /// <summary>
    /// Input rejects a new address once the list already holds this many entries.
    /// </summary>
    private const int MaxNumberOfEmails = 100;

    public ICommand OkButtonCommand { get; }
    public ICommand CancelButtonCommand { get; }
    public ICommand RemoveEmailCommand { get; }

    public VirtualFileDto? VirtualFile { get; set; }
    public CompanyDto? CompanySettings { get; set; }

    public PublicLinkView? PublicLinkWindow { get; set; }
    public string? Domain { get; set; }
    public bool CreatePublicLinkInClipboard { get; set; }

    /// <summary>
    /// These read-only mirrors raise no change of their own; the IsDatePickerEnabled,
    /// PasswordEnabled and EmailEnabled setters raise notifications for them.
    /// </summary>
    public bool DatepickerIsVisible => IsDatePickerEnabled;
    public bool PasswordIsVisible => PasswordEnabled;
    public bool EmailIsVisible => EmailEnabled;

    private readonly ExpirationOption[] _possibleExpirationOptions;
    private readonly LinkTypeOption[] _possibleLinkTypeOptions;
    private readonly DownloadLimitOption[] _possibleDownloadLimitOptions;

    public PublicLinkViewModel(IMediator mediator, ILanguageLabelService languageLabelService)
    {
        Emails = new ObservableCollection<EmailItem>();

        _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));

        OkButtonCommand = new AsyncRelayCommand(OkButton);
        CancelButtonCommand = new RelayCommand(CancelButton);
        RemoveEmailCommand = new RelayCommand<EmailItem>(RemoveMail);

        _languageLabelService = languageLabelService;


        // The -1 entry is kept last, so LastOrDefault on the full list selects it;
        // PopulateDownloadLimitOptions removes it whenever a company limit applies.
        _possibleDownloadLimitOptions = new[]
        {
            new DownloadLimitOption(1, _languageLabelService),
            new DownloadLimitOption(2, _languageLabelService),
            new DownloadLimitOption(3, _languageLabelService),
            new DownloadLimitOption(4, _languageLabelService),
            new DownloadLimitOption(5, _languageLabelService),
            new DownloadLimitOption(6, _languageLabelService),
            new DownloadLimitOption(7, _languageLabelService),
            new DownloadLimitOption(8, _languageLabelService),
            new DownloadLimitOption(9, _languageLabelService),
            new DownloadLimitOption(10, _languageLabelService),
            new DownloadLimitOption(-1, _languageLabelService)
        };

        // Selecting -2 turns on the date picker and CalculateDaysToExpire then counts days to the
        // picked date; PopulateExpirationOptions removes -1 when a company maximum is enforced.
        _possibleExpirationOptions = new[]
        {
            new ExpirationOption(1, _languageLabelService),
            new ExpirationOption(7, _languageLabelService),
            new ExpirationOption(14, _languageLabelService),
            new ExpirationOption(30, _languageLabelService),
            new ExpirationOption(60, _languageLabelService),
            new ExpirationOption(-1, _languageLabelService),
            new ExpirationOption(-2, _languageLabelService)
        };

        _possibleLinkTypeOptions = new[]
        {
            new LinkTypeOption(LinkTypes.PreviewDownload, _languageLabelService),
            new LinkTypeOption(LinkTypes.Preview, _languageLabelService),
            new LinkTypeOption(LinkTypes.Download, _languageLabelService)
        };
    }

    public bool DownloadLimitIsEnabled
    {
        get => _downloadLimitIsEnabled;
        set
        {
            _downloadLimitIsEnabled = value;
            OnPropertyChanged(nameof(DownloadLimitIsEnabled));
        }
    }

    public bool IsDatePickerEnabled
    {
        get => _isDatePickerEnabled;
        set
        {
            _isDatePickerEnabled = value;
            OnPropertyChanged(nameof(IsDatePickerEnabled));
            OnPropertyChanged(nameof(DatepickerIsVisible));
            // Turning the picker off clears its error, which also sets the picker border back to
            // neutral.
            if(!_isDatePickerEnabled)
            {
                SelectedDateErrorMessage = string.Empty;
            }
        }
    }

    public bool LinkTypeIsVisible
    {
        get => _linkTypeIsVisible;
        set
        {
            _linkTypeIsVisible = value;
            OnPropertyChanged(nameof(LinkTypeIsVisible));
        }
    }

    public bool DownloadLimitIsVisible
    {
        get => _downloadLimitIsVisible;
        set
        {
            _downloadLimitIsVisible = value;
            OnPropertyChanged(nameof(DownloadLimitIsVisible));
        }
    }

    public string? SelectedDateErrorMessage
    {
        get => _selectedDateErrorMessage;
        set
        {
            _selectedDateErrorMessage = value;
            OnPropertyChanged(nameof(SelectedDateErrorMessage));

            // An empty or null message gives a neutral picker border and any other text gives the
            // error border.
            if(string.IsNullOrEmpty(_selectedDateErrorMessage))
            {
                PickerBorderColor = NeutralColorCode;
            }
            else
            {
                PickerBorderColor = ErrorColorCode;
            }
        }
    }

    public string? PersonalMessage
    {
        get => _personalMessage;
        set
        {
            _personalMessage = value;
            OnPropertyChanged(nameof(PersonalMessage));
        }
    }

    public bool PasswordEnabled
    {
        get => _passwordEnabled;
        set
        {
            _passwordEnabled = value;
            OnPropertyChanged(nameof(PasswordEnabled));
            OnPropertyChanged(nameof(PasswordIsVisible));
            if (!_passwordEnabled)
            {
                PasswordErrorMessage = string.Empty;
            }
        }
    }
    public bool CheckBoxVisible
    {
        get => _checkBoxVisible;
        set
        {
            _checkBoxVisible = value;
            OnPropertyChanged(nameof(CheckBoxVisible));

            if (!_emailEnabled)
            {
                EmailErrorMessage = string.Empty;
            }
        }
    }
    public bool EmailEnabled
    {
        get => _emailEnabled;
        set
        {
            _emailEnabled = value;
            OnPropertyChanged(nameof(EmailEnabled));
            OnPropertyChanged(nameof(EmailIsVisible));
            if (!_emailEnabled)
            {
                EmailErrorMessage = string.Empty;
            }
        }
    }

    public string? PasswordErrorMessage
    {
        get => _passwordErrorMessage;
        set
        {
            _passwordErrorMessage = value;
            OnPropertyChanged(nameof(PasswordErrorMessage));

            // Password and email errors share InputBorderColor, so clearing either message sets
            // the shared border back to neutral.
            if(string.IsNullOrEmpty(_passwordErrorMessage))
            {
                ResetInputStyle();
            }
            else
            {
                InputBorderColor = ErrorColorCode;
            }
        }
    }
    public string? Password
    {
        get => _password;
        set
        {
            _password = value;
            OnPropertyChanged(nameof(Password));

            // Emptying the password removes the missing-password error as soon as the field is
            // cleared.
            if (string.IsNullOrEmpty(_password))
            {
                PasswordErrorMessage = string.Empty;
            }
        }
    }

    public string? EmailErrorMessage
    {
        get => _emailErrorMessage;
        set
        {
            _emailErrorMessage = value;
            OnPropertyChanged(nameof(EmailErrorMessage));

            if (string.IsNullOrEmpty(_emailErrorMessage))
            {
                ResetInputStyle();
            }
            else
            {
                InputBorderColor = ErrorColorCode;
            }
        }
    }

    public Visibility IsEmailErrorMessageVisible
    {
        get => _isEmailErrorMessageVisible;
        set
        {
            _isEmailErrorMessageVisible = value;
            OnPropertyChanged(nameof(IsEmailErrorMessageVisible));
        }
    }

    public string? EmailInput
    {
        get => _emailInput;
        set
        {
            _emailInput = value;
            OnPropertyChanged(nameof(EmailInput));
        }
    }

    private ObservableCollection<EmailItem> _emails = new ObservableCollection<EmailItem>();
    public ObservableCollection<EmailItem> Emails
    {
        get => _emails;
        set
        {
            _emails = value;
            OnPropertyChanged(nameof(Emails));
            SetProperty(ref _emails, value);
        }
    }

    public string? PickerBorderColor
    {
        get => _pickerBorderColor;
        set
        {
            _pickerBorderColor = value;
            OnPropertyChanged(nameof(PickerBorderColor));
        }
    }
    public string? InputBorderColor
    {
        get => _inputBorderColor;
        set
        {
            _inputBorderColor = value;
            OnPropertyChanged(nameof(InputBorderColor));
        }
    }

    public DateTime? DisplayDateEnd
    {
        get => _displayDateEnd;
        set
        {
            _displayDateEnd = value;
            OnPropertyChanged(nameof(DisplayDateEnd));
        }
    }

    public DateTime? DisplayDateStart
    {
        get => _displayDateStart;
        set
        {
            _displayDateStart = value;
            OnPropertyChanged(nameof(DisplayDateStart));
        }
    }

    public DateTimeOffset? SelectedExpirationDate
    {
        get => _selectedExpirationDate;
        set
        {
            _selectedExpirationDate = value;
            OnPropertyChanged(nameof(SelectedExpirationDate));

            // Any picked date, including the tomorrow value set by SelectedExpirationOption,
            // clears the missing-date error.
            if (_selectedExpirationDate.HasValue)
            {
                SelectedDateErrorMessage = string.Empty;
            }
        }
    }

    public DownloadLimitOption? SelectedDownloadLimitOption
    {
        get => _selectedDownloadLimitOption;
        set
        {
            if (_selectedDownloadLimitOption != value)
            {
                _selectedDownloadLimitOption = value;
            }

            OnPropertyChanged(nameof(SelectedDownloadLimitOption));
        }
    }

    public ExpirationOption? SelectedExpirationOption
    {
        get => _selectedExpirationOption;
        set
        {
            if (_selectedExpirationOption != value)
            {
                _selectedExpirationOption = value;
                OnPropertyChanged(nameof(SelectedExpirationOption));
            }

            // Only -2 enables the picker; a null selection, for example when no option matches the
            // company default in OnLoad, leaves it disabled.
            IsDatePickerEnabled = _selectedExpirationOption != null && _selectedExpirationOption.Value == -2;

            // The earliest pickable date is always tomorrow, and it is reset on every assignment,
            // even if the option did not change.
            var tomorrow = DateTime.Today.AddDays(1);

            DisplayDateStart = tomorrow;

            // For a fixed option the picked date is preset to tomorrow and the upper bound is
            // recalculated; for -2 both keep their current values.
            if (_selectedExpirationOption != null && _selectedExpirationOption.Value != -2)
            {
                SelectedExpirationDate = tomorrow;

                var enforceDefault = CompanySettings?.CompanyDefault.EnforceDefault ?? false;
                var publicLinkExpireDefault = CompanySettings?.CompanyDefault.PublicLinkExpireDefault ?? -1;

                // Example: EnforceDefault true, default 14, option 7 gives 7 <= 14, so
                // DisplayDateEnd becomes tomorrow plus 14 days; option -1 or no enforcement leaves
                // the picker unbounded.
                if (enforceDefault && _selectedExpirationOption.Value != -1 && _selectedExpirationOption.Value <= publicLinkExpireDefault)
                {
                    DisplayDateEnd = tomorrow.AddDays(publicLinkExpireDefault);
                }
                else
                {
                    DisplayDateEnd = null;
                }
            }

        }
    }

    public LinkTypeOption? SelectedLinkTypeOption
    {
        get => _selectedLinkTypeOption;
        set
        {
            if (_selectedLinkTypeOption != value)
            {
                _selectedLinkTypeOption = value;
            }

            OnPropertyChanged(nameof(SelectedLinkTypeOption));

            // A Preview link cannot take a download limit. The limit box is disabled and forced to
            // the last option in the list, which is -1 when policy allows it.
            if(_selectedLinkTypeOption is { Type: LinkTypes.Preview })
            {
                DownloadLimitIsEnabled = false;
                SelectedDownloadLimitOption = DownloadLimitOptions.LastOrDefault();
            }
            else
            {
                // Any other type, or a null selection, leaves the limit choice open but keeps the
                // current limit value.
                DownloadLimitIsEnabled = true;
            }
        }
    }

    public async Task OkButton()
    {
        // Collaborators, download limit and sharing mode are sent only when the company has public
        // link settings enabled.
        var publicLinkSettings = CompanySettings?.PublicLinkSettings?.Enabled ?? false;

        // Validation sets its own error messages and stops here, leaving the dialog open so the
        // user can correct the input.
        if (!AreFormFieldsValid())
        {
            return;
        }

        ClearErrorMessages();

        // Example: option 7 gives 7; option -2 with a date three days ahead gives 3.
        var daysToExpire = CalculateDaysToExpire();

        var dto = new CreatePublicLinkDto
        {
            DaysToExpire = daysToExpire,
            Message = PersonalMessage,
            EnablePassword = PasswordEnabled,
            Password = Password?.Trim(),
            PublicLinkType = SelectedLinkTypeOption!.Type,
            InternalName = VirtualFile!.InternalName,
            ShareId = VirtualFile!.ShareId
        };

        // With recipient emails enabled the link is restricted to those collaborators; otherwise
        // anyone with the link can use it, even if addresses were entered.
        if (publicLinkSettings)
        {
            var collaborator = Emails.Select(e => new Collaborator(e.Email)).ToList();

            dto.DownloadLimit = SelectedDownloadLimitOption!.Value;
            dto.Collaborators = collaborator;
            dto.SharingOptions = EmailEnabled ? LinkSharingOptions.CollaboratorsOnly : LinkSharingOptions.AnyoneWithLink;
        }

        // The command returns a success flag that only chooses which notification is shown; the
        // dialog closes afterwards in either case.
        var publicLinkCreationIsSuccess = await _mediator.Send(new PublicLinkCommand
        {
            Dto = dto,
            Domain = Domain!,
            CreatePublicLinkInClipboard = CreatePublicLinkInClipboard,
        });

        // The clipboard case adds a second label key to the success notification; failure shows
        // the same error notification in both branches.
        if(CreatePublicLinkInClipboard)
        {
            NotificationBase clipboardNotification = new FileOperationSuccess("l_PublicLink", "FILE600", "FILE601");
            if (!publicLinkCreationIsSuccess)
            {
                clipboardNotification = new FileOperationError("l_PublicLink", "Error");
            }
            await _mediator.Send(new ShowNotificationCommand() { Notification = clipboardNotification });
        }
        else
        {
            NotificationBase clipboardNotification = new FileOperationSuccess("l_PublicLink", "FILE600");
            if (!publicLinkCreationIsSuccess)
            {
                clipboardNotification = new FileOperationError("l_PublicLink", "Error");
            }
            await _mediator.Send(new ShowNotificationCommand() { Notification = clipboardNotification });
        }
        PublicLinkWindow?.Close();
    }


    public void OnLoad()
    {
        var publicLinkSettings = CompanySettings?.PublicLinkSettings?.Enabled ?? false;

        // Clearing these through their setters also clears the related error messages and border
        // colours.
        PersonalMessage = string.Empty;
        PasswordEnabled = false;
        EmailEnabled = false;
        Password = string.Empty;
        EmailInput = string.Empty;


        PopulateExpirationOptions();
        // With company settings the company default expiration is preselected; if no remaining
        // option has that value the selection is null and the picker stays off.
        SelectedExpirationOption = CompanySettings != null ? ExpirationOptions.FirstOrDefault(eo => eo.Value == CompanySettings.CompanyDefault.PublicLinkExpireDefault) : ExpirationOptions.FirstOrDefault();

        LinkTypeIsVisible = publicLinkSettings;
        PopulateLinkTypeOptions();
        // The first link type is PreviewDownload, so the download limit starts enabled.
        SelectedLinkTypeOption = LinkTypeOptions.FirstOrDefault();

        DownloadLimitIsVisible = publicLinkSettings;
        PopulateDownloadLimitOptions();
        // Selecting the last entry gives -1 when no company limit applies, or the highest allowed
        // limit otherwise.
        SelectedDownloadLimitOption = DownloadLimitOptions.LastOrDefault();

        CheckBoxVisible = publicLinkSettings;

        // Recipients are cleared last so a reopened dialog never shows addresses from an earlier
        // use.
        Emails.Clear();
    }

    public void Input(KeyRoutedEventArgs keyArgs)
    {
        var enterKeyIsPressed = keyArgs.Key == VirtualKey.Enter;

        // Any key other than Enter, or Enter on a blank field, only hides the email error while
        // the user types.
        if (!enterKeyIsPressed || (enterKeyIsPressed && string.IsNullOrWhiteSpace(EmailInput)))
        {
            EmailErrorMessage = string.Empty;
            IsEmailErrorMessageVisible = Visibility.Collapsed;
            return;
        }

        try
        {
            // MailAddress is used only for its format check: it throws FormatException for text it
            // cannot parse as an address.
            var _ = new MailAddress(EmailInput!);

            if (Emails != null && Emails.Count < MaxNumberOfEmails)
            {
                // The duplicate check compares strings exactly, so addresses differing only in
                // letter case are both accepted.
                if (!Emails.Any(e => e.Email == EmailInput))
                {
                    Emails.Add(new EmailItem(EmailInput, RemoveEmailCommand));
                    EmailInput = string.Empty;
                    EmailErrorMessage = string.Empty;
                    // Reassigning the same collection runs the Emails setter, which raises a
                    // change notification for Emails.
                    Emails = _emails;
                }
                else
                {
                    EmailErrorMessage = _languageLabelService.GetTranslation("l_EmailInUse");
                }
            }
            else
            {
                // Reached once 100 addresses are in the list; the typed text stays in the field.
                EmailErrorMessage = _languageLabelService.GetTranslation("max_emails");
            }
        }
        catch (FormatException)
        {
            EmailErrorMessage = _languageLabelService.GetTranslation("l_InvalidEmail");
        }

        // The error row is shown only when one of the branches above left a message.
        IsEmailErrorMessageVisible = string.IsNullOrEmpty(EmailErrorMessage) ? Visibility.Collapsed : Visibility.Visible;
    }

    private void PopulateDownloadLimitOptions()
    {
        // A missing company setting counts as -1, which offers every option including -1.
        var downloadLimit = CompanySettings?.CompanyDefault.PublicLinkDownloadLimit ?? -1;

        DownloadLimitOptions.Clear();

        if (downloadLimit == -1)
        {
            DownloadLimitOptions.AddRange(_possibleDownloadLimitOptions);
        }
        else
        {
            // Example: limit 5 keeps 1 to 5 and also -1, since -1 <= 5, so -1 is removed next and
            // the list ends at 5.
            DownloadLimitOptions.AddRange(_possibleDownloadLimitOptions.Where(dlo => dlo.Value <= downloadLimit));

            var unlimitedDownloadLimitOptionIfExists = DownloadLimitOptions.FirstOrDefault(dlo => dlo.Value == -1);

            if (unlimitedDownloadLimitOptionIfExists != null)
            {
                DownloadLimitOptions.Remove(unlimitedDownloadLimitOptionIfExists);
            }
        }
    }

    private void PopulateLinkTypeOptions()
    {
        LinkTypeOptions.Clear();

        LinkTypeOptions.AddRange(_possibleLinkTypeOptions);
    }

    private void PopulateExpirationOptions()
    {
        var enforcePublicLinkExpireDefault = CompanySettings?.CompanyDefault.EnforceDefault ?? false;
        var maxDays = CompanySettings?.CompanyDefault.PublicLinkExpireDefault ?? -1;

        ExpirationOptions.Clear();

        // Options are trimmed only when a default is enforced and that default is not -1.
        if (!enforcePublicLinkExpireDefault || maxDays == -1)
        {
            ExpirationOptions.AddRange(_possibleExpirationOptions);
        }
        else
        {
            // Example: maximum 14 keeps 1, 7, 14, -1 and -2; -1 is then removed, so -2 stays and a
            // custom date can still be picked.
            ExpirationOptions.AddRange(_possibleExpirationOptions.Where(eo => eo.Value <= maxDays));

            var unlimitedExpirationIfExists = ExpirationOptions.FirstOrDefault(eo => eo.Value == -1);

            if(unlimitedExpirationIfExists != null)
            {
                ExpirationOptions.Remove(unlimitedExpirationIfExists);
            }
        }
    }

    private int CalculateDaysToExpire()
    {
        try
        {
            // With no selection the company default is used, or -1 when there are no company
            // settings.
            if (SelectedExpirationOption == null)
            {
                return CompanySettings?.CompanyDefault.PublicLinkExpireDefault ?? -1;
            }

            // If -2 is selected without a date, this branch is skipped and -2 itself is returned
            // below; AreFormFieldsValid blocks that case when the picker is enabled.
            if(SelectedExpirationOption!.Value == -2 && _selectedExpirationDate.HasValue)
            {
                var today = DateTime.Today;

                var diff = _selectedExpirationDate.Value - today;

                // Days keeps only whole days of the difference from today's midnight, so a picked
                // date tomorrow gives 1 and any time of day is dropped.
                return diff.Days;
            }

            return SelectedExpirationOption.Value;
        }
        catch { }

        return -1;
    }

    private bool AreFormFieldsValid()
    {
        // Every check runs, with no early return, so all missing fields show their messages at
        // once.
        var fieldsAreValid = true;

        if (PasswordEnabled)
        {
            // A password made only of spaces counts as missing.
            if (string.IsNullOrEmpty(Password) || string.IsNullOrWhiteSpace(Password))
            {
                PasswordErrorMessage = _languageLabelService.GetTranslation("l_MissingPassword");
                fieldsAreValid = false;
            }
        }

        // Sending to recipients needs at least one address in the list; typed text that was not
        // confirmed with Enter does not count.
        if (EmailEnabled && Emails.Count == 0)
        {
            EmailErrorMessage = _languageLabelService.GetTranslation("l_EmptyEmailWarning");
            IsEmailErrorMessageVisible = string.IsNullOrEmpty(EmailErrorMessage) ? Visibility.Collapsed : Visibility.Visible;
            fieldsAreValid = false;
        }

        // A missing date matters only while the custom date option has the picker enabled.
        if (IsDatePickerEnabled)
        {
            if (!SelectedExpirationDate.HasValue)
            {
                SelectedDateErrorMessage = _languageLabelService.GetTranslation("l_expiryDateNotSelected");
                fieldsAreValid = false;
            }
        }

        return fieldsAreValid;
    }

    private void ClearErrorMessages()
    {
        PasswordErrorMessage = string.Empty;
        SelectedDateErrorMessage = string.Empty;
        EmailErrorMessage = string.Empty;
    }

    /// <summary>
    /// Closes the window without sending anything; form values stay until the next OnLoad resets
    /// them.
    /// </summary>
    public void CancelButton()
    {
        ClearErrorMessages();

        ResetInputStyle();

        PublicLinkWindow?.Close();
    }

    private void ResetInputStyle()
    {
        InputBorderColor = NeutralColorCode;
    }

    private void RemoveMail(EmailItem? emailItem)
    {
        // The Contains check makes a repeated or stale remove request do nothing.
        if (Emails.Contains(emailItem))
        {
            Emails.Remove(emailItem);
        }
    }
}
