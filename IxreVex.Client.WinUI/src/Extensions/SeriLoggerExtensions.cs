using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Serilog.Extensions;

public static class SeriLoggerExtensions
{
    /// <summary>
    /// Builds the Serilog logger from the configuration's "Serilog" section (sinks, sub-loggers,
    /// levels; App rewrites the file paths first) and makes it the provider behind ILogger&lt;T&gt;.
    /// </summary>
    public static IServiceCollection AddSeriLogger(this IServiceCollection services, IConfiguration configuration, bool dispose)
    {
        Log.Logger = new LoggerConfiguration().ReadFrom.Configuration(configuration).CreateLogger();
        return services.AddLogging(builder => builder.AddSerilog(Log.Logger, dispose));
    }
}
