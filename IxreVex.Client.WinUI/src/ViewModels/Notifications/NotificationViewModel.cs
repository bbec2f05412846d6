/*
 * Holds one notification's title, texts, icon and progress flag for binding, and each setter
 * raises a change notification only when the value actually differs. Update copies the title,
 * texts and icon from another instance. That lets an existing notification be refreshed in place,
 * so the UI stays bound to the same object.
 */
using System.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Common.Enums;

namespace IxreVex.Client.WinUI.ViewModels.Notifications
{
    public class NotificationViewModel : ObservableRecipient, INotifyPropertyChanged
    {
        public string Id { get; private set; }

        /// <summary>
        /// The null! only silences nullable warnings; the fields stay null until first assigned.
        /// </summary>
        private string _title = null!;
        public string Title
        {
            get => _title;
            set
            {
                if (value != _title)
                {
                    _title = value;
                    OnPropertyChanged(nameof(Title));
                }
            }
        }

        private string _text1 = null!;
        public string Text1
        {
            get => _text1;
            set
            {
                if (value != _text1)
                {
                    _text1 = value;
                    OnPropertyChanged(nameof(Text1));
                }
            }
        }

        private string _text2 = null!;
        public string Text2
        {
            get => _text2;
            set
            {
                if (value != _text2)
                {
                    _text2 = value;
                    OnPropertyChanged(nameof(Text2));
                    // RowSpanForText is derived from Text2, so its binding is told to refresh as
                    // well.
                    OnPropertyChanged(nameof(RowSpanForText));
                }
            }
        }
        private string _icon = null!;
        public string Icon
        {
            get => _icon;
            set
            {
                if (value != _icon)
                {
                    _icon = value;
                    OnPropertyChanged(nameof(Icon));
                }
            }
        }

        /// <summary>
        /// Lets the first line span both rows when there is no second line; Text2 of "" or " "
        /// gives 2, "Done" gives 1.
        /// </summary>
        public int RowSpanForText => string.IsNullOrWhiteSpace(Text2) ? 2 : 1;

        private bool _isIndeterministic = false;
        public bool IsIndeterministicProgress
        {
            get => _isIndeterministic;
            set
            {
                if (_isIndeterministic != value)
                {
                    _isIndeterministic = value;
                    OnPropertyChanged(nameof(IsIndeterministicProgress));
                }
            }
        }

        public NotificationSeverity NotificationSeverity { get; private set; }

        /// <summary>
        /// The progress flag, severity and Id are not copied, and a null argument throws on the
        /// first read.
        /// </summary>
        public void Update(NotificationViewModel newNotificationData)
        {
            Title = newNotificationData.Title;
            Text1 = newNotificationData.Text1;
            Text2 = newNotificationData.Text2;
            Icon = newNotificationData.Icon;
        }
    }
}
