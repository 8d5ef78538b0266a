namespace Moonlit.Logging.Serilog;

/// <summary>
/// Base class of scope states: the public properties of a subclass passed to BeginScope go into the
/// Scope property as JSON.
/// </summary>
public abstract class LoggingContext
{
}
