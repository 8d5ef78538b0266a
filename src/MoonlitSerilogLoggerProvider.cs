/*
 * A Serilog provider that hands out scope-filtering loggers and, as an enricher, gathers the
 * "$"-prefixed scope properties into one Scope property.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Serilog.Core;
using Serilog.Events;
using Serilog.Extensions.Logging;

namespace Moonlit.Logging.Serilog;

internal class MoonlitSerilogLoggerProvider : SerilogLoggerProvider, ILoggerProvider, ILogEventEnricher
{
    public MoonlitSerilogLoggerProvider(Logger logger, bool dispose) : base(logger, dispose)
    {
    }

    ILogger ILoggerProvider.CreateLogger(string categoryName)
    {
        return new MoonlitSerilogLogger(base.CreateLogger(categoryName));
    }

    void ILogEventEnricher.Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        base.Enrich(logEvent, propertyFactory);

        var scopeValues = new Dictionary<string, object?>();

        // Only scalar values are kept, with the "$" stripped, so "$OrderId"=7 becomes "OrderId":7;
        // structured or sequence values are dropped, and if two keys strip to the same name the
        // last one enumerated wins.
        foreach (var property in logEvent.Properties.ToList())
        {
            if (property.Key.StartsWith("$"))
            {
                if (property.Value is ScalarValue scalarValue)
                {
                    scopeValues[property.Key[1..]] = scalarValue.Value;
                }
            }
        }

        if (logEvent.Properties.ContainsKey("Scope"))
        {
            logEvent.RemovePropertyIfPresent("Scope");
        }

        // Scope is set as a JSON string, "{}" when no scope pairs were found.
        logEvent.AddOrUpdateProperty(
            new LogEventProperty("Scope", new ScalarValue(JsonSerializer.Serialize(scopeValues))));
    }
}
