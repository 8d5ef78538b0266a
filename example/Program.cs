/*
 * Registers Serilog logging on a builder named "shop" for the "Dev" environment, writing to the
 * console through the template it is handed, then logs one event outside any scope and one inside
 * an order scope.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Moonlit.Boot;
using Moonlit.Logging.Serilog;
using Serilog;

var builder = new MoonlitApplicationBuilder("shop", "Dev");
builder.AddMoonlitSerilog(ctx => ctx.Configuration.WriteTo.Console(outputTemplate: ctx.Template));

using var services = builder.Services.BuildServiceProvider();
var logger = services.GetRequiredService<ILogger<Program>>();

logger.LogInformation("Shop started");
// The public properties of the scope state reach the event inside it as a JSON Scope property.
using (logger.BeginScope(new OrderContext { OrderId = 42, Customer = "acme" }))
{
    logger.LogInformation("Order {OrderId} paid", 42);
}

/// <summary>
/// The scope values of one order.
/// </summary>
class OrderContext : LoggingContext
{
    public int OrderId { get; set; }

    public string Customer { get; set; } = "";
}
