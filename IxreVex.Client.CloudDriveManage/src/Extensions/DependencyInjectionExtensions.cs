/*
 * Registers the cloud drive manager as a singleton behind its interface, so every resolution
 * shares one instance, and returns the same collection for chaining.
 */
using Microsoft.Extensions.DependencyInjection;
using IxreVex.Client.CloudDriveManage.Interfaces;
using IxreVex.Client.CloudDriveManage.Managers;

namespace IxreVex.Client.CloudDriveManage.Extensions
{
    public static class DependencyInjectionExtensions
    {
        public static ServiceCollection AddCloudDriveManageServices(this ServiceCollection services)
        {
            services.AddSingleton<ICloudDriveManager, CloudDriveManager>();

            return services;
        }
    }
}
