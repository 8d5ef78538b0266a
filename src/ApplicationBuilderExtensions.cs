/*
 * Hooks Serilog into Microsoft.Extensions.Logging for a Moonlit application. The builder overload
 * forwards the application and environment names to the ILoggingBuilder overload. That overload
 * builds one Serilog logger from a configuration that the caller's callback finishes, then
 * registers a single provider that wraps it.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Moonlit.Boot;

namespace Moonlit.Logging.Serilog;

public static class ApplicationBuilderExtensions
{
    public static IMoonlitApplicationBuilder AddMoonlitSerilog(this IMoonlitApplicationBuilder moonlitApplicationBuilder,
        Func<LoggingConfigureContext, global::Serilog.LoggerConfiguration> configure)
    {
        moonlitApplicationBuilder.Services.AddLogging(loggingBuilder =>
        {
            loggingBuilder.AddMoonlitSerilog(moonlitApplicationBuilder.ApplicationName,
                moonlitApplicationBuilder.EnvironmentName, configure);
        });

        return moonlitApplicationBuilder;
    }

    public static ILoggingBuilder AddMoonlitSerilog(this ILoggingBuilder loggingBuilder, string appName, string envName,
        Func<LoggingConfigureContext, global::Serilog.LoggerConfiguration> configure)
    {
        var minLogLevel = LogLevel.Trace;
        var builder = new global::Serilog.LoggerConfiguration()
            .Enrich.WithProperty("AppName", appName)
            .Enrich.WithProperty("EnvName", envName);

        var loggingConfigureContext = new LoggingConfigureContext()
        {
            Configuration = builder
        };

        // The callback's return value replaces the builder, so it must return the configuration it
        // was handed or one derived from it; otherwise the AppName and EnvName enrichment is lost.
        builder = configure.Invoke(loggingConfigureContext);
        
        // Added after the callback, so the log context enricher is present whatever the callback
        // configures.
        builder = builder.Enrich.FromLogContext();

        // minLogLevel is fixed at Trace, so this selects Verbose; None maps to Information rather
        // than disabling output.
        builder = minLogLevel switch
        {
            LogLevel.Trace => builder.MinimumLevel.Verbose(),
            LogLevel.Debug => builder.MinimumLevel.Debug(),
            LogLevel.Information => builder.MinimumLevel.Information(),
            LogLevel.Warning => builder.MinimumLevel.Warning(),
            LogLevel.Error => builder.MinimumLevel.Error(),
            LogLevel.Critical => builder.MinimumLevel.Fatal(),
            LogLevel.None => builder.MinimumLevel.Information(),
            _ => throw new ArgumentOutOfRangeException(nameof(minLogLevel), minLogLevel, null)
        };
        

        var logger = builder.CreateLogger();

        // The provider is created by the container, which disposes it, and with dispose set to true
        // that also disposes this logger.
        loggingBuilder.Services.AddSingleton<ILoggerProvider>(_ => new MoonlitSerilogLoggerProvider(logger, true));

        return loggingBuilder;
    }
}
