namespace IxreVex.Client.Infrastructure.Interfaces;

using IxreVex.Client.Common.Enums;

/// <summary>Keeping track over how long we should keep versions.
/// Also responsible for putting it in the registry
/// </summary>
public interface IKeepPeriodHandleService
{
	/// <summary>
	/// Get the value as a string.
	/// Such as NinetyDays, Forever, NoHistory
	/// </summary>
	string KeepPeriodAsString { get; }

	/// <summary>
	/// Get the enum value. To easier perform comparisons
	/// </summary>
	KeepPeriodType KeepPeriodAsEnum { get; }

	/// <summary> Call on app start
	///  Fetch the value from the registry
	/// </summary>
	Task InitializeKeepPeriodAsync();

	/// <summary> Set a new value
	/// </summary>
	/// <param name="newValue">The new value</param>
	Task SetKeepPeriodAsync(string newValue);
}
