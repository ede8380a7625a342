using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using BrameLin.Shared.Features.Auth.Contracts.Responses;
using BrameLinApi;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace BrameLinApi.Tests;

/// <summary>The API stand-in in-process over a data folder, spoken to with the client's JSON rules.</summary>
public sealed class Api : IDisposable
{
    public static readonly JsonSerializerOptions Json = new() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };
    // Any type of the API's assembly names its entry point; its Program stays internal.
    private readonly WebApplicationFactory<Db> _factory;
    private readonly bool _ownsFolder;
    public string Folder { get; }
    public HttpClient Http { get; }

    public Api(string? folder = null)
    {
        _ownsFolder = folder is null;
        Folder = folder ?? Directory.CreateTempSubdirectory("bramelin-api-").FullName;
        _factory = new WebApplicationFactory<Db>().WithWebHostBuilder(b => b.UseSetting("DataFolder", Folder));
        Http = _factory.CreateClient();
    }

    public async Task<HttpResponseMessage> Send(HttpMethod method, string url, object? body = null, string? token = null)
    {
        var request = new HttpRequestMessage(method, url) { Content = body is null ? null : JsonContent.Create(body, body.GetType(), options: Json) };
        if (token is not null) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return await Http.SendAsync(request);
    }

    public async Task<T> Post<T>(string url, object body, string? token = null)
    {
        var response = await Send(HttpMethod.Post, url, body, token);
        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        return response.StatusCode == System.Net.HttpStatusCode.NoContent ? default! : (await response.Content.ReadFromJsonAsync<T>(Json))!;
    }

    public static async Task<string?> Title(HttpResponseMessage response) =>
        (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("title").GetString();

    public Task<HttpResponseMessage> SignIn(string name, string password = "Secret1") =>
        Send(HttpMethod.Post, "Auth/SignIn", new { userNameOrEmailAddress = name, password });

    public Task<HttpResponseMessage> SignUp(string name) => Send(HttpMethod.Post, "Auth/SignUp", new
    {
        userName = name, emailAddress = $"{name}@example.com", confirmEmailAddress = $"{name}@example.com", password = "Secret1",
        confirmPassword = "Secret1", firstName = name, lastName = "Tester", birthday = (DateOnly?)null, address = (string?)null,
        phoneNumber = (string?)null, agreeToMarketingCommunications = false, agreeToTermsOfUseAndPrivacyPolicy = true,
    });

    /// <summary>Id and Token of the last confirmation link mailed to the address.</summary>
    public (string Id, string Token) MailedLink(string email)
    {
        var mail = File.ReadAllText(Path.Combine(Folder, "mails.txt")).Split("--- Mail").Last(m => m.Contains($"To: {email}"));
        var link = Regex.Match(mail, @"http://\S+/ConfirmEmailAddress\?Id=(?<id>[^&\s]+)&Token=(?<token>\S+)");
        return (link.Groups["id"].Value, link.Groups["token"].Value);
    }

    /// <summary>Signs up, confirms from the mailed link and signs in.</summary>
    public async Task<SignInResponse> NewUser(string name)
    {
        await SignUp(name);
        var (id, token) = MailedLink($"{name}@example.com");
        await Send(HttpMethod.Post, "Auth/ConfirmEmailAddress", new { id, token });
        return (await (await SignIn(name)).Content.ReadFromJsonAsync<SignInResponse>(Json))!;
    }

    public async Task WithDb(Func<Db, Task> change)
    {
        using var scope = _factory.Services.CreateScope();
        await change(scope.ServiceProvider.GetRequiredService<Db>());
    }

    public T Service<T>() where T : notnull => _factory.Services.GetRequiredService<T>();

    public void Dispose()
    {
        _factory.Dispose();
        if (_ownsFolder) Directory.Delete(Folder, true);
    }
}
