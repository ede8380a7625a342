using Base.UI.Clients.InternalApiHttpClient;

namespace Base.UI.Services.InternalApiBaseService;

/// <summary>
/// Base of the facades that call the internal API: each names the URL prefix of its endpoints.
/// </summary>
public abstract class InternalApiBaseService(IInternalApiHttpClient internalApiHttpService)
{
    protected readonly IInternalApiHttpClient _internalApiHttpService = internalApiHttpService;

    protected abstract string BaseUrlPrefix { get; }
}
