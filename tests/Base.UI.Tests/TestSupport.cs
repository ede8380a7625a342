/*
 * Test doubles and wiring for the Base.UI tests, so services run over an in-memory key-value store
 * and an HTTP handler that answers in-process, with no network or disk. TestApp.Services registers
 * the auth and internal API services over both, and Jwt with In builds tokens whose expiry a test
 * chooses.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using Base.UI;
using Base.UI.Clients.InternalApiHttpClient;
using Base.UI.Services.AuthTokenService;
using Base.UI.Services.KeyValueStorageService;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;

namespace Base.UI.Tests;

/// <summary>
/// Key-value storage kept in memory for the tests.
/// </summary>
public class MemoryStorage : IKeyValueStorageService
{
    public Dictionary<string, object?> Items { get; } = new();
    /// <summary>
    /// A missing key gives default, and a stored value of another type fails the cast and throws.
    /// </summary>
    public Task<TItem?> GetItem<TItem>(string key) => Task.FromResult(Items.TryGetValue(key, out var v) ? (TItem?)v : default);
    public Task RemoveItem(string key) { Items.Remove(key); return Task.CompletedTask; }
    /// <summary>
    /// Setting an existing key replaces its value.
    /// </summary>
    public Task SetItem<TItem>(string key, TItem item) { Items[key] = item; return Task.CompletedTask; }
}

/// <summary>
/// The API's side of the tests: records each request and answers it with the given function.
/// </summary>
public class FakeApi(Func<HttpRequestMessage, HttpResponseMessage> answer) : HttpMessageHandler
{
    public List<HttpRequestMessage> Requests { get; } = new();

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // Recorded before answering, so the request is kept even when the answer function throws.
        Requests.Add(request);
        return Task.FromResult(answer(request));
    }

    public static HttpResponseMessage Json(HttpStatusCode status, object body) =>
        new(status) { Content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json") };
}

public static class TestApp
{
    /// <summary>
    /// The Base.UI services registered as the program registers them, over the fake API.
    /// </summary>
    public static IServiceProvider Services(FakeApi api, MemoryStorage storage)
    {
        var services = new ServiceCollection();
        services.AddHttpClient(Constants.NAMED_HTTP_CLIENT_INTERNAL_API, c => c.BaseAddress = new Uri("http://127.0.0.1/"))
            .ConfigurePrimaryHttpMessageHandler(() => api);
        services.AddScoped<AuthenticationStateProvider, ApplicationAuthenticationStateProvider>();
        services.AddScoped<IInternalApiHttpClient, InternalApiHttpClient>();
        services.AddScoped<IAuthTokenService, AuthTokenService>();
        services.AddSingleton<IKeyValueStorageService>(storage);
        return services.BuildServiceProvider().CreateScope().ServiceProvider;
    }

    /// <summary>
    /// An unsigned JWT with the given payload.
    /// </summary>
    public static string Jwt(object payload)
    {
        // Base64url without padding: '=' trimmed, and '+' and '/' swapped for '-' and '_'.
        static string Part(object o) => Convert.ToBase64String(JsonSerializer.SerializeToUtf8Bytes(o)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        // The header says alg none and the third part is empty, so the token ends with a dot and
        // has no signature.
        return $"{Part(new { alg = "none", typ = "JWT" })}.{Part(payload)}.";
    }

    /// <summary>
    /// Unix seconds for now plus the offset, so a negative offset gives a time already past.
    /// </summary>
    public static long In(TimeSpan offset) => DateTimeOffset.UtcNow.Add(offset).ToUnixTimeSeconds();
}
