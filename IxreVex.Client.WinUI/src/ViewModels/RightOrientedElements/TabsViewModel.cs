/*
 * Manages the four right-side tabs and which one is active. The tabs are created in a fixed order
 * from resource keys, each colored from the skinning config. Every selection, by command or by
 * SetDefaultActiveTab, goes through SelectTab, which honors a pending ForceSelectedTab once. The
 * SelectedTab setter then flips the IsActive flags and publishes ActiveTabChangedEvent.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using Prism.Events;
using IxreVex.Client.Common.Services;
using IxreVex.Client.WinUI.Events;
using IxreVex.Client.WinUI.Models;
using IxreVex.Client.WinUI.ViewModels.Bases;
using Microsoft.Extensions.Logging;

namespace IxreVex.Client.WinUI.ViewModels.RightOrientedElements
{
    public class TabsViewModel : PageViewModel
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ILogger<TabsViewModel> _logger;
        private TabItem _selectedTab;

        public ObservableCollection<TabItem> Tabs { get; }

        public TabItem SelectedTab
        {
            get => _selectedTab;
            set
            {
                if (_selectedTab != value)
                {
                    // Clears the flag on the previous tab so it doesn't stay marked active next to
                    // the new one.
                    if (_selectedTab != null)
                    {
                        _selectedTab.IsActive = false;
                    }

                    _selectedTab = value;

                    if (_selectedTab != null)
                    {
                        _selectedTab.IsActive = true;
                    }

                    OnPropertyChanged(nameof(SelectedTab));
                    // Sent after the flags are updated; choosing the same tab again, including
                    // null to null, sends nothing.
                    PublishActiveTabChangeEvent(SelectedTab);
                    _logger.LogInformation($"TabsViewModel changed to: {SelectedTab}");
                }
            }
        }

        public ICommand SelectTabCommand { get; }

        public TabsViewModel(IEventAggregator eventAggregator, ILogger<TabsViewModel> logger)
        {
            _eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            var config = SkinningService.LoadConfig();

            // Names are resource keys, and SetDefaultActiveTab relies on index 0 being the share
            // view tab.
            Tabs = new ObservableCollection<TabItem>
            {
                new TabItem{Name = "l_ShareView", HexColor = config.Color},
                new TabItem{Name = "l_SessionLog", HexColor = config.Color},
                new TabItem{Name = "l_FailedFiles", HexColor = config.Color},
                new TabItem{Name = "l_SettingsHeader", HexColor = config.Color}
            };

            SelectTabCommand = new RelayCommand<TabItem>(SelectTab);
        }

        private void SelectTab(TabItem tab)
        {
            _logger.LogInformation($"Selected tab: {tab}");
            // Matching is by name, so a forced tab object from elsewhere still maps to the item in
            // this collection; a null ForceSelectedTab or an unknown name falls back to the
            // clicked tab.
            var forceTab = Tabs.Where(t => t.Name == ForceSelectedTab?.Name).FirstOrDefault();
            SelectedTab = forceTab ?? tab;
            // The override is consumed once, so the next selection follows the user's choice.
            ForceSelectedTab = null;
        }

        private void PublishActiveTabChangeEvent(TabItem tab)
        {
            _eventAggregator.GetEvent<ActiveTabChangedEvent>().Publish(tab);
        }

        public void SetDefaultActiveTab()
        {
            _logger.LogInformation("Set default active tab", []);
            // Because it goes through SelectTab, a pending forced tab takes precedence over the
            // first tab.
            SelectTab(Tabs[0]);
        }
    }
}
