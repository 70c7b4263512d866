using Microsoft.AspNetCore.Components.Server.Circuits;

namespace Elvavex.WebModules.Example;

/// <summary>
/// In the interactive circuit, IHttpContextAccessor gives the HttpContext of the circuit's
/// connection, whose RequestServices are another scope than the circuit's. The framework's
/// Environment.GetService takes the current scope from there, so every activity of the circuit
/// points them at the circuit's services (one connection serves one circuit).
/// </summary>
public class CircuitServicesHandler(IServiceProvider services, IHttpContextAccessor accessor) : CircuitHandler
{
    public override Func<CircuitInboundActivityContext, Task> CreateInboundActivityHandler(Func<CircuitInboundActivityContext, Task> next)
        => context =>
        {
            if (accessor.HttpContext is { } httpContext) httpContext.RequestServices = services;
            return next(context);
        };
}
