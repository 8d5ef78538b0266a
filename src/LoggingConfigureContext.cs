/*
 * Carries the prepared Serilog configuration to the configure callback, plus a default output
 * template that includes AppName, EnvName and Scope.
 */
namespace Moonlit.Logging.Serilog;

public class LoggingConfigureContext
{
    public global::Serilog.LoggerConfiguration Configuration { get; set; }

    public string Template =
        ">>>{Timestamp:yyyy-MM-dd HH:mm:ss.fffzzz}|{AppName}|{EnvName}|{Level}|{SourceContext}{NewLine}{@Scope}{NewLine}{Message}{NewLine}{Exception}{NewLine}";
}
