/*
 * Holds the signed-in user's profile and which left-side panel is shown. On activation it fetches
 * the local user through MediatR and loads the profile picture from the path given by FilePaths,
 * falling back to a bundled avatar if that image can't be read. Panel switching goes from the
 * command's string parameter to ActiveLeftSideView, whose setter publishes a
 * LeftSideViewChangedEvent through the Prism event aggregator for other view models to react to.
 */
using CommunityToolkit.Mvvm.Input;
using Prism.Events;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.WinUI.Events;
using IxreVex.Client.WinUI.Models;
using IxreVex.Client.WinUI.ViewModels.Bases;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Common.Helpers;
using MediatR;
using IxreVex.Client.Core.Controls.Queries.Users;
using IxreVex.Client.Common.Enums;
using Windows.Storage;
using Windows.Storage.Streams;
using WinUIEx;
using IxreVex.Client.WinUI.Interfaces;

namespace IxreVex.Client.WinUI.ViewModels.LeftOrientedElements
{
    public class ProfileViewModel : PageViewModel
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ILogger<ProfileViewModel> _logger;
        private readonly IMediator _mediator;

        private UserDto _user;
        public UserDto User
        {
            get => _user;
            set
            {
                // Stores, notifies and logs on every set, even when the value is unchanged;
                // FullName is not notified here, LoadProfileAsync raises that separately.
                _user = value;
                OnPropertyChanged(nameof(User));
                _logger.LogInformation("User data changed");
            }
        }

        private BitmapImage _profilePicture;
        public BitmapImage ProfilePicture
        {
            get => _profilePicture;
            set
            {
                _profilePicture = value;
                OnPropertyChanged(nameof(ProfilePicture));
            }
        }

        private LeftSideView _activeLeftSideView;
        public LeftSideView ActiveLeftSideView
        {
            get => _activeLeftSideView;
            set
            {
                // The guard keeps a repeat choice of the same panel from publishing the event
                // again.
                if (_activeLeftSideView != value)
                {
                    _activeLeftSideView = value;
                    // The event goes out before the binding notification, once the new value is
                    // already stored.
                    OnActiveLeftSideViewChanged(value);
                    OnPropertyChanged(nameof(ActiveLeftSideView));
                    _logger.LogInformation("LeftSideView changed");
                }
            }
        }

        public IRelayCommand SwitchLeftSideViewCommand { get; }
        public IAsyncRelayCommand LogoutCommand { get; }

        /// <summary>
        /// With no user this yields a single space, because string concatenation treats null as
        /// empty.
        /// </summary>
        public string FullName => User?.FirstName + " " + User?.LastName;

        public ProfileViewModel(IMediator mediator, IEventAggregator eventAggregator, INavigationService navigationService, ILogger<ProfileViewModel> logger)
        {
            _mediator = mediator;
            _eventAggregator = eventAggregator;
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // Logout is always called with the Failed state and the flag set to true.
            LogoutCommand = new AsyncRelayCommand(()=>Logout(AuthenticationState.Failed, true));
            SwitchLeftSideViewCommand = new RelayCommand<string>(SwitchLeftSideView);
        }

        /// <summary>
        /// Being async void, its caller can't await it; LoadProfileAsync catches its own
        /// exceptions.
        /// </summary>
        protected override async void OnActivated()
        {
            await LoadProfileAsync();
        }
        public async Task LoadProfileAsync()
        {
            _logger.LogInformation("Loading profile...");

            try
            {
                var data = await _mediator.Send(new GetLocalUserQuery());
                // A null result keeps the previous User and picture.
                if (data != null)
                {
                    User = data;
                    // The full path is split into folder and file name because LoadImageAsync
                    // opens the folder first and then the file inside it.
                    var profilePicturePathFileinfo = new FileInfo(FilePaths.GetProfilePicturePath());
                    ProfilePicture = await LoadImageAsync(profilePicturePathFileinfo.DirectoryName, profilePicturePathFileinfo.Name);
                }

                // Raised even when no user came back, so the bound name refreshes from whatever
                // User currently holds.
                OnPropertyChanged(nameof(FullName));
            }
            catch (Exception ex)
            {
                _logger.LogError("Exception while loading profile: " + ex.Message, ex);
            }
        }

        public async Task<BitmapImage> LoadImageAsync(string folderPath, string fileName)
        {
            try
            {
                // A missing folder or file, or an image that fails to decode, ends in the catch
                // below and yields the default avatar.
                StorageFolder profilePath = await StorageFolder.GetFolderFromPathAsync(folderPath);
                var file = await profilePath.GetFileAsync(fileName);

                IRandomAccessStreamWithContentType fileStream = null;

                try
                {
                    // The finally block disposes the stream whether decoding succeeds or throws.
                    fileStream = await file.OpenReadAsync();
                    BitmapImage logo = new();
                    await logo.SetSourceAsync(fileStream);
                    return logo;
                }
                finally
                {
                    // Manually dispose of the file stream
                    fileStream?.Dispose();
                }
            }
            catch (Exception)
            {
                //error on loading image, set default Avatar.png
                return new BitmapImage(new Uri("ms-appx:///Assets/Avatar.png"));
            }
        }

        private void SwitchLeftSideView(string parameter)
        {
            _logger.LogInformation("Swich view: " + parameter);
            // Matching is by enum member name, so "About" selects LeftSideView.About; any other
            // string is ignored and leaves the panel unchanged.
            switch (parameter)
            {
                case nameof(LeftSideView.About):
                    ActiveLeftSideView = LeftSideView.About;
                    break;
                case nameof(LeftSideView.Storage):
                    ActiveLeftSideView = LeftSideView.Storage;
                    break;
            }
        }

        private void OnActiveLeftSideViewChanged(LeftSideView value)
        {
            _eventAggregator.GetEvent<LeftSideViewChangedEvent>().Publish(value);
        }


    }
}
