/*
 * Entry point that builds a generic host and registers both generators as transient services. It
 * resolves one of each and passes them to App, then awaits a single Run. The host is never
 * started, so it serves only as the service container.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using IxreVex.Client.TranslationsFilesGenerator;
using IxreVex.Client.TranslationsFilesGenerator.Generators;
using IxreVex.Client.TranslationsFilesGenerator.Interfaces;

internal class Program
{
    private static async Task Main(string[] args)
    {
        var builder = Host.CreateDefaultBuilder(args);

        builder.ConfigureServices((context, services) =>
        {
            services.AddTransient<ITranslationsFilesGenerator, TranslationsFilesGenerator>();
            services.AddTransient<IPackageAppxManifestGenerator, PackageAppxManifestGenerator>();
        });

        var host = builder.Build();

        ITranslationsFilesGenerator translationsFilesGenerator = host.Services.GetRequiredService<ITranslationsFilesGenerator>();
        IPackageAppxManifestGenerator packageAppxManifestGenerator = host.Services.GetRequiredService<IPackageAppxManifestGenerator>();

        // App is not registered with the container; it is built by hand from the resolved
        // services.
        App app = new(translationsFilesGenerator, packageAppxManifestGenerator);
        await app.Run();
    }
}
