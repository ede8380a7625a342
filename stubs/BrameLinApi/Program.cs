// Stand-in for the BrameLin back-end server, which this code does not hold: start-up, JSON errors, auth.
using System.ComponentModel.DataAnnotations;
using System.Security.Claims;
using Base.API.Exceptions;
using BrameLin.Shared.Resources;
using BrameLinApi;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;

var builder = WebApplication.CreateBuilder(args);
var dataFolder = builder.Configuration["DataFolder"] is { Length: > 0 } folder
    ? Path.GetFullPath(folder, builder.Environment.ContentRootPath)
    : Path.Combine(builder.Environment.ContentRootPath, "data");
Directory.CreateDirectory(Path.Combine(dataFolder, "files"));
var connectionString = $"Data Source={Path.Combine(dataFolder, "bramelin-api.db")}";

// The store, and the signing key kept in it, exist before anything is served.
using (var db = new Db(new DbContextOptionsBuilder<Db>().UseSqlite(connectionString).Options))
{
    db.Database.EnsureCreated();
    if (db.Settings.Find("SigningKey") is null)
    {
        db.Settings.Add(new Setting { Name = "SigningKey", Value = Convert.ToBase64String(System.Security.Cryptography.RandomNumberGenerator.GetBytes(64)) });
        db.SaveChanges();
    }
    builder.Services.AddSingleton(new Tokens(
        new SymmetricSecurityKey(Convert.FromBase64String(db.Settings.Find("SigningKey")!.Value)),
        TimeSpan.FromMinutes(builder.Configuration.GetValue("AccessTokenMinutes", 60))));
}

builder.Services.AddDbContext<Db>(o => o.UseSqlite(connectionString));
builder.Services.AddSingleton(new Mailer(dataFolder, builder.Configuration["AppSettings:FrontEndAppUrl"] ?? "http://127.0.0.1:5000/"));
builder.Services.AddSingleton(new Files(Path.Combine(dataFolder, "files")));
builder.Services.AddHostedService<ArchivedAccountsJob>();
builder.Services.Configure<RouteHandlerOptions>(o => o.ThrowOnBadRequest = true);
builder.WebHost.ConfigureKestrel(o => o.Limits.MaxRequestBodySize = 30_000_000);
builder.Services.AddAuthorization(o => o.AddPolicy(Constants.STANDARD_POLICY, p => p.RequireRole(Constants.STANDARD_ROLE)));
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer();
builder.Services.AddOptions<JwtBearerOptions>(JwtBearerDefaults.AuthenticationScheme).Configure<Tokens>((o, tokens) =>
{
    o.MapInboundClaims = false;
    o.TokenValidationParameters = new TokenValidationParameters
    {
        IssuerSigningKey = tokens.Key, ValidateIssuer = false, ValidateAudience = false,
        NameClaimType = "sub", RoleClaimType = "role",
    };
    o.Events = new JwtBearerEvents
    {
        OnChallenge = c => { c.HandleResponse(); return Problem(c.HttpContext, 401, "Status Code: Unauthorized"); },
        OnForbidden = c => Problem(c.HttpContext, 403, "Status Code: Forbidden"),
    };
});

var app = builder.Build();

// Every error is problem JSON whose title is the message the client shows or matches.
app.UseExceptionHandler(e => e.Run(context =>
{
    var error = context.Features.Get<IExceptionHandlerFeature>()?.Error;
    var (status, title) = error switch
    {
        BusinessException => (400, error.Message),
        KeyNotFoundException => (404, error.Message),
        UnauthorizedAccessException => (403, "Status Code: Forbidden"),
        BadHttpRequestException bad => (bad.StatusCode, bad.Message),
        _ => (500, "An unexpected error occurred."),
    };
    return Problem(context, status, title);
}));
app.UseAuthentication();
app.UseAuthorization();

app.MapGet("Health", () => Results.Ok());
app.MapGet("files/{name}", (string name, Files files) => files.Serve(name));
var api = app.MapGroup("").AddEndpointFilter(async (context, next) =>
{
    // The contracts' own validation attributes; the first message becomes the title.
    foreach (var argument in context.Arguments)
    {
        if (argument?.GetType().Namespace?.StartsWith("BrameLin.Shared") != true) continue;
        var results = new List<ValidationResult>();
        if (!Validator.TryValidateObject(argument, new ValidationContext(argument), results, true))
            throw new BusinessException(results[0].ErrorMessage ?? "The request is not valid.");
    }
    return await next(context);
});
var user = api.MapGroup("").RequireAuthorization(Constants.STANDARD_POLICY);
AuthEndpoints.Map(api.MapGroup("Auth"));
SyncEndpoints.Map(user.MapGroup("V1/Features/Sync"));
ItemEndpoints.Map(user.MapGroup("V1/Features/Item"));
ProfileEndpoints.Map(user.MapGroup("V1/Features"));
FollowingEndpoints.Map(user.MapGroup("V1/Features"), api.MapGroup("V1/Features/Public/Profile"));
PublicItemEndpoints.Map(api.MapGroup("Public/Item"));
app.Run();

static Task Problem(HttpContext context, int status, string title) =>
    Results.Problem(title: title, statusCode: status).ExecuteAsync(context);

namespace BrameLinApi
{
    public static class Caller
    {
        /// <summary>The signed-in user's id, or null on an anonymous call.</summary>
        public static Guid? IdOrNull(this ClaimsPrincipal principal) =>
            Guid.TryParse(principal.FindFirstValue("sub"), out var id) ? id : null;

        public static Guid Id(this ClaimsPrincipal principal) => principal.IdOrNull()!.Value;
    }
}
