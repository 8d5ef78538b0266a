// Stand-in for the application framework's builder, which hosts this library and is served
// nowhere: only the members that Moonlit.Logging.Serilog uses.
using Microsoft.Extensions.DependencyInjection;

namespace Moonlit.Boot;

/// <summary>
/// The application builder: its services and the application's and environment's names.
/// </summary>
public interface IMoonlitApplicationBuilder
{
    IServiceCollection Services { get; }

    string ApplicationName { get; }

    string EnvironmentName { get; }
}

/// <summary>
/// A plain builder over a new service collection, with the names given to it.
/// </summary>
public class MoonlitApplicationBuilder : IMoonlitApplicationBuilder
{
    public MoonlitApplicationBuilder(string applicationName, string environmentName)
    {
        ApplicationName = applicationName;
        EnvironmentName = environmentName;
    }

    public IServiceCollection Services { get; } = new ServiceCollection();

    public string ApplicationName { get; }

    public string EnvironmentName { get; }
}
