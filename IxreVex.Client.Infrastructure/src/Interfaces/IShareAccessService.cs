namespace IxreVex.Client.Infrastructure.Interfaces;

using IxreVex.Client.Common.Enums.Shares;

/// <summary>Making sure the icon overlay handlers knows who you are </summary>
public interface IShareAccessService
{
	/// <summary>Write name (email) in the registry. To make IconOverlayHandlers less dependent on creating a HttpClient</summary>
	/// <param name="directoryPath">Share / directory path</param>
	/// <param name="shareAssociationType">What type is the current user</param>
	Task UpdateShareAccess(string directoryPath, ShareAssociationType shareAssociationType);
}
