/*
 * Wraps the Serilog-backed logger and passes log calls through unchanged, but filters scopes. Only
 * states assignable to LoggingContext or of compiler-generated types, such as anonymous objects,
 * are converted to a JsonScope; any other scope is ignored and gets a NullDisposable.
 */
using System.Collections.Concurrent;
using System.Reflection;
using Microsoft.Extensions.Logging;

namespace Moonlit.Logging.Serilog;

internal class MoonlitSerilogLogger : ILogger
{
    private readonly ILogger _loggerImpl;

    public MoonlitSerilogLogger(ILogger loggerImpl)
    {
        _loggerImpl = loggerImpl;
    }

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception,
        Func<TState, Exception?, string> formatter)
    {
        _loggerImpl.Log(logLevel, eventId, state, exception, formatter);
    }

    public bool IsEnabled(LogLevel logLevel)
    {
        return _loggerImpl.IsEnabled(logLevel);
    }

    /// <summary>
    /// Static, so the per-type decision is cached once for all logger instances; under contention
    /// GetOrAdd may run OpensScope more than once for a type, with the same result.
    /// </summary>
    private static ConcurrentDictionary<Type, bool> _knownTypes = new ConcurrentDictionary<Type, bool>();

    public IDisposable BeginScope<TState>(TState state) where TState : notnull
    {
        if (_knownTypes.GetOrAdd(typeof(TState), OpensScope))
        {
            return _loggerImpl.BeginScope(new JsonScope(state))!;
        }

        return new NullDisposable();
    }

    private bool OpensScope(Type stateType)
    {
        if (typeof(LoggingContext).IsAssignableFrom(stateType))
        {
            return true;
        }

        if (stateType.GetTypeInfo().GetCustomAttributes(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute))
            .Any())
        {
            return true;
        }

        return false;
    }
}
