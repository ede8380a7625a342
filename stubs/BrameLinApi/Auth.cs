// Stand-in for the BrameLin back-end server, which this code does not hold: Auth endpoints, tokens, mails.
using System.Security.Claims;
using System.Security.Cryptography;
using Base.API.Exceptions;
using BrameLin.Shared.Features.Auth.Contracts.Requests;
using BrameLin.Shared.Features.Auth.Contracts.Responses;
using BrameLin.Shared.Resources;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace BrameLinApi;

/// <summary>The client's AuthTokenService sends what it holds; only the refresh token counts.</summary>
public record RefreshAccessTokenRequest(Guid? UserId, string? AccessToken, string? RefreshToken);

public class Tokens(SymmetricSecurityKey key, TimeSpan accessTokenLifetime)
{
    public SymmetricSecurityKey Key { get; } = key;

    public static string NewSecret() => Convert.ToHexString(RandomNumberGenerator.GetBytes(32));

    /// <summary>Issues a new pair; the new refresh token replaces the user's last one (one session per user).</summary>
    public SignInResponse Issue(User user)
    {
        var id = user.Id.ToString();
        var accessToken = new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Claims = new Dictionary<string, object>
            {
                ["sub"] = id, ["nameid"] = id, ["unique_name"] = user.UserName, ["name"] = user.UserName,
                ["email"] = user.Email, ["role"] = Constants.STANDARD_ROLE, [ClaimTypes.Role] = Constants.STANDARD_ROLE,
            },
            Expires = DateTime.UtcNow.Add(accessTokenLifetime),
            SigningCredentials = new SigningCredentials(Key, SecurityAlgorithms.HmacSha256),
        });
        user.RefreshToken = NewSecret();
        user.LastActive = DateTime.UtcNow;
        return new SignInResponse { UserId = user.Id, AccessToken = accessToken, RefreshToken = user.RefreshToken };
    }
}

/// <summary>Writes the mails the server would send to the console and to mails.txt in the data folder.</summary>
public class Mailer(string dataFolder, string frontEndAppUrl)
{
    private readonly object _gate = new();

    public string Link(string pathAndQuery) => new Uri(new Uri(frontEndAppUrl), pathAndQuery).ToString();

    public void Send(string to, string subject, string body)
    {
        var mail = $"--- Mail {DateTime.UtcNow:O}\nTo: {to}\nSubject: {subject}\n\n{body}\n\n";
        lock (_gate)
        {
            Console.Write(mail);
            File.AppendAllText(Path.Combine(dataFolder, "mails.txt"), mail);
        }
    }

    public void SendEmailConfirmation(User user, string subject) => Send(user.Email, subject,
        $"Hello {user.FirstName},\n\nplease confirm your email address by opening this link:\n" +
        Link($"ConfirmEmailAddress?Id={user.Id}&Token={user.EmailToken}"));
}

public static class AuthEndpoints
{
    private static readonly PasswordHasher<User> Hasher = new();

    public static void Map(RouteGroupBuilder auth)
    {
        auth.MapPost("SignUp", async (SignUpRequest request, Db db, Mailer mailer) =>
        {
            if (await db.Users.AnyAsync(u => u.UserName == request.UserName))
                throw new BusinessException("The user name is already taken.");
            if (await db.Users.AnyAsync(u => u.Email == request.EmailAddress))
                throw new BusinessException("The email address is already in use.");
            var user = new User
            {
                Id = Guid.CreateVersion7(), UserName = request.UserName, Email = request.EmailAddress,
                FirstName = request.FirstName, LastName = request.LastName, Birthday = request.Birthday,
                Address = request.Address, PhoneNumber = request.PhoneNumber,
                AgreeToMarketingCommunications = request.AgreeToMarketingCommunications,
                AgreeToTermsOfUseAndPrivacyPolicy = request.AgreeToTermsOfUseAndPrivacyPolicy,
                Created = DateTime.UtcNow, LastActive = DateTime.UtcNow, EmailToken = Tokens.NewSecret(),
            };
            SetPassword(user, request.Password);
            db.Users.Add(user);
            await db.SaveChangesAsync();
            mailer.SendEmailConfirmation(user, "Confirm your email address");
            return Results.NoContent();
        });

        auth.MapPost("SignIn", async (SignInRequest request, Db db, Tokens tokens) =>
        {
            var user = await Find(db, request.UserNameOrEmailAddress);
            if (!PasswordMatches(user, request.Password))
                throw new BusinessException("The password is incorrect.");
            if (!user.EmailConfirmed)
                throw new BusinessException("The email address has not been confirmed.");
            if (!user.AgreeToTermsOfUseAndPrivacyPolicy)
                throw new BusinessException("The Terms of Use and Privacy Policy have not been accepted.");
            if (user.Archived)
                throw new BusinessException("The user is archived.");
            var response = tokens.Issue(user);
            await db.SaveChangesAsync();
            return Results.Json(response);
        });

        auth.MapPost("RefreshAccessToken", async (RefreshAccessTokenRequest request, Db db, Tokens tokens) =>
        {
            var user = string.IsNullOrEmpty(request.RefreshToken) ? null
                : await db.Users.FirstOrDefaultAsync(u => u.RefreshToken == request.RefreshToken);
            if (user is null || user.Archived)
                throw new BusinessException("The refresh token is not valid.");
            var response = tokens.Issue(user);
            await db.SaveChangesAsync();
            return Results.Json(response);
        });

        auth.MapPost("RequestConfirmEmailAddressToken", async (RequestConfirmEmailAddressTokenRequest request, Db db, Mailer mailer) =>
        {
            var user = await Find(db, request.UserNameOrEmailAddress);
            user.EmailToken ??= Tokens.NewSecret();
            await db.SaveChangesAsync();
            mailer.SendEmailConfirmation(user, "Confirm your email address");
            return Results.NoContent();
        });

        auth.MapPost("ConfirmEmailAddress", async (ConfirmEmailAddressRequest request, Db db) =>
        {
            var user = await db.Users.FindAsync(request.Id) ?? throw new BusinessException("This user does not exist.");
            if (user.EmailConfirmed) return Results.NoContent();
            if (user.EmailToken != request.Token) throw new BusinessException("The confirmation link is not valid.");
            user.EmailConfirmed = true;
            await db.SaveChangesAsync();
            return Results.NoContent();
        });

        auth.MapPatch("AcceptTermsOfUseAndPrivacyPolicy", async (AcceptTermsOfUseAndPrivacyPolicyRequest request, Db db) =>
        {
            (await Find(db, request.UserNameOrEmailAddress)).AgreeToTermsOfUseAndPrivacyPolicy = true;
            await db.SaveChangesAsync();
            return Results.NoContent();
        });

        auth.MapPatch("UnarchiveUser", async (UnarchiveRequest request, Db db) =>
        {
            var user = await Find(db, request.UserNameOrEmailAddress);
            user.Archived = false;
            user.ArchivedSince = null;
            await db.SaveChangesAsync();
            return Results.NoContent();
        });

        auth.MapPost("ResetPassword", async (ResetPasswordRequest request, Db db, Mailer mailer) =>
        {
            var user = await Find(db, request.UserNameOrEmailAddress);
            user.ResetToken = Tokens.NewSecret();
            await db.SaveChangesAsync();
            mailer.Send(user.Email, "Reset your password",
                $"Hello {user.FirstName},\n\nopen this link to choose a new password:\n" +
                mailer.Link($"ChangePassword?Id={user.Id}&Token={user.ResetToken}"));
            return Results.NoContent();
        });

        auth.MapPost("ChangePassword", async (ChangePasswordRequest request, Db db) =>
        {
            var user = await db.Users.FindAsync(request.Id) ?? throw new BusinessException("This user does not exist.");
            if (user.ResetToken is null || user.ResetToken != request.Token)
                throw new BusinessException("The password reset link is not valid.");
            SetPassword(user, request.Password);
            user.ResetToken = null;
            await db.SaveChangesAsync();
            return Results.NoContent();
        });
    }

    public static bool PasswordMatches(User user, string password) =>
        Hasher.VerifyHashedPassword(user, user.PasswordHash, password) != PasswordVerificationResult.Failed;

    public static void SetPassword(User user, string password) => user.PasswordHash = Hasher.HashPassword(user, password);

    private static async Task<User> Find(Db db, string userNameOrEmailAddress) =>
        await db.Users.FirstOrDefaultAsync(u => u.UserName == userNameOrEmailAddress || u.Email == userNameOrEmailAddress)
        ?? throw new BusinessException("This user does not exist.");
}
