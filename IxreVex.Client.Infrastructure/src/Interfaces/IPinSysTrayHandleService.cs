namespace IxreVex.Client.Infrastructure.Interfaces;

/// <summary>Service for 
/// Pinned in system tray or not.
/// Has to be pinned, to not go out of business
/// </summary>
public interface IPinSysTrayHandleService
{
	/// <summary> True if pinned in SysTray.
	/// False if not pinned for SysTray (meaning go out of business)
	/// </summary>
	bool SysTrayPinned { get; }

	/// <summary> Call on app start
	///  Fetch the value from the registry
	/// </summary>
	Task InitializeSysTrayPinnedAsync();

	/// <summary>
	/// Set Pinnes status. If Pinned, it is here to stay. If not, it will stop working 
	/// </summary>
	/// <param name="newValue">The new value</param>
	Task SetSysTrayPinnedAsync(bool newValue);
}
