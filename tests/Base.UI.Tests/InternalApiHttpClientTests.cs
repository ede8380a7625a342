/*
 * Builds the client over a FakeApi that answers through a delegate and records every request in
 * order, with tokens kept in MemoryStorage, and checks error handling, token refresh and the retry
 * of a refused GET.
 */
using System.Net;
using Base.UI.Clients.InternalApiHttpClient;
using Microsoft.Extensions.DependencyInjection;

namespace Base.UI.Tests;

public class InternalApiHttpClientTests
{
    [Fact]
    public async Task A_problem_response_throws_with_its_title()
    {
        // A problem-details body with status 400; the exception's message must be its title.
        var api = new FakeApi(_ => FakeApi.Json(HttpStatusCode.BadRequest, new { type = "about:blank", title = "The password is incorrect.", status = 400 }));
        var client = TestApp.Services(api, new MemoryStorage()).GetRequiredService<IInternalApiHttpClient>();

        var e = await Assert.ThrowsAsync<InternalApiHttpClientException>(() => client.PostAsync<object, object>("Auth/SignIn", new { userNameOrEmailAddress = "anna" }));

        Assert.Equal("The password is incorrect.", e.Message);
    }

    [Fact]
    public async Task An_expired_token_is_refreshed_stored_and_sent()
    {
        var newToken = TestApp.Jwt(new { sub = "1", exp = TestApp.In(TimeSpan.FromHours(1)) });
        // The refresh endpoint returns a new token pair, and every other request gets 204.
        var api = new FakeApi(r => r.RequestUri!.AbsolutePath == "/Auth/RefreshAccessToken"
            ? FakeApi.Json(HttpStatusCode.OK, new { accessToken = newToken, refreshToken = "refresh-2" })
            : new HttpResponseMessage(HttpStatusCode.NoContent));
        var storage = new MemoryStorage();
        // An access token that expired an hour ago makes the client refresh before it sends the
        // request.
        storage.Items["AccessToken"] = TestApp.Jwt(new { sub = "1", exp = TestApp.In(TimeSpan.FromHours(-1)) });
        storage.Items["RefreshToken"] = "refresh-1";
        var client = TestApp.Services(api, storage).GetRequiredService<IInternalApiHttpClient>();

        await client.GetAsync<object>("V1/Features/Profile/Page");

        // The refresh goes out first and the original request second, with no other requests in
        // between.
        Assert.Equal(["/Auth/RefreshAccessToken", "/V1/Features/Profile/Page"], api.Requests.Select(r => r.RequestUri!.AbsolutePath));
        Assert.Contains("refresh-1", await api.Requests[0].Content!.ReadAsStringAsync());
        // The refresh call carries no Authorization header, and the old refresh token travels in
        // its body.
        Assert.Null(api.Requests[0].Headers.Authorization);
        Assert.Equal($"Bearer {newToken}", api.Requests[1].Headers.Authorization!.ToString());
        // The refresh token returned by the API replaces the stored one.
        Assert.Equal("refresh-2", storage.Items["RefreshToken"]);
    }

    [Fact]
    public async Task Without_stored_tokens_the_request_goes_out_alone_and_without_a_token()
    {
        var api = new FakeApi(_ => new HttpResponseMessage(HttpStatusCode.NoContent));
        var client = TestApp.Services(api, new MemoryStorage()).GetRequiredService<IInternalApiHttpClient>();

        await client.PostAsync<object>("Auth/SignUp");

        // Single also proves that no refresh was attempted without a stored refresh token.
        Assert.Null(Assert.Single(api.Requests).Headers.Authorization);
    }

    [Fact]
    public async Task A_get_the_server_refuses_as_a_protocol_violation_is_sent_again_as_a_post_with_its_headers()
    {
        var token = TestApp.Jwt(new { sub = "1", exp = TestApp.In(TimeSpan.FromHours(1)) });
        // Every GET throws as if the server broke the protocol; POSTs succeed.
        var api = new FakeApi(r => r.Method == HttpMethod.Get ? throw new ProtocolViolationException() : new HttpResponseMessage(HttpStatusCode.NoContent));
        var storage = new MemoryStorage();
        storage.Items["AccessToken"] = token;
        var client = TestApp.Services(api, storage).GetRequiredService<IInternalApiHttpClient>();

        await client.GetAsync<object>("V1/Features/Profile/Page");

        var post = api.Requests.Last();
        // The resent request is a POST that keeps the bearer token and the JSON Accept header.
        Assert.Equal((HttpMethod.Post, $"Bearer {token}", "application/json"), (post.Method, post.Headers.Authorization!.ToString(), post.Headers.Accept.ToString()));
    }
}
