namespace Moonlit.Logging.Serilog;

/// <summary>
/// The handle returned for a scope state that is ignored; disposing it does nothing.
/// </summary>
internal class NullDisposable : IDisposable
{
    public void Dispose()
    {
    }
}
