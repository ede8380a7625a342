/*
 * Sends internal API requests through a named HttpClient and turns JSON responses into typed
 * objects. Every public verb except PostFile forwards to SendAsync. SendAsync sets Accept,
 * attaches a bearer token when one is available, and runs each attempt inside a static Polly wrap
 * of retry, circuit breaker and timeout. After the send, HandleUnsuccessfulResponseIfRequired
 * throws on non-2xx codes, and only then does HandleSuccessfulResponse deserialize the body.
 * _httpClient is the shared state: the constructor sets it, and a later Init call replaces it for
 * all following requests.
 */
using Base.UI.Services.AuthTokenService;
using Base.UI.Services.InternalApiBaseService.Dtos;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Polly;
using Polly.CircuitBreaker;
using Polly.Contrib.WaitAndRetry;
using Polly.Retry;
using Polly.Timeout;
using Polly.Wrap;
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;

namespace Base.UI.Clients.InternalApiHttpClient;

/// <summary>
/// A wrapper around HttpClient with added internal API
/// communication related functionality, such as
/// DTO request/response to/from JSON serialization,
/// error handling and HTTP communication resiliency.
/// </summary>
public class InternalApiHttpClient : IInternalApiHttpClient
{
    // The client that will be used to communicate with the internal API and a serialization options
    // object that indicates that object member names should be serialized in camelCase.
    private readonly IHttpClientFactory _httpClientFactory;
    /// <summary>
    /// The token and authentication-state services are resolved from this provider each time a
    /// token is needed, not captured at construction.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;
    /// <summary>
    /// Nullable until Init runs. SendAsync and PostFile throw ArgumentNullException if it is still
    /// null.
    /// </summary>
    private HttpClient? _httpClient;

    // Constants for HTTP headers and values.
    private const string AuthorizationHeader                = "Authorization";
    private const string AcceptHeaderValue_ApplicationJson = "application/json";
    /// <summary>
    /// Used only for the uploaded file part in PostFile.
    /// </summary>
    private const string ContentTypeHeaderValue_ApplicationOctetStream = "application/octet-stream";
    /// <summary>
    /// Compared with ContentType.MediaType, which excludes parameters. "application/json;
    /// charset=utf-8" matches, but "application/problem+json" does not.
    /// </summary>
    private const string ContentTypeHeaderValue_ApplicationJson = "application/json";

    // Policies are defined in static fields, so they are instantiated only once.
    private static readonly AsyncRetryPolicy           _waitAndRetryPolicy = GetWaitAndRetryPolicy();
    /// <summary>
    /// Because the breaker is static, its open or closed state is shared by every instance and
    /// every named client in the process. Failures through one client can block calls through all
    /// of them.
    /// </summary>
    private static readonly AsyncCircuitBreakerPolicy  _circuitBreakerPolicy = GetCircuitBreakerPolicy();
    private static readonly AsyncTimeoutPolicy         _timeoutPolicy = GetTimeoutPolicy();
    /// <summary>
    /// Static fields initialize in textual order, so this line must stay below the three policies
    /// it wraps. Retry is the outermost layer and timeout the innermost, so each attempt gets its
    /// own 30 s limit and the breaker counts each attempt. A BrokenCircuitException is not in the
    /// retry's handled types, so it escapes at once.
    /// </summary>
    private static readonly AsyncPolicyWrap            _pollyPolicies = Policy.WrapAsync(_waitAndRetryPolicy, _circuitBreakerPolicy, _timeoutPolicy);

    /// <summary>
    /// Used for both serializing and deserializing. System.Text.Json matches names case-sensitively
    /// by default, so response properties must arrive in camelCase to bind.
    /// </summary>
    private readonly JsonSerializerOptions _serializeOptions = new()
    {
        // Specifies that object member names should be serialized as camelCase.
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    /// <summary>
    /// Calls Init with the default name, so a new instance can send requests without an explicit
    /// Init call.
    /// </summary>
    public InternalApiHttpClient(
        IHttpClientFactory httpClientFactory,
        IServiceProvider serviceProvider)
    {
        _httpClientFactory  = httpClientFactory;
        _serviceProvider    = serviceProvider;

        // By default, initialize with the default internal API HTTP client.
        // This can be override by the consuming code with another configured HTTP client, as well.
        Init(Constants.NAMED_HTTP_CLIENT_INTERNAL_API);
    }

    /// <summary>
    /// Each call asks the factory for a new client with that name's configuration and replaces the
    /// previous one.
    /// </summary>
    public void Init(string httpClientName)
    {
        _httpClient = _httpClientFactory.CreateClient(httpClientName);
    }

    /// <summary>
    /// Not declared on IInternalApiHttpClient, so it is reachable only through the concrete type. A
    /// non-null requestObject is serialized as a JSON body on the GET.
    /// </summary>
    public async Task<TResponseObject?> GetAsync<TResponseObject, TRequestObject>(
        string relativeUrl,
        TRequestObject requestObject = default!,
        IDictionary<string, string>? requestHeaders = null,
        CancellationToken cancellationToken = default)
    {
        return await SendAsync<TResponseObject, TRequestObject>(relativeUrl, HttpMethod.Get, requestObject, requestHeaders, cancellationToken);
    }

    public async Task<TResponseObject?> GetAsync<TResponseObject>(
        string relativeUrl,
        IDictionary<string, string>? requestHeaders = null,
        CancellationToken cancellationToken = default)
    {
        // Passing null makes CreateHttpRequestMessage build a message with no content. The same
        // pattern is used by the other body-less overloads.
        return await GetAsync<TResponseObject, object>(relativeUrl, null, requestHeaders, cancellationToken);
    }

    public async Task<TResponseObject?> PostAsync<TResponseObject, TRequestObject>(
        string relativeUrl,
        TRequestObject requestObject = default!,
        IDictionary<string, string>? requestHeaders = null,
        CancellationToken cancellationToken = default)
    {
        return await SendAsync<TResponseObject, TRequestObject>(relativeUrl, HttpMethod.Post, requestObject, requestHeaders, cancellationToken);
    }

    public async Task<TResponseObject?> PostAsync<TResponseObject>(
        string relativeUrl,
        IDictionary<string, string>? requestHeaders = null,
        CancellationToken cancellationToken = default)
    {
        return await PostAsync<TResponseObject, object>(relativeUrl, null, requestHeaders, cancellationToken);
    }

    /// <summary>
    /// Unlike SendAsync, this method does not check relativeUrl for null and does not skip the
    /// token for refresh URLs. It also fetches the token inside each attempt rather than once
    /// before retrying.
    /// </summary>
    public async Task<TResponseObject?> PostFile<TResponseObject>(
       string filePath,
       string relativeUrl,
       IDictionary<string, string>? requestHeaders = null,
       CancellationToken cancellationToken = default)
    {
        // The client should not be null at this point.
        ArgumentNullException.ThrowIfNull(_httpClient, nameof(_httpClient));

        // Always set Accept to application/json.
        requestHeaders ??= new Dictionary<string, string>();
        requestHeaders["Accept"] = AcceptHeaderValue_ApplicationJson;

        HttpResponseMessage responseMessage;
        try
        {
            // Policy execution with quick timeouts, retries with jittering and circuit breaking.
            responseMessage = await _pollyPolicies.ExecuteAsync(async attemptToken =>
            {
                // The file is opened inside the delegate so each retry reads a fresh stream from
                // the start. A missing file raises an IO exception that the retry policy does not
                // handle, so it propagates on the first attempt.
                await using var fileStreamToPost = new FileStream(filePath, FileMode.Open, FileAccess.Read);

                // Prepare a file content to be sent.
                HttpContent fileStreamContent = new StreamContent(fileStreamToPost);
                // Path.GetFileName keeps only the last segment, for example "/tmp/report.pdf"
                // becomes "report.pdf".
                fileStreamContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                {
                    Name     = "file",                      // A "file" name is what the API side expects.
                    FileName = Path.GetFileName(filePath)
                };
                fileStreamContent.Headers.ContentType = new MediaTypeHeaderValue(ContentTypeHeaderValue_ApplicationOctetStream);

                // Disposing the multipart content at the end of each attempt also disposes the
                // file content added to it.
                using var formData = new MultipartFormDataContent
                {
                     fileStreamContent
                };

                // Prepare the HttpRequestMessage and set the content to the multipart form, then set the headers.
                var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, relativeUrl)
                {
                    Content = formData
                };
                // Because this runs per attempt, a retry picks up a token refreshed in the
                // meantime.
                await AddAuthenticationTokenToHeadersIfExists(requestHeaders);
                SetRequestHeadersOnRequestMessage(httpRequestMessage, requestHeaders);

                // ResponseHeadersRead returns as soon as the headers arrive. The 30 s attempt
                // timeout therefore covers only the wait for headers, and the body is read later
                // by the response handlers.
                return await _httpClient.SendAsync(httpRequestMessage, HttpCompletionOption.ResponseHeadersRead, attemptToken);
            }, cancellationToken);
        }
        catch (BrokenCircuitException e)
        {
            // Only the open-circuit case is translated. Failures that remain after retries are
            // exhausted propagate with their original type.
            throw new InternalApiHttpClientException("There is a problem with connecting to our servers right now. This could be due to a temporary network issue or server maintenance. Please check your internet connection and try again in a few minutes. If the problem persists, contact support.", e);
        }

        // The error check must run first, so HandleSuccessfulResponse only ever sees 2xx
        // responses.
        await HandleUnsuccessfulResponseIfRequired(responseMessage);
        return await HandleSuccessfulResponse<TResponseObject>(responseMessage);
    }

    public async Task<TResponseObject?> PutAsync<TResponseObject, TRequestObject>(
        string relativeUrl,
        TRequestObject requestObject = default!,
        IDictionary<string, string>? requestHeaders = null,
        CancellationToken cancellationToken = default)
    {
        return await SendAsync<TResponseObject, TRequestObject>(relativeUrl, HttpMethod.Put, requestObject, requestHeaders, cancellationToken);
    }

    public async Task<TResponseObject?> PutAsync<TResponseObject>(
        string relativeUrl,
        IDictionary<string, string>? requestHeaders = null,
        CancellationToken cancellationToken = default)
    {
        return await PutAsync<TResponseObject, object>(relativeUrl, null, requestHeaders, cancellationToken);
    }

    public async Task<TResponseObject?> PatchAsync<TResponseObject, TRequestObject>(
        string relativeUrl,
        TRequestObject requestObject = default!,
        IDictionary<string, string>? requestHeaders = null,
        CancellationToken cancellationToken = default)
    {
        return await SendAsync<TResponseObject, TRequestObject>(relativeUrl, HttpMethod.Patch, requestObject, requestHeaders, cancellationToken);
    }

    public async Task<TResponseObject?> PatchAsync<TResponseObject>(
        string relativeUrl,
        IDictionary<string, string>? requestHeaders = null,
        CancellationToken cancellationToken = default)
    {
        return await PatchAsync<TResponseObject, object>(relativeUrl, null, requestHeaders, cancellationToken);
    }

    public async Task<TResponseObject?> DeleteAsync<TResponseObject, TRequestObject>(
        string relativeUrl,
        TRequestObject requestObject = default!,
        IDictionary<string, string>? requestHeaders = null,
        CancellationToken cancellationToken = default)
    {
        return await SendAsync<TResponseObject, TRequestObject>(relativeUrl, HttpMethod.Delete, requestObject, requestHeaders, cancellationToken);
    }

    public async Task<TResponseObject?> DeleteAsync<TResponseObject>(
        string relativeUrl,
        IDictionary<string, string>? requestHeaders = null,
        CancellationToken cancellationToken = default)
    {
        return await DeleteAsync<TResponseObject, object>(relativeUrl, null, requestHeaders, cancellationToken);
    }

    private async Task<TResponseObject?> SendAsync<TResponseObject, TRequestObject>(
        string relativeUrl,
        HttpMethod httpMethod,
        TRequestObject requestObject = default!,
        IDictionary<string, string>? requestHeaders = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(relativeUrl, nameof(relativeUrl));
        ArgumentNullException.ThrowIfNull(_httpClient, nameof(_httpClient));

        // Always set Accept to application/json.
        requestHeaders ??= new Dictionary<string, string>();
        // When the caller passes a dictionary, it is modified in place: it gains Accept, may gain
        // Authorization, and any caller-supplied Accept is overwritten.
        requestHeaders["Accept"] = AcceptHeaderValue_ApplicationJson;

        // Any URL containing "RefreshAccessToken" in any case, such as "auth/refreshaccesstoken",
        // is sent without the token check, the refresh attempt and the bearer header.
        if (!relativeUrl.Contains("RefreshAccessToken", StringComparison.OrdinalIgnoreCase))
        {
            // The token is resolved once here, so all retry attempts of this call send the same
            // Authorization value.
            await AddAuthenticationTokenToHeadersIfExists(requestHeaders);
        }

        HttpResponseMessage responseMessage;
        try
        {
            // Policy execution with quick timeouts, retries with jittering and circuit breaking.
            // Each attempt's token is the caller's, also cancelled by the per-attempt timeout.
            responseMessage = await _pollyPolicies.ExecuteAsync(async attemptToken =>
            {
                // A new message is built for every attempt because HttpClient refuses to send the
                // same HttpRequestMessage twice.
                var httpRequestMessage = await CreateHttpRequestMessage(httpMethod, relativeUrl, requestObject);
                SetRequestHeadersOnRequestMessage(httpRequestMessage, requestHeaders);

                return await _httpClient.SendAsync(httpRequestMessage, HttpCompletionOption.ResponseHeadersRead, attemptToken);
            }, cancellationToken);
        }
        catch (BrokenCircuitException e)
        {
            // Every message here is user-facing text. In SendAsync, other exceptions from the
            // policies also propagate unchanged, except the GET case handled below.
            throw new InternalApiHttpClientException("There is a problem with connecting to our servers right now. This could be due to a temporary network issue or server maintenance. Please check your internet connection and try again in a few minutes. If the problem persists, contact support.", e);
        }
        catch (Exception e) when (httpMethod == HttpMethod.Get &&
                                  (e.GetType() == typeof(ProtocolViolationException) ||
                                   e.GetType() == typeof(HttpRequestException)))
        {
            // For a simple GET request that fails due to these specific exceptions, convert the
            // GET to a POST request, pass the request object in a JSON payload body and send the
            // request again. If the API endpoint is coded to receive the POST payload body, the
            // request should succeed.

            responseMessage = await _pollyPolicies.ExecuteAsync(async attemptToken =>
            {
                var httpPostReplacementRequestMessage = await CreateHttpRequestMessage(HttpMethod.Post, relativeUrl, requestObject);
                SetRequestHeadersOnRequestMessage(httpPostReplacementRequestMessage, requestHeaders);

                return await _httpClient.SendAsync(httpPostReplacementRequestMessage, HttpCompletionOption.ResponseHeadersRead, attemptToken);
            }, cancellationToken);
        }

        await HandleUnsuccessfulResponseIfRequired(responseMessage);
        return await HandleSuccessfulResponse<TResponseObject>(responseMessage);
    }

    /// <summary>
    /// For a value-type TResponseObject, T? is just T, so returning default from a 204 on an int
    /// call yields 0, not null.
    /// </summary>
    private async Task<TResponseObject?> HandleSuccessfulResponse<TResponseObject>(HttpResponseMessage responseMessage)
    {
        // StatusCode NoContent should return null.
        if (responseMessage.StatusCode == HttpStatusCode.NoContent)
        {
            return default;
        }

        // For example, a 200 with an empty body and no Content-Type returns default rather than
        // attempting to parse.
        if (responseMessage.Content.Headers.ContentType?.MediaType == null)
        {
            // Missing content type or media type.
            return default;
        }

        // Any other type, for example "text/html", throws instead of returning default.
        if (responseMessage.Content.Headers.ContentType.MediaType != ContentTypeHeaderValue_ApplicationJson)
        {
            throw new InternalApiHttpClientException($"Response ContentType MediaType \"{responseMessage.Content.Headers.ContentType.MediaType}\" is not supported.");
        }

        var stream = await responseMessage.Content.ReadAsStreamAsync();

        // A JSON body of the literal null deserializes to default as well.
        return await JsonSerializer.DeserializeAsync<TResponseObject>(stream, _serializeOptions);
    }

    /// <summary>
    /// Ensures a usable access token: it checks, refreshes once, then checks again. If there is
    /// still no valid token, it signals sign-out and returns without adding Authorization, so the
    /// request is still sent anonymously. A valid token is written as "Bearer &lt;token&gt;".
    /// </summary>
    private async Task AddAuthenticationTokenToHeadersIfExists(IDictionary<string, string> headers)
    {
        ArgumentNullException.ThrowIfNull(headers, nameof(headers));

        // GetRequiredService throws if no IAuthTokenService is registered.
        var authService = _serviceProvider.GetRequiredService<IAuthTokenService>();

        if (!await authService.HasValidAccessToken())
        {
            // Try using refresh token.
            await authService.RefreshAccessToken();

            // Check if we have a valid access token for real
            if (!await authService.HasValidAccessToken())
            {
                // The user is not authenticated, de-authenticate the frontend.
                if (_serviceProvider.GetRequiredService<AuthenticationStateProvider>() is ApplicationAuthenticationStateProvider provider)
                    provider.NotifyUserSignedOut();

                return;
            }
        }

        var tokenValue = await authService.GetAccessToken()
                        ?? throw new InternalApiHttpClientException("An authentication token was expected, but was not found.");

        // This overwrites any Authorization entry the caller put in the dictionary.
        headers[AuthorizationHeader] = $"Bearer {tokenValue}";
    }

    /// <summary>
    /// Each dictionary entry replaces any message header of the same name. Headers.Add validates
    /// names, so a content header such as Content-Type placed in the dictionary throws
    /// InvalidOperationException here.
    /// </summary>
    private static void SetRequestHeadersOnRequestMessage(HttpRequestMessage httpRequestMessage, IDictionary<string, string> headers)
    {
        foreach (var (key, value) in headers)
        {
            if (httpRequestMessage.Headers.Contains(key))
            {
                httpRequestMessage.Headers.Remove(key);
            }

            httpRequestMessage.Headers.Add(key, value);
        }
    }

    /// <summary>
    /// Only a null requestObject produces a message without content. For a value type the check
    /// never succeeds, so an int 0 is still sent as the body "0".
    /// </summary>
    private async Task<HttpRequestMessage> CreateHttpRequestMessage<TRequestObject>(HttpMethod httpMethod, string relativeUrl, TRequestObject requestObject = default!)
    {
        var requestMessage = new HttpRequestMessage(httpMethod, relativeUrl);

        if (requestObject == null)
            return requestMessage;

        // Serialize the object on the request, add it to the HTTP request message content
        // and set the ContentType header value to make sure everything's valid.
        var requestObjectStream = new MemoryStream();
        await JsonSerializer.SerializeAsync(requestObjectStream, requestObject, _serializeOptions);
        // SerializeAsync leaves the stream positioned at its end. Without rewinding, StreamContent
        // would read from there and send an empty body.
        requestObjectStream.Seek(0, SeekOrigin.Begin);

        requestMessage.Content = new StreamContent(requestObjectStream);
        requestMessage.Content.Headers.ContentType = new MediaTypeHeaderValue(ContentTypeHeaderValue_ApplicationJson);

        return requestMessage;
    }

    /// <summary>
    /// For a non-2xx response, the body is read as an RFC 7807 problem and its title becomes the
    /// exception message. For example, a 404 whose body has title "Not Found" throws "Not Found",
    /// and a blank body gives an empty message. A body that is not valid JSON raises a
    /// JsonException from Deserialize instead.
    /// </summary>
    private async Task HandleUnsuccessfulResponseIfRequired(HttpResponseMessage httpResponseMessage)
    {
        if (!httpResponseMessage.IsSuccessStatusCode)
        {
            var problemJsonString = await httpResponseMessage.Content.ReadAsStringAsync();

            RFC7807Payload? error = null;
            if (!string.IsNullOrWhiteSpace(problemJsonString))
            {
                error = JsonSerializer.Deserialize<RFC7807Payload>(problemJsonString, _serializeOptions);
            }

            // The status code itself is not carried on the thrown exception, only the title text.
            throw new InternalApiHttpClientException(error?.Title ?? "");
        }
    }

    private static AsyncRetryPolicy GetWaitAndRetryPolicy()
    {
        // This produces five jittered delays whose first has a median near one second and which
        // grow roughly exponentially. Together with the first try, that allows up to six attempts
        // per policy execution.
        var delay = Backoff.DecorrelatedJitterBackoffV2(medianFirstRetryDelay: TimeSpan.FromSeconds(1), retryCount: 5);

        return Policy
            .Handle<HttpRequestException>()
                .Or<TimeoutRejectedException>()
                .WaitAndRetryAsync(delay);
    }

    /// <summary>
    /// The breaker opens when at least half of the calls in a 60 s window fail, once that window
    /// holds at least 5 calls. For example, 3 failures out of 5 calls (60%) opens it. While open,
    /// calls fail immediately with BrokenCircuitException for 60 s, after which a trial call
    /// decides whether it closes.
    /// </summary>
    private static AsyncCircuitBreakerPolicy GetCircuitBreakerPolicy()
    {
        return Policy
                .Handle<HttpRequestException>()
                    .Or<TimeoutRejectedException>()
                    .AdvancedCircuitBreakerAsync(failureThreshold: 0.5, samplingDuration: TimeSpan.FromSeconds(60), minimumThroughput: 5, durationOfBreak: TimeSpan.FromSeconds(60));
    }

    private static AsyncTimeoutPolicy GetTimeoutPolicy()
    {
        // Optimistic timeout works only by cancelling the attempt token. Both send delegates pass
        // that token to HttpClient.SendAsync, and on expiry the policy throws
        // TimeoutRejectedException.
        return Policy.TimeoutAsync(TimeSpan.FromSeconds(30), TimeoutStrategy.Optimistic);
    }
}

/// <summary>
/// Thrown by the client for an open circuit, an error status, an unsupported response media type,
/// or a missing access token.
/// </summary>
public class InternalApiHttpClientException : Exception
{
    public InternalApiHttpClientException() : base()
    {
    }

    public InternalApiHttpClientException(string message) : base(message)
    {
    }

    public InternalApiHttpClientException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
