/*
 * Tests both ways to register the Serilog logging, through the application builder and through an
 * ILoggingBuilder, by capturing events in an in-memory sink. The checks cover the name tags, the
 * output template, the JSON Scope property, which scope states are ignored, the forced Verbose
 * level and disposal of the sinks. xUnit builds a new instance for each test, so each test starts
 * with an empty sink.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Moonlit.Boot;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting.Display;

namespace Moonlit.Logging.Serilog.Tests;

public class LoggingTests
{
    private readonly EventSink _sink = new();

    private ILoggerFactory CreateFactory() =>
        LoggerFactory.Create(b => b.AddMoonlitSerilog("shop", "Dev", ctx => ctx.Configuration.WriteTo.Sink(_sink)));

    /// <summary>
    /// Returns a scalar property as text, or null when it is missing or not a scalar, so an
    /// untagged event gives null for AppName.
    /// </summary>
    private static string? Prop(LogEvent logEvent, string name) =>
        (logEvent.Properties.GetValueOrDefault(name) as ScalarValue)?.Value?.ToString();

    [Fact]
    public void ApplicationBuilder_WritesTaggedEventsThroughTheTemplate()
    {
        var builder = new MoonlitApplicationBuilder("billing", "Prod");
        var template = "";
        builder.AddMoonlitSerilog(ctx =>
        {
            // The callback fills template, and it must have run for the sink to receive the event
            // that is formatted below.
            template = ctx.Template;
            return ctx.Configuration.WriteTo.Sink(_sink);
        });
        using (var services = builder.Services.BuildServiceProvider())
        {
            services.GetRequiredService<ILogger<LoggingTests>>().LogInformation("invoice {Id} paid", 1001);
        }

        var output = new StringWriter();
        new MessageTemplateTextFormatter(template).Format(Assert.Single(_sink.Events), output);
        // The template gives a ">>>" prefix, then application, environment, level and full
        // category separated by pipes, then an empty "{}" scope and the message.
        Assert.Matches(@"^>>>.*\|billing\|Prod\|Information\|Moonlit\.Logging\.Serilog\.Tests\.LoggingTests\s+\{\}\s+invoice 1001 paid",
            output.ToString());
    }

    [Fact]
    public void LoggingBuilder_TagsEventsWithTheNames()
    {
        using (var factory = CreateFactory())
        {
            factory.CreateLogger("Cart").LogWarning("empty");
        }

        var logEvent = Assert.Single(_sink.Events);
        Assert.Equal(("shop", "Dev", "empty"), (Prop(logEvent, "AppName"), Prop(logEvent, "EnvName"), logEvent.RenderMessage()));
    }

    [Fact]
    public void Scopes_PutLoggingContextAndAnonymousPropertiesIntoScope()
    {
        using (var factory = CreateFactory())
        {
            var logger = factory.CreateLogger("Orders");
            using (logger.BeginScope(new OrderContext { OrderId = 42, Customer = "acme" }))
            {
                logger.LogInformation("outer");
                // An anonymous object also counts as scope state. Its values override the outer
                // scope's, so OrderId becomes 43, Customer stays "acme", and Step comes before the
                // inherited Customer.
                using (logger.BeginScope(new { OrderId = 43, Step = "pay" }))
                {
                    logger.LogInformation("inner");
                }
            }
            logger.LogInformation("after");
        }

        // Numbers are written as JSON strings, and an event outside every scope still gets "{}".
        Assert.Equal(new[] { """{"OrderId":"42","Customer":"acme"}""", """{"OrderId":"43","Step":"pay","Customer":"acme"}""", "{}" },
            _sink.Events.Select(e => Prop(e, "Scope")));
    }

    [Fact]
    public void Scopes_IgnoreOtherStates()
    {
        using (var factory = CreateFactory())
        {
            var logger = factory.CreateLogger("Orders");
            // Neither a message-template scope nor a dictionary scope is taken up, so the event
            // inside them gets "{}".
            using (logger.BeginScope("order {OrderId}", 5))
            using (logger.BeginScope(new Dictionary<string, object?> { ["OrderId"] = 6 }))
            {
                logger.LogInformation("inside");
            }
        }

        Assert.Equal("{}", Prop(Assert.Single(_sink.Events), "Scope"));
    }

    [Fact]
    public void Rules_MinimumLevelIsVerboseWhateverTheCallbackSets()
    {
        // The callback's Warning minimum does not hold: the trace event still arrives, at Verbose
        // level.
        using (var factory = LoggerFactory.Create(b => b.SetMinimumLevel(LogLevel.Trace)
                   .AddMoonlitSerilog("shop", "Dev", ctx => ctx.Configuration.MinimumLevel.Warning().WriteTo.Sink(_sink))))
        {
            factory.CreateLogger("Cart").LogTrace("trace");
        }

        Assert.Equal(LogEventLevel.Verbose, Assert.Single(_sink.Events).Level);
    }

    [Fact]
    public void Rules_ANewConfigurationFromTheCallbackLosesTheNames()
    {
        using (var factory = LoggerFactory.Create(b =>
                   b.AddMoonlitSerilog("shop", "Dev", _ => new global::Serilog.LoggerConfiguration().WriteTo.Sink(_sink))))
        {
            factory.CreateLogger("Cart").LogWarning("empty");
        }

        var logEvent = Assert.Single(_sink.Events);
        Assert.False(logEvent.Properties.ContainsKey("AppName") || logEvent.Properties.ContainsKey("EnvName"));
    }

    [Fact]
    public void Rules_DisposingTheServiceProviderDisposesTheSinks()
    {
        var second = new EventSink();
        // Two registrations give two sinks. Both stay open while the provider lives and both are
        // disposed with it.
        var services = new ServiceCollection().AddLogging(b => b.AddMoonlitSerilog("shop", "Dev", ctx => ctx.Configuration.WriteTo.Sink(_sink)))
            .AddLogging(b => b.AddMoonlitSerilog("shop", "Dev", ctx => ctx.Configuration.WriteTo.Sink(second)));
        using (var provider = services.BuildServiceProvider())
        {
            provider.GetRequiredService<ILogger<LoggingTests>>();
            Assert.False(_sink.Disposed || second.Disposed);
        }

        Assert.True(_sink.Disposed && second.Disposed);
    }

    private class OrderContext : LoggingContext
    {
        public int OrderId { get; set; }

        public string Customer { get; set; } = "";
    }

    /// <summary>
    /// Keeps events in arrival order and records whether Dispose was called.
    /// </summary>
    private class EventSink : ILogEventSink, IDisposable
    {
        public List<LogEvent> Events { get; } = new();

        public bool Disposed { get; private set; }

        public void Emit(LogEvent logEvent) => Events.Add(logEvent);

        public void Dispose() => Disposed = true;
    }
}
