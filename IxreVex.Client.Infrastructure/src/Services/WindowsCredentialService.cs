/*
 * Stores, loads and deletes a refresh token in the Windows Credential Manager through the
 * CredentialManagement library. The token is compressed with DataProtection before saving and
 * decompressed on load, and a null target falls back to DefaultTarget. Save and delete log and
 * rethrow errors, while load returns null on any failure.
 */
using CredentialManagement;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Infrastructure.Helpers;
using IxreVex.Client.Infrastructure.Interfaces;
using System;

namespace IxreVex.Client.Infrastructure.Services;
public class WindowsCredentialService : IWindowsCredentialService
{
    private const string DefaultTarget = "IxreVexNew"; // Default credential target
    private readonly ILogger<WindowsCredentialService> _logger;

    public WindowsCredentialService(ILogger<WindowsCredentialService> logger)
    {
        _logger = logger;
    }

    public void SaveCredentials(string refreshToken, string target)
    {
        try
        {
            // Compress refresh token for credentials store
            var compressedRefreshToken = DataProtection.CompressString(refreshToken);

            var credential = new Credential
            {
                Target = target ?? DefaultTarget,
                Username = "RefreshToken",
                Password = compressedRefreshToken,
                PersistanceType = PersistanceType.Enterprise
            };
            credential.Save();
            _logger.LogInformation("Credentials saved to credentials store");
        }
        catch (Exception e)
        {
            _logger.LogError(e, $"Error while saving credentials: {e.Message},expcetion {e}");
            throw e;
        }
    }

    public CredentialsDTO GetCredentials(string target)
    {
        try
        {
            var credential = new Credential
            {
                Target = target ?? DefaultTarget
            };

            bool result = credential.Load();
            if (!result)
            {
                // Null means no credential exists for the target; callers also get null when
                // decompression fails, as with a password not written by SaveCredentials.
                return null;
            }
            var credentialsDTO = new CredentialsDTO()
            {
                Password = DataProtection.DecompressString(credential.Password)
            };
            return credentialsDTO;
        }
        catch (Exception)
        {
            return null;
        }
    }

    public void DeleteCredentials(string target)
    {
        try
        {
            var credential = new Credential
            {
                Target = target ?? DefaultTarget
            };
            credential.Delete();
            _logger.LogInformation("Credentials deleted from credentials store");
        }
        catch (Exception e)
        {
            _logger.LogError(e, $"Error while deleting credentials: {e.Message},expcetion {e}");
            throw e;
        }
    }
}
