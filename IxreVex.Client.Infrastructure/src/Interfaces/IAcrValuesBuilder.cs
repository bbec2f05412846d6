/*
 * Contract for producing the acr_values string from skinning configuration and a device ID.
 */
using IxreVex.Client.Common.Models.DTOs.Skinning;

namespace IxreVex.Client.Infrastructure.Interfaces;

public interface IAcrValuesBuilder
{
    string BuildAcrValues(SkinningConfigDto skinningConfig, string deviceId);
}
