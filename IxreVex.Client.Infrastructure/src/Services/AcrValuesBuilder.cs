/*
 * Builds the space-separated acr_values string for the login request from the tenant settings, the
 * given device id, the local machine name and the OS version; everything except the tenant is
 * URL-encoded.
 */
using IxreVex.Client.Common.Models.DTOs.Skinning;
using IxreVex.Client.Infrastructure.Interfaces;
using System.Linq;
using System.Web;
using DeviceId;

namespace IxreVex.Client.Infrastructure.Services;

public class AcrValuesBuilder : IAcrValuesBuilder
{
    public string BuildAcrValues(SkinningConfigDto skinningConfig, string deviceId)
    {
        // Example: tenant "t1" with ForceGlobalAuth false gives "localAuth:True tenant:t1", while
        // an empty tenant gives "localAuth:False".
        var acrValues = string.IsNullOrEmpty(skinningConfig.OAuthTenant) ? "localAuth:False" : $"localAuth:{!skinningConfig.ForceGlobalAuth} tenant:{skinningConfig.OAuthTenant}";
        acrValues = acrValues + " deviceId:" + HttpUtility.UrlEncode(deviceId);
        var deviceIdBuilder = new DeviceIdBuilder()
            .AddMachineName();

        var osVersion = new DeviceIdBuilder()
            .AddOsVersion();

        var deviceName = HttpUtility.UrlEncode(deviceIdBuilder.Components.FirstOrDefault().Value.GetValue());
        var deviceOS = HttpUtility.UrlEncode(osVersion.Components.FirstOrDefault().Value.GetValue());

        return acrValues + " deviceName:" + deviceName + " deviceType:0"  + " deviceOs:" + deviceOS;
    }
} 
