/*
 * Supplies the storage usage pie for the local tab from the storage usage service's snapshot of
 * total size and size on disk. A refresh sets formatted size texts, two localized tooltips and a
 * clamped fraction string for the pie. Refreshes come from selecting the first tab in the
 * constructor, from OnLoad and from share-disk-usage notifications. Notification refreshes go
 * through a three-second debouncer and are applied on the UI thread through the dispatcher queue
 * that OnLoad captures. The only tab created is "l_Local".
 */
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Common.Enums.Shares;
using IxreVex.Client.Common.Models;
using IxreVex.Client.Common.Services;
using IxreVex.Client.Core;
using IxreVex.Client.Core.Interfaces;
using IxreVex.Client.WinUI.Helpers;
using IxreVex.Client.WinUI.Interfaces;
using IxreVex.Client.WinUI.Models;
using IxreVex.Client.WinUI.ViewModels.Bases;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Microsoft.UI.Dispatching;

namespace IxreVex.Client.WinUI.ViewModels.LeftOrientedElements;

public class StorageViewModel : PageViewModel
{
	private readonly IMediator _mediator;
	private readonly ILogger<StorageViewModel> _logger;
	private readonly INotificationHandlerService _notificationHandlerService;
	private DispatcherQueue _dispatcherQueue;

	/// <summary>
	/// Created with a span of PirReloadDebounceTimer seconds, which is 3.
	/// </summary>
	private readonly Debouncer _debouncer;
	private readonly ILocalizationService _localizationService;
	private readonly IStorageUsageService _storageUsageService;
	private const int PirReloadDebounceTimer = 3;

	/// <summary>
	/// These setters return early when the value is unchanged, so a refresh that produces equal
	/// figures raises no PropertyChanged.
	/// </summary>
	private string _downloadedText = "0";
	public string DownloadedSpaceText
	{
		get => _downloadedText;
		set
		{
			if (value == _downloadedText)
			{
				return;
			}

			_downloadedText = value;
			OnPropertyChanged(nameof(DownloadedSpaceText));
		}
	}

	private string _totalSpaceText = "0";
	public string TotalSpaceText
	{
		get => _totalSpaceText;
		set
		{
			if (value == _totalSpaceText)
			{
				return;
			}

			_totalSpaceText = value;
			OnPropertyChanged(nameof(TotalSpaceText));
		}
	}

	private string _pieTotalSpacePercent = "0";
	public string PieTotalSpacePercent
	{
		get => _pieTotalSpacePercent;
		set
		{
			if (value == _pieTotalSpacePercent)
			{
				return;
			}

			_pieTotalSpacePercent = value;
			OnPropertyChanged(nameof(PieTotalSpacePercent));
		}
	}

	private string _pieTotalSpaceTooltipText = "";
	public string PieTotalSpaceTooltipText
	{
		get => _pieTotalSpaceTooltipText;
		set
		{
			if (value == _pieTotalSpaceTooltipText)
			{
				return;
			}

			_pieTotalSpaceTooltipText = value;
			OnPropertyChanged(nameof(PieTotalSpaceTooltipText));
		}
	}

	private string _pieFreeSpaceTooltipText = "0";
	public string PieFreeSpaceTooltipText
	{
		get => _pieFreeSpaceTooltipText;
		set
		{
			if (value == _pieFreeSpaceTooltipText)
			{
				return;
			}

			_pieFreeSpaceTooltipText = value;
			OnPropertyChanged(nameof(PieFreeSpaceTooltipText));
		}
	}

	public ObservableCollection<TabItem> Tabs { get; set; }
	private TabItem _selectedTab;
	public TabItem SelectedTab
	{
		get => _selectedTab;
		set
		{
			if (_selectedTab != value)
			{
				// The previous tab is marked inactive and the new one active; both receive the
				// current ColorBrush.
				if (_selectedTab != null)
				{
					_selectedTab.IsActive = false;
					_selectedTab.HexColor = ColorBrush;
				}

				_selectedTab = value;
				if (_selectedTab != null)
				{
					_selectedTab.IsActive = true;
					_selectedTab.HexColor = ColorBrush;
				}

				OnPropertyChanged(nameof(SelectedTab));
			}
		}
	}

	private string _colorBrush;
	public string ColorBrush
	{
		get => _colorBrush;
		set
		{
			if (_colorBrush != value)
			{
				_colorBrush = value;
				OnPropertyChanged(nameof(ColorBrush));
			}
		}
	}

	public ICommand SelectPieTabCommand { get; }

	public StorageViewModel(
		IMediator mediator,
		ILogger<StorageViewModel> logger,
		INotificationHandlerService notificationHandlerService,
		ILocalizationService localizationService,
		IStorageUsageService storageUsageService)
	{
		_mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
		_logger = logger ?? throw new ArgumentNullException(nameof(logger));
		_notificationHandlerService = notificationHandlerService;
		_debouncer = new Debouncer(TimeSpan.FromSeconds(PirReloadDebounceTimer));
		_localizationService = localizationService;
		_storageUsageService = storageUsageService;

		if (SkinningConfig == null)
		{
			SkinningConfig = SkinningService.LoadConfig();
		}

		// Set before the tabs are created and selected so the first tab already gets the skin
		// colour.
		ColorBrush = SkinningConfig.Color;
		SelectPieTabCommand = new RelayCommand<TabItem>(OnTabSelected);
		CreateTabs();
		// SelectedTab is still null here, so the name check in OnTabSelected passes and a first
		// refresh starts before OnLoad, applying values on the constructing thread.
		OnTabSelected(Tabs[0]);
		// The share id is ignored; any disk usage notification leads to a debounced refresh of the
		// whole pie.
		_notificationHandlerService.ShareDiskUsageUpdatedNotificationReceived += (sender, shareId) => UpdatePieChart();
	}

	public void OnLoad()
	{
		// OnLoad has to run on the UI thread, because the queue captured here is where debounced
		// refreshes are applied.
		_dispatcherQueue = DispatcherQueue.GetForCurrentThread();
		// Starts a refresh without waiting for it to complete.
		AddPieLocalChunks().GetAwaiter();
	}

	private void CreateTabs()
	{
		Tabs =
		[
			new TabItem()
			{
				Name = "l_Local"
			}
		];
	}

	private void OnTabSelected(TabItem tab)
	{
		// Compares by name, so selecting a tab with the current tab's name does nothing, and a
		// null tab is ignored while nothing is selected.
		if (string.Equals(tab?.Name, SelectedTab?.Name))
		{
			return;
		}

		SelectedTab = tab;
		_logger.LogInformation($"Selected Pie Data tab: {tab}.");
		AddPieLocalChunks().GetAwaiter();
	}

	private void UpdatePieChart()
	{
		_debouncer.Debounce(ExecuteUpdatePieChart, null);
	}

	private void ExecuteUpdatePieChart(object parameter)
	{
		// Passes true so the values are applied through the dispatcher queue.
		AddPieLocalChunks(true).GetAwaiter();
	}

	private async Task AddPieLocalChunks(bool reloadFromUiThread = false)
	{
		_logger.LogInformation("Starting to generate mock pie local data for storage visualization.");
		var (totalSize, _) = await _storageUsageService.GetSnapshot();
		var (_, totalSizeOnDisk) = await _storageUsageService.GetSnapshot();

		if (reloadFromUiThread)
		{
			// Before OnLoad has run there is no queue, and a debounced refresh is dropped without
			// updating anything.
			if (_dispatcherQueue == null)
			{
				return;
			}
			_dispatcherQueue.TryEnqueue(() => { UpdatePieValues(totalSize, totalSizeOnDisk); });
		}
		else
		{
			UpdatePieValues(totalSize, totalSizeOnDisk);
		}
		

		// On the dispatcher path this runs right after enqueueing, so the texts it prints may
		// still be the previous values.
		_logger.LogInformation($"Successfully generated pie local data. Total space of cloud: {TotalSpaceText}, Downloaded space: {DownloadedSpaceText}");
	}

	private void UpdatePieValues(long totalSize, long sizeOnDisk)
	{
		// Formatting or localization failures are logged instead of thrown, so a bad snapshot
		// leaves the previous values in place.
		try
		{
			UpdateSizeDisplayTexts(totalSize, sizeOnDisk);
	   		UpdateCustomPiePercentage(totalSize, sizeOnDisk);
		}
		catch (Exception ex)
		{
			_logger.LogError($"Failed to update pie. Message: {ex.Message}", ex);
		}
	}

	private void UpdateCustomPiePercentage(long totalSize, long sizeOnDisk)
	{
		// Example: total 1000 and 250 on disk gives 0.25, shown as "0.25"; 0 on disk is raised to
		// 0.001 and 1000 on disk is lowered to 0.9999.
		if (totalSize > 0)
		{
			double percent = (double)sizeOnDisk / totalSize;
			percent = Math.Max(0.001, percent);
			percent = Math.Min(0.9999, percent);
			PieTotalSpacePercent = Math.Round(percent, 4).ToString();
		}
		else
		{
			// An empty or zero total gives "0" without dividing.
			PieTotalSpacePercent = Math.Round(0.0d, 4).ToString();
		}
	}

	private void UpdateSizeDisplayTexts(long totalSize, long sizeOnDisk)
	{
		TotalSpaceText = UnitConverter.ConvertToAppropriateSize(totalSize).ToString();
		DownloadedSpaceText = UnitConverter.ConvertToAppropriateSize(sizeOnDisk).ToString();

		var downloaded = _localizationService["Downloaded"];
		var remaining = _localizationService["l_remaining"];
		PieTotalSpaceTooltipText = $"{downloaded}: {UnitConverter.ConvertToAppropriateSize(sizeOnDisk)}";
		// Math.Max keeps the remaining amount at zero or above; a total of 100 with 120 on disk
		// shows 0 remaining.
		PieFreeSpaceTooltipText = $"{remaining}: {UnitConverter.ConvertToAppropriateSize(Math.Max(0, totalSize - sizeOnDisk))}";
	}
}
