/*
 * Holds an access token, a refresh token and the access token's expiry time. The tokens can be
 * replaced, but the expiry is fixed when the object is built.
 */
using System;

namespace IxreVex.Client.Infrastructure.Models;

public class TokenInfo
{
    #region Constructors

    public TokenInfo(string accessToken, string refreshToken, DateTimeOffset accessTokenExpiration)
    {
        AccessToken = accessToken;
        RefreshToken = refreshToken;
        AccessTokenExpiration = accessTokenExpiration;
    }

    #endregion Constructors

    #region Properties

    public string AccessToken { get; set; }

    public string RefreshToken { get; set; }

    /// <summary>
    /// Get-only, so replacing the tokens through their setters leaves this expiry unchanged.
    /// </summary>
    public DateTimeOffset AccessTokenExpiration { get; }

    /// <summary>
    /// Builds a new instance on every access; its expiry of DateTimeOffset.MaxValue means it never
    /// looks expired on its own, so callers should test IsEmpty.
    /// </summary>
    public static TokenInfo Empty => new TokenInfo(string.Empty, string.Empty, DateTimeOffset.MaxValue);

    #endregion Properties

    #region Public Methods

    public bool IsEmpty()
    {
        // Only the access token decides emptiness; an object holding a refresh token but no access
        // token still counts as empty.
        return string.IsNullOrEmpty(AccessToken);
    }
    #endregion Public Methods
}
