/*
 * Contract for a client that exchanges typed objects with the internal API. Init picks which named
 * HttpClient carries the calls. Each verb except GET has two overloads: one that sends a request
 * object and one that sends no body. All methods return the deserialized response, which may be
 * null or default. The shown implementation adds an Accept header, a bearer token and resilience
 * policies.
 */
namespace Base.UI.Clients.InternalApiHttpClient;

public interface IInternalApiHttpClient
{
    /// <summary>
    /// Initializes the client with a specific named HttpClient.
    /// </summary>
    void Init(string httpClientName);

    /// <summary>
    /// Only the body-less GET is declared here, so callers that hold the interface cannot pass a
    /// request object on a GET.
    /// </summary>
    Task<TResponseObject?> GetAsync<TResponseObject>(
        string relativeUrl,
        IDictionary<string, string>? requestHeaders = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Because TRequestObject defaults to default!, omitting it passes null for reference types and
    /// sends no body.
    /// </summary>
    Task<TResponseObject?> PostAsync<TResponseObject, TRequestObject>(
        string relativeUrl,
        TRequestObject requestObject = default!,
        IDictionary<string, string>? requestHeaders = null,
        CancellationToken cancellationToken = default);

    Task<TResponseObject?> PostAsync<TResponseObject>(
        string relativeUrl,
        IDictionary<string, string>? requestHeaders = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes a local file path rather than an object and uploads the file as multipart form data.
    /// It returns a Task like the other methods even though its name has no Async suffix.
    /// </summary>
    Task<TResponseObject?> PostFile<TResponseObject>(
        string filePath,
        string relativeUrl,
        IDictionary<string, string>? requestHeaders = null,
        CancellationToken cancellationToken = default);

    Task<TResponseObject?> PutAsync<TResponseObject, TRequestObject>(
        string relativeUrl,
        TRequestObject requestObject = default!,
        IDictionary<string, string>? requestHeaders = null,
        CancellationToken cancellationToken = default);

    Task<TResponseObject?> PutAsync<TResponseObject>(
        string relativeUrl,
        IDictionary<string, string>? requestHeaders = null,
        CancellationToken cancellationToken = default);

    Task<TResponseObject?> PatchAsync<TResponseObject, TRequestObject>(
        string relativeUrl,
        TRequestObject requestObject = default!,
        IDictionary<string, string>? requestHeaders = null,
        CancellationToken cancellationToken = default);

    Task<TResponseObject?> PatchAsync<TResponseObject>(
        string relativeUrl,
        IDictionary<string, string>? requestHeaders = null,
        CancellationToken cancellationToken = default);

    Task<TResponseObject?> DeleteAsync<TResponseObject, TRequestObject>(
        string relativeUrl,
        TRequestObject requestObject = default!,
        IDictionary<string, string>? requestHeaders = null,
        CancellationToken cancellationToken = default);

    Task<TResponseObject?> DeleteAsync<TResponseObject>(
        string relativeUrl,
        IDictionary<string, string>? requestHeaders = null,
        CancellationToken cancellationToken = default);
}
