using IxreVex.Client.Infrastructure.Helpers;

namespace IxreVex.Client.Tests;

public class DataProtectionTests
{
    [Fact]
    public void RefreshTokenIsStoredAsGzipBase64AndReadBack()
    {
        var token = new string('r', 400);

        var stored = DataProtection.CompressString(token);

        Assert.True(stored.Length < token.Length);
        Assert.Equal(token, DataProtection.DecompressString(stored));
    }
}
