namespace IxreVex.Client.Infrastructure.Interfaces;

/// <summary>
/// Service to handle methods in the registry
/// </summary>
public interface IRegistryService
{
	/// <summary> Add to registry
	///  Used when installing the app, adding the IxreVex links and folder
	/// </summary>
	/// <param name="pathToRegistry">Path for where to place the folder in registry</param>
	/// <param name="registryName">RegistryName for the folder added</param>
	/// <param name="registryValue">The registry value to add to the folder</param>
	Task<bool> AddOrUpdateRegistryValue(string pathToRegistry, string registryName, string registryValue);

	/// <summary> Remove a value from the registry
	///  Used when desktop client is uninstalled.
	/// </summary>
	/// <param name="pathToRegistry">Path to where the registry value is</param>
	/// <param name="registryName">The name of the registry value to remove</param>
	Task<bool> RemoveRegistryValue(string pathToRegistry, string registryName);

	/// <summary> Check if value exists or not
	///  Meant to be used from IconOverlayHandlers.
	///  For speed, this one is optimized for speed (opening and closing in same method)
	/// </summary>
	/// <param name="pathToRegistry">Path to the folder that contains the registry value we care about</param>
	/// <param name="registryName">Name of the registry value we care about</param>
	Task<bool> RegistryValueExists(string pathToRegistry, string registryName);
}
