using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using BrameLin.Shared.Features.Auth.Contracts.Responses;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;
using ItemSync = BrameLin.Shared.Features.Sync.Contracts.Item.Responses.SyncResponse;
using JunctionSync = BrameLin.Shared.Features.Sync.Contracts.ItemTagJunction.Responses.SyncResponse;
using UserSync = BrameLin.Shared.Features.Sync.Contracts.User.Responses.SyncResponse;

namespace BrameLinApi.Tests;

/// <summary>The rules of the back-end the client's jobs rest on, through plain HTTP.</summary>
public class ApiRulesTests
{
    [Fact]
    public async Task SignUp_ConfirmFromMailedLink_SignIn_Sync_AndARestartKeepsTheSession()
    {
        var folder = Directory.CreateTempSubdirectory("bramelin-api-").FullName;
        SignInResponse session;
        using (var api = new Api(folder))
        {
            Assert.Equal(HttpStatusCode.NoContent, (await api.SignUp("anna")).StatusCode);
            Assert.StartsWith("The email address has not been confirmed.", await Api.Title(await api.SignIn("anna")));
            var (id, token) = api.MailedLink("anna@example.com");
            Assert.True((await api.Send(HttpMethod.Post, "Auth/ConfirmEmailAddress", new { id, token })).IsSuccessStatusCode);

            session = (await (await api.SignIn("ANNA@example.com")).Content.ReadFromJsonAsync<SignInResponse>(Api.Json))!;
            var users = await api.Post<UserSync>("V1/Features/Sync/User/Sync", new { localUsers = Array.Empty<object>() }, session.AccessToken);
            var me = Assert.Single(users.Users);
            Assert.Equal((session.UserId, "anna@example.com", true), (me.Id, me.Email, me.AllowPublicLink));
        }

        // Users, tokens and the signing key live in the data folder.
        using var restarted = new Api(folder);
        Assert.True((await restarted.Send(HttpMethod.Get, "V1/Features/Settings/GetPage", token: session.AccessToken)).IsSuccessStatusCode);
        var refreshed = await restarted.Post<SignInResponse>("Auth/RefreshAccessToken", new { session.UserId, session.AccessToken, session.RefreshToken });
        Assert.Equal(session.UserId, refreshed.UserId);
        // The refresh token is used up, and a new sign-in ends the session before it.
        Assert.Equal("The refresh token is not valid.", await Api.Title(await restarted.Send(HttpMethod.Post, "Auth/RefreshAccessToken", new { session.RefreshToken })));
        await restarted.SignIn("anna");
        Assert.Equal("The refresh token is not valid.", await Api.Title(await restarted.Send(HttpMethod.Post, "Auth/RefreshAccessToken", new { refreshed.RefreshToken })));
        Directory.Delete(folder, true);
    }

    [Fact]
    public async Task SignIn_RefusalsCarryTheTitlesTheSignInPageMatches_AndTheJobDeletesAccountsArchivedTwoWeeks()
    {
        using var api = new Api();
        var anna = await api.NewUser("anna");
        Assert.Equal("This user does not exist.", await Api.Title(await api.SignIn("nobody")));
        Assert.Equal("The password is incorrect.", await Api.Title(await api.SignIn("anna", "wrong")));

        await api.WithDb(async db => { (await db.Users.SingleAsync()).AgreeToTermsOfUseAndPrivacyPolicy = false; await db.SaveChangesAsync(); });
        Assert.StartsWith("The Terms of Use and Privacy Policy have not been accepted.", await Api.Title(await api.SignIn("anna")));
        await api.Send(HttpMethod.Patch, "Auth/AcceptTermsOfUseAndPrivacyPolicy", new { userNameOrEmailAddress = "anna" });

        await api.Send(HttpMethod.Post, "V1/Features/Settings/ArchiveAccount", token: anna.AccessToken);
        Assert.StartsWith("The user is archived.", await Api.Title(await api.SignIn("anna")));
        await api.Send(HttpMethod.Patch, "Auth/UnarchiveUser", new { userNameOrEmailAddress = "anna" });
        Assert.True((await api.SignIn("anna")).IsSuccessStatusCode);

        var job = api.Service<IEnumerable<IHostedService>>().OfType<ArchivedAccountsJob>().Single();
        await api.Send(HttpMethod.Post, "V1/Features/Settings/ArchiveAccount", token: anna.AccessToken);
        await job.DoWork(null!);
        Assert.StartsWith("The user is archived.", await Api.Title(await api.SignIn("anna")));
        await api.WithDb(async db => { (await db.Users.SingleAsync()).ArchivedSince = DateTime.UtcNow.AddDays(-15); await db.SaveChangesAsync(); });
        await job.DoWork(null!);
        Assert.Equal("This user does not exist.", await Api.Title(await api.SignIn("anna")));
    }

    [Fact]
    public async Task Sync_IsScopedPerUser_AndReportsDeletedIds()
    {
        using var api = new Api();
        var (anna, bob) = (await api.NewUser("anna"), await api.NewUser("bob"));
        Guid item = Guid.CreateVersion7(), tag = Guid.CreateVersion7(), junction = Guid.CreateVersion7(), unknown = Guid.CreateVersion7();
        await api.Post<object>("V1/Features/Sync/Item/Create", new { id = item, rowVersion = "", name = "Bike", details = (string?)null, isPrivate = true, allowMultiplePurchases = false, images = Array.Empty<string>(), links = Array.Empty<string>() }, anna.AccessToken);
        await api.Post<object>("V1/Features/Sync/ItemTag/Create", new { id = tag, rowVersion = "", name = "Birthday" }, anna.AccessToken);
        await api.Post<object>("V1/Features/Sync/ItemTagJunction/Create", new { id = junction, rowVersion = "", itemId = item, tagId = tag }, anna.AccessToken);

        var local = new { localItems = new[] { new { id = item, rowVersion = "" }, new { id = unknown, rowVersion = "" } } };
        var bobs = await api.Post<ItemSync>("V1/Features/Sync/Item/Sync", local, bob.AccessToken);
        Assert.Empty(bobs.Items);
        Assert.Equal([item], bobs.DeletedItemIds); // Anna's item is private: Bob's copy of it goes.
        Assert.Equal(item, Assert.Single((await api.Post<ItemSync>("V1/Features/Sync/Item/Sync", local, anna.AccessToken)).Items).Id);
        Assert.Equal(HttpStatusCode.Unauthorized, (await api.Send(HttpMethod.Post, "V1/Features/Sync/Item/Sync", local)).StatusCode);

        // Delete is idempotent; Item reports only what it deleted, Junction every id that is no live row.
        Assert.True((await api.Send(HttpMethod.Delete, $"V1/Features/Sync/Item/Delete/{item}", token: anna.AccessToken)).IsSuccessStatusCode);
        Assert.True((await api.Send(HttpMethod.Delete, $"V1/Features/Sync/Item/Delete/{item}", token: anna.AccessToken)).IsSuccessStatusCode);
        Assert.Equal([item], (await api.Post<ItemSync>("V1/Features/Sync/Item/Sync", local, anna.AccessToken)).DeletedItemIds);
        var junctions = await api.Post<JunctionSync>("V1/Features/Sync/ItemTagJunction/Sync", new { localItemTagJunctions = new[] { new { id = junction, rowVersion = "" }, new { id = unknown, rowVersion = "" } } }, anna.AccessToken);
        Assert.Equal([junction, unknown], junctions.DeletedItemTagJunctionIds);
    }

    [Fact]
    public async Task ImageUpload_ReadsTheHeaders_AndReturnsTheServedFileAsAJsonString()
    {
        using var api = new Api();
        var anna = await api.NewUser("anna");
        var item = Guid.CreateVersion7();
        await api.Post<object>("V1/Features/Sync/Item/Create", new { id = item, rowVersion = "", name = "Bike", details = (string?)null, isPrivate = false, allowMultiplePurchases = false, images = Array.Empty<string>(), links = Array.Empty<string>() }, anna.AccessToken);

        var file = new ByteArrayContent([1, 2, 3]);
        file.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
        var request = new HttpRequestMessage(HttpMethod.Post, "V1/Features/Item/Details/ImageUpload") { Content = new MultipartFormDataContent { { file, "file", "photo.jpg" } } };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", anna.AccessToken);
        request.Headers.Add("userId", anna.UserId.ToString());
        request.Headers.Add("itemId", item.ToString());
        var response = await api.Http.SendAsync(request);

        Assert.Equal("application/json", response.Content.Headers.ContentType?.MediaType);
        var url = (await response.Content.ReadFromJsonAsync<string>())!;
        Assert.Equal([1, 2, 3], await api.Http.GetByteArrayAsync(url));
        Assert.Equal([url], Assert.Single((await api.Post<ItemSync>("V1/Features/Sync/Item/Sync", new { localItems = Array.Empty<object>() }, anna.AccessToken)).Items).Images);
    }
}
