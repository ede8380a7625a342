/*
 * Builds the app's services over a fake API and in-memory storage, and checks that the
 * authentication state comes from the stored access token; it also checks how localization keys
 * are made from messages.
 */
using Base.UI.Localization;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;

namespace Base.UI.Tests;

public class AuthenticationAndLocalizationTests
{
    [Fact]
    public async Task The_authentication_state_is_the_stored_token_with_its_roles()
    {
        var storage = new MemoryStorage();
        var provider = TestApp.Services(new FakeApi(_ => new HttpResponseMessage()), storage).GetRequiredService<AuthenticationStateProvider>();

        // With nothing stored, the user is anonymous.
        Assert.False((await provider.GetAuthenticationStateAsync()).User.Identity!.IsAuthenticated);

        // The token expired an hour ago yet still yields an authenticated user with both roles, so
        // this state is read from the stored claims without checking expiry.
        storage.Items["AccessToken"] = TestApp.Jwt(new { sub = "1", role = new[] { "Standard", "Administrator" }, exp = TestApp.In(TimeSpan.FromHours(-1)) });
        var user = (await provider.GetAuthenticationStateAsync()).User;

        Assert.True(user.Identity!.IsAuthenticated);
        Assert.True(user.IsInRole("Standard") && user.IsInRole("Administrator"));
    }

    [Fact]
    public void ToValidIdentifier_turns_every_non_alphanumeric_character_into_an_underscore()
    {
        // The space and the final period each become an underscore, which leaves a trailing one.
        Assert.Equal("The_password_is_incorrect_", StaticLocalizationHelper.ToValidIdentifier("The password is incorrect."));
        // A period followed by a space becomes two underscores.
        Assert.Equal("There_is_a_problem_with_connecting_to_our_servers_right_now__This_could_be_due_to_a_temporary_network_issue",
            StaticLocalizationHelper.ToValidIdentifier("There is a problem with connecting to our servers right now. This could be due to a temporary network issue"));
    }
}
