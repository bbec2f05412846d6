/*
 * Declares a single parameterless operation that configures delegates.
 */
namespace IxreVex.Client.CloudDriveDelegates.Interfaces;

public interface IDelegatesMapperService
{
    void ConfigureDelegates();
}
