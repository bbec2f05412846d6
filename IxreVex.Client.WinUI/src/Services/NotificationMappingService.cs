using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Models.Toasts;
using IxreVex.Client.Common.Services;
using IxreVex.Client.WinUI.Interfaces;
using Microsoft.Toolkit.Uwp.Notifications;
using Windows.UI.Notifications;

namespace IxreVex.Client.WinUI.Services;

/// <summary>
/// The mapping service for notifications
/// </summary>
/// <remarks>
/// Constructor for NotificationMappingService
/// </remarks>
/// <param name="localizationService">The localization service</param>
public class NotificationMappingService(ILocalizationService localizationService) : INotificationMappingService
{
    /// <summary>
    /// The localization service for localization of notifications
    /// </summary>
    private readonly ILocalizationService _localizationService = localizationService;

    /// <summary>
    /// The name of the application
    /// </summary>
    private string APP = SkinningService.LoadConfig().ProductName;

    /// <summary>
    /// Splits multi-word keys so each word is looked up on its own in LocalizeText.
    /// </summary>
    private const char DELIMITER = ' ';

    /// <summary>
    /// Maps an internal notification to a desktop toast notification
    /// </summary>
    /// <param name="notification">The notification to map</param>
    /// <returns>The desktop toast notification</returns>
    public ToastNotification MapInternalNotificationToDesktopNotification(in NotificationBase notification)
    {
        // Setting the branding
        notification.SetBranding(APP);

        // Initializing a new ToastContentBuilder instance
        ToastContentBuilder builder = new();

        try
        {
            // Activating the toast passes action=openSysTray back to the app.
            builder.AddArgument("action", "openSysTray");
            builder.AddAppLogoOverride(new Uri($"ms-appx://{notification.Icon}"));
            // The group header is always localized, whatever IsLocalizedStrings says.
            builder.AddHeader(notification.Group, LocalizeText(notification.Group, true), "action");
            builder.AddText(LocalizeText(notification.Title, notification.IsLocalizedStrings));
            
            // Add messages
            foreach (string? message in notification.Messages)
            {
                builder.AddText(LocalizeText(message, notification.IsLocalizedStrings));
            }
            
            // Add attribution text
            builder.AddAttributionText(notification.Branding);

        }
        catch (Exception)
        {
            throw;
        }
        

        // Tag and Group let the system identify the toast; a Critical severity gives it high priority.
        return new ToastNotification(builder.GetToastContent().GetXml()) 
        { 
            Tag = notification.Tag,
            Group = notification.Group,
            Priority = notification.Severity == NotificationSeverity.Critical ? ToastNotificationPriority.High : ToastNotificationPriority.Default
        };

    }

    /// <summary>
    /// Localizes a given text if necessary
    /// </summary>
    /// <param name="text">The text to localize</param>
    /// <param name="isLocalized">Whether the text is already localized</param>
    /// <returns>The localized text</returns>
    private string LocalizeText(string? text, bool isLocalized)
    {
        if (!isLocalized)
        {
            // Text that is not to be localized, null included, is returned unchanged.
            return text!;
        }

        if (string.IsNullOrWhiteSpace(text))
        {
            return text!;
        }

        // If it there si no space, return the localized text without splititng the string
        if (text.IndexOf(DELIMITER) == -1)
        {
            // A single word is used as one localization key.
            return _localizationService[text];
        }

        // Localize each part of the text separately if there is space
        string[] parts = text.Split(DELIMITER, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < parts.Length; i++)
        {
            parts[i] = _localizationService[parts[i]];
        }
        // Example: "a  b" splits into "a" and "b", each is looked up, and they are joined with one
        // space, so repeated spaces collapse.
        return string.Join(DELIMITER, parts);
    }
}
