/*
 * Signs the user in through an OpenID Connect client that opens a browser, refreshes tokens, and
 * keeps the current token, claims and device id in memory for other code to read. Each successful
 * login or refresh stores the new refresh token through the Windows credential service.
 * GetAuthState uses that stored token to pick the startup state. Claims, user id and domains are
 * filled only after Authorize or RefreshAuthorization succeeds and come back empty or null before
 * that. The invalid_grant error maps to Blocked, other errors to Failed and exceptions to
 * Undetermined.
 */
using IdentityModel.Client;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using Microsoft.Extensions.Logging;
using IxreVex.Client.Common.Enums;
using IxreVex.Client.Common.Interfaces;
using IxreVex.Client.Common.Models.DTOs;
using IxreVex.Client.Common.Models.DTOs.Skinning;
using IxreVex.Client.Common.Services;
using IxreVex.Client.Infrastructure.Helpers;
using IxreVex.Client.Infrastructure.Interfaces;
using IxreVex.Client.Infrastructure.Models;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;

namespace IxreVex.Client.Infrastructure.Services;

public class AuthenticationService : IAuthenticationService
{
    /// <summary>
    /// Claim types looked up in the signed-in user's claims; sub is the standard OpenID Connect
    /// subject identifier, returned as the user id.
    /// </summary>
    private const string PrimaryDomainClaimType = "primary_domain";
    private const string DomainsClaimType = "domains";
    private const string UserIdClaimType = "sub";

    private readonly IAcrValuesBuilder _acrValuesBuilder;
    private readonly IWindowsCredentialService _windowsCredentialService;
    private readonly DeviceIdHelper _deviceIdHelper;
    private readonly IBrowser _authBrowser;
    private readonly OidcClient _oidcClient;
    private readonly ILogger<AuthenticationService> _logger;
    private readonly SkinningConfigDto _skinningConfig;
    private readonly IInternetConnectionMonitorService _internetConnectionMonitorService;

    /// <summary>
    /// Current session state, replaced on each successful login or refresh and reset by
    /// ClearAuthData.
    /// </summary>
    private TokenInfo _tokenInfo;
    private IEnumerable<Claim> _claims;
    private string _deviceId;

    public TokenInfo TokenInfo => _tokenInfo;
    public IEnumerable<Claim> Claims => _claims;
    public string DeviceId => _deviceId;

    public AuthenticationService(IBrowser authBrowser,
                                 IAcrValuesBuilder acrValuesBuilder,
                                 IWindowsCredentialService windowsCredentialService,
                                 ILogger<AuthenticationService> logger,
                                 DeviceIdHelper deviceIdHelper,
                                 IInternetConnectionMonitorService internetConnectionMonitorService)
    {
        _windowsCredentialService = windowsCredentialService ?? throw new System.ArgumentNullException(nameof(windowsCredentialService));
        _internetConnectionMonitorService = internetConnectionMonitorService ?? throw new System.ArgumentNullException(nameof(internetConnectionMonitorService));
        _acrValuesBuilder = acrValuesBuilder;
        _authBrowser = authBrowser;
        _deviceIdHelper = deviceIdHelper;
        _logger = logger;
        // Read once here; it supplies the authority for the client and the tenant values for
        // acr_values.
        _skinningConfig = SkinningService.LoadConfig();

        // Must run after _authBrowser and _skinningConfig are assigned, because CreateOidcClient
        // reads both.
        _oidcClient = CreateOidcClient();
        _tokenInfo = TokenInfo.Empty;
    }

    /// <summary>
    /// Uses a fixed authority when the skinning config gives none; offline_access in the scope asks
    /// the provider for the refresh token this service stores.
    /// </summary>
    private OidcClient CreateOidcClient() => new(new OidcClientOptions
    {
        Authority = string.IsNullOrEmpty(_skinningConfig.OidcAuthority) ? "https://auth-test.identity.example" : _skinningConfig.OidcAuthority,
        ClientId = "<client-id>",
        ClientSecret = "<client-secret>",
        Scope = "openid profile domain_api offline_access",
        RedirectUri = "ixrevex://signedin",
        Browser = _authBrowser
    });

    /// <summary>
    /// A stored refresh token decides the state: none means Failed, offline means AuthenticatedOffline
    /// without contacting the provider, otherwise a refresh is attempted.
    /// </summary>
    public async Task<AuthenticationState> GetAuthState()
    {
        var credential = _windowsCredentialService.GetCredentials();
        if (credential != null && !string.IsNullOrEmpty(credential.Password))
        {
            if (!_internetConnectionMonitorService.IsConnected)
            {
                return AuthenticationState.AuthenticatedOffline;
            }
            else
            {
                // Online with a stored token, the refresh decides the state: Authenticated,
                // Blocked, Failed or Undetermined.
                return await RefreshAuthorization(credential.Password);
            }
        }
        else
        {
            return AuthenticationState.Failed;
        }
    }

    public async Task<AuthenticationState> Authorize(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Authentication started");

        try
        {
            // A fresh device id is fetched on every login and read back through DeviceId on the
            // next line, so acr_values carry the current one.
            _deviceId = _deviceIdHelper.GetDeviceId();
            var acrValues = _acrValuesBuilder.BuildAcrValues(_skinningConfig, DeviceId);

            // Passed as a front-channel parameter, so it travels on the authorize request opened
            // in the browser.
            var extraParameters = new Dictionary<string, string> { { "acr_values", acrValues } };

            var loginRequest = new LoginRequest { FrontChannelExtraParameters = new Parameters(extraParameters) };
            var loginResult = await _oidcClient.LoginAsync(loginRequest, cancellationToken);

            if (string.IsNullOrEmpty(loginResult.Error))
            {
                // Claims here come from the login result's user; the refresh path instead decodes
                // them from the access token.
                _tokenInfo = new TokenInfo(loginResult.AccessToken, loginResult.RefreshToken, loginResult.AccessTokenExpiration);
                _claims = loginResult.User.Claims;
                _windowsCredentialService.SaveCredentials(loginResult.RefreshToken);
                _logger.LogInformation("Authentication success");
                return AuthenticationState.Authenticated;
            }
            else
            {
                // invalid_grant is reported as Blocked and any other error as Failed; the stored
                // credential is left untouched in both cases.
                if (loginResult.Error == "invalid_grant")
                {
                    _logger.LogError("Authentication blocked");
                    return AuthenticationState.Blocked;
                }
                _logger.LogError("Authentication failed");
                return AuthenticationState.Failed;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exception when making the login request");
            return AuthenticationState.Undetermined;
        }
    }

    public async Task<AuthenticationState> RefreshAuthorization(string refreshToken)
    {
        _logger.LogInformation("Refresh of Authorization token started");

        try
        {
            // A null or empty argument falls back to the refresh token held in the credential
            // store; if that is missing too, the state is Failed.
            if (string.IsNullOrEmpty(refreshToken))
            {
                _logger.LogInformation("Refresh token is null or empty, retreiving from credential manager");
                var storedCredential = _windowsCredentialService.GetCredentials();

                if (string.IsNullOrEmpty(storedCredential?.Password))
                {
                    _logger.LogInformation("Refresh token cannot be retreived from credential manager");
                    return AuthenticationState.Failed;
                }

                _logger.LogInformation("Refresh token successfully retreived from credential manager");
                refreshToken = storedCredential.Password;
            }

            _deviceId = _deviceIdHelper.GetDeviceId();

            var result = await _oidcClient.RefreshTokenAsync(refreshToken);

            if (string.IsNullOrEmpty(result.Error))
            {
                _tokenInfo = new TokenInfo(result.AccessToken, result.RefreshToken, result.AccessTokenExpiration);
                // The returned refresh token replaces the stored one, so the next GetAuthState
                // refreshes with the newest token.
                _windowsCredentialService.SaveCredentials(result.RefreshToken);
                // Claims are decoded from the access token payload; ReadJwtToken throws when the
                // token is not a JWT, and the catch then clears data and returns Undetermined.
                var handler = new JwtSecurityTokenHandler();
                var jwt = handler.ReadJwtToken(_tokenInfo.AccessToken);
                _claims = jwt.Claims;
                _logger.LogInformation("Refresh finished, Authentication success");
                return AuthenticationState.Authenticated;
            }
            else
            {
                // Blocked keeps the in-memory token and claims, while other errors clear them;
                // neither path deletes the stored credential.
                if (result.Error == "invalid_grant")
                {
                    _logger.LogError("Authentication blocked");
                    return AuthenticationState.Blocked;
                }
                ClearAuthData();
                _logger.LogError("Refresh finished, Authentication failed");
                return AuthenticationState.Failed;

            }
        }
        catch (Exception ex)
        {
            // Clears only in-memory data; the stored refresh token remains for a later attempt.
            ClearAuthData();
            _logger.LogError(ex, "Exception when refreshing token");
            return AuthenticationState.Undetermined;
        }
    }

    public async Task<bool> Logout()
    {
        try
        {
            // Credentials are deleted first; if that throws, in-memory data is not cleared and
            // false is returned.
            _windowsCredentialService.DeleteCredentials();
            ClearAuthData();
            _logger.LogInformation("User logged out");

            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exception while user logging out");
            return false;
        }
    }

    public async Task<List<ClaimDto>> GetUserDomains()
    {
        // Before any sign-in _claims is null, which is treated as empty, so the result is an empty
        // list.
        var claims = _claims ?? Enumerable.Empty<Claim>();
        var result = new List<ClaimDto>();

        // Only the first primary_domain claim is used.
        var primaryDomain = claims.Where(c => c.Type == PrimaryDomainClaimType)
                               .Select(d => new ClaimDto { Domain = d.Value, IsPrimary = true })
                               .FirstOrDefault();

        var domains = claims.Where(c => c.Type == DomainsClaimType)
                            .Select(d => new ClaimDto { Domain = d.Value, IsPrimary = false })
                            .ToList();

        // The primary domain comes first. Example: primary_domain a and domains b, c give [a
        // (primary), b, c]. Duplicates are kept, so a listed under domains too appears twice.
        if (primaryDomain != null) result.Add(primaryDomain);
        result.AddRange(domains);

        return result;
    }

    public async Task<string> GetUserId()
    {
        var claims = _claims ?? Enumerable.Empty<Claim>();

        // Value of the first sub claim, or null when there is none.
        return claims.Where(c => c.Type == UserIdClaimType)
                     .FirstOrDefault()?
                     .Value;
    }

    public string GetDeviceId()
    {
        // Null until Authorize or RefreshAuthorization has fetched an id; ClearAuthData does not
        // reset it.
        return _deviceId;
    }


    private void ClearAuthData()
    {
        _tokenInfo = TokenInfo.Empty;
        // An empty list rather than null.
        _claims = new List<Claim>();
    }
}
