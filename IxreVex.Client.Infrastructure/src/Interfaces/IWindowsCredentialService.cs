namespace IxreVex.Client.Infrastructure.Interfaces;

using IxreVex.Client.Common.Models.DTOs;

/// <summary>Windows Credential Manager. For storing Refresh Tokens in encrypted form.</summary>
public interface IWindowsCredentialService
{
	/// <summary> Save new credentials.
	/// Will overwrite earlier ones without telling
	/// </summary>
	/// <param name="refreshToken">Refresh Token to store in encrypted form</param>
	/// <param name="target">Target (Optional, primarily used for testing).</param>
	void SaveCredentials(string refreshToken, string target = null);

	/// <summary>Fetch credentials</summary>
	/// <param name="target">Target (Optional, primarily used for testing).</param>
	CredentialsDTO GetCredentials(string target = null);

	/// <summary>Delete credentials</summary>
	/// <param name="target">Target (Optional, primarily used for testing).</param>
	void DeleteCredentials(string target = null);
}
