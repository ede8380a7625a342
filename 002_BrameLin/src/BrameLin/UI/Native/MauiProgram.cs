/*
 * Builds the MAUI Blazor host and initializes it before returning. Registrations cover the web
 * view, configuration merged from an embedded JSON file, a named HTTP client, auth, localization,
 * an SQLite context factory, platform services, feature facades and per-entity sync strategies.
 * After Build, three singletons are copied into AppDbContext statics and a static localizer is
 * set. Database, connectivity, sync and culture setup then run in that order while the caller
 * waits.
 */
using Base.UI.Localization;
using Base.UI.Native.Services.Browser;
using Base.UI.Native.Services.KeyValueStorage;
using Base.UI.Services.Browser;
using Base.UI.Services.KeyValueStorageService;
using Base.Shared.Services;
using Base.UI;
using Base.UI.Clients.InternalApiHttpClient;
using Base.UI.Services.AuthTokenService;
using Base.UI.Services.AlertService;
using Base.UI.Native.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using SQLitePCL;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.AspNetCore.Components.WebView;
using Microsoft.Extensions.Configuration;
using Microsoft.Maui.Networking;
using BrameLin.UI.Shared.Persistence;
using Microsoft.EntityFrameworkCore;
using BrameLin.UI.Native.Persistence;
using BrameLin.UI.Shared.Features._Shared.Share;
using BrameLin.UI.Shared.Features.Item.Mine;
using BrameLin.UI.Shared.Features.Item.Details;
using BrameLin.UI.Shared.Features.Item.Purchased;
using BrameLin.UI.Shared.Features.Following;
using BrameLin.UI.Shared.Features.Profile;
using BrameLin.UI.Shared.Features.Settings;
using BrameLin.UI.Shared.Features.Public.Profile;
using BrameLin.UI.Shared.Features.Public.Item;
using BrameLin.UI.Shared.Features.Auth._Shared;
using BrameLin.UI.Shared.Features.Sync.Strategies;
using BrameLin.UI.Shared.Features.Sync;
using System.Reflection;

namespace BrameLin.UI.Native;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder()
            .UseMauiApp<App>()
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
            });

        builder.Services.AddMauiBlazorWebView();

        // Load embedded appsettings.json manually for BlazorWebView WASM
        var assembly = Assembly.GetExecutingAssembly();
        // The resource name is the default namespace plus the wwwroot path. On a mismatch the
        // stream is null and the JSON is silently skipped.
        using var stream = assembly.GetManifestResourceStream("BrameLin.UI.Native.wwwroot.appsettings.json");
        if (stream != null)
        {
            var configuration = new ConfigurationBuilder()
                .AddJsonStream(stream)
                .Build();

            // Merging the file as a source makes its keys readable through builder.Configuration,
            // including the URL read below.
            builder.Configuration.AddConfiguration(configuration);
        }
        
        // This delegate runs whenever the named client is created, not at registration, so a
        // missing BackEndAppUrl throws on first use rather than at startup.
        builder.Services.AddHttpClient(Constants.NAMED_HTTP_CLIENT_INTERNAL_API, (c) =>
        {
            var backEndAppUrl = builder.Configuration.GetSection("AppSettings:BackEndAppUrl").Value;
            if (string.IsNullOrWhiteSpace(backEndAppUrl))
                throw new ArgumentException("AppSettings:BackEndAppUrl is not set in the configuration file.");
            c.BaseAddress = new Uri(backEndAppUrl);
        });

        builder.Services.AddAuthorizationCore();
        builder.Services.AddScoped<AuthenticationStateProvider, ApplicationAuthenticationStateProvider>();
        builder.Services.AddLocalization();
        builder.Services.AddSingleton(Connectivity.Current);
        
        // Register database services
        builder.Services.AddSingleton<IDatabaseOrchestrator, DatabaseOrchestrator>();

        // Sets up the native SQLite provider, which must happen before any SQLite connection is
        // opened.
        SQLitePCL.Batteries_V2.Init();
        // AppDataDirectory is private per-app storage, so the database file persists between
        // launches.
        var dbPath = Path.Combine(FileSystem.AppDataDirectory, "BrameLin.db");
        var connectionString = $"Filename={dbPath};Password=DATABASE_PASSWORD_PLACEHOLDER";
        // A singleton factory can be injected into singleton and scoped services alike. Each
        // context it creates belongs to the caller, which must dispose it.
        builder.Services.AddDbContextFactory<AppDbContext>((options) => options.UseSqlite(connectionString),lifetime: ServiceLifetime.Singleton);
        
        builder.Services.AddScoped<IInternalApiHttpClient, InternalApiHttpClient>();
        builder.Services.AddScoped<IAuthTokenService, AuthTokenService>();
        builder.Services.AddScoped<IAlertService, AlertService>();
        builder.Services.AddScoped<IBrowserService, MauiBrowserService>();
        builder.Services.AddScoped<IKeyValueStorageService, KeyValueStorageService>();
        builder.Services.AddSingleton<IConnectivityService, MauiConnectivityService>();
        builder.Services.AddScoped<IShareProvider, ShareProvider>();
        
        // Features: to add a new service implementation, register it here.
        builder.Services.AddScoped<AuthFacade>();
        builder.Services.AddScoped<MineFacade>();
        builder.Services.AddScoped<DetailsFacade>();
        builder.Services.AddScoped<PurchasedFacade>();
        builder.Services.AddScoped<FollowingFacade>();
        // Two ProfileFacade types exist, here and under Public.Profile, and both namespaces are
        // imported, so each registration needs a qualified name.
        builder.Services.AddScoped<BrameLin.UI.Shared.Features.Profile.ProfileFacade>();
        builder.Services.AddScoped<UpdateProfileFacade>();
        builder.Services.AddScoped<SettingsFacade>();
        builder.Services.AddScoped<Shared.Features.Public.Profile.ProfileFacade>();
        builder.Services.AddScoped<Shared.Features.Public.Item.ItemFacade>();
        
        // Register sync services
        // Sync strategies
        builder.Services.AddScoped<ISyncStrategy<Shared.Persistence.Entities.User>, UserSyncStrategy>();
        builder.Services.AddScoped<ISyncStrategy<Shared.Persistence.Entities.Item>, ItemSyncStrategy>();
        builder.Services.AddScoped<ISyncStrategy<Shared.Persistence.Entities.ItemTag>, ItemTagSyncStrategy>();
        builder.Services.AddScoped<ISyncStrategy<Shared.Persistence.Entities.ItemTagJunction>, ItemTagJunctionSyncStrategy>();
        builder.Services.AddScoped<ISyncStrategy<Shared.Persistence.Entities.ItemEvent>, ItemEventSyncStrategy>();
        builder.Services.AddScoped<ISyncStrategy<Shared.Persistence.Entities.ItemPurchase>, ItemPurchaseSyncStrategy>();
        builder.Services.AddScoped<ISyncStrategy<Shared.Persistence.Entities.ItemQuestion>, ItemQuestionSyncStrategy>();
        builder.Services.AddScoped<ISyncStrategy<Shared.Persistence.Entities.Follower>, FollowerSyncStrategy>();

        // Sync coordinator
        builder.Services.AddSingleton<SyncCoordinator>();
        builder.Services.AddScoped<ISyncHelper, SyncHelper>();
        
        var host = builder.Build();
        
        // Get the database orchestrator and set it when initialized
        var databaseOrchestrator = host.Services.GetRequiredService<IDatabaseOrchestrator>();
        // These are set right after Build and before initialization starts, so every AppDbContext
        // created from then on sees the same singleton instances the container hands out.
        AppDbContext.DatabaseOrchestrator = databaseOrchestrator; 
        
        // Get the connectivity service and set it when initialized
        var connectivityService = host.Services.GetRequiredService<IConnectivityService>();
        AppDbContext.ConnectivityService = connectivityService;

        // Get the sync coordinator and set it when initialized
        var syncCoordinator = host.Services.GetRequiredService<SyncCoordinator>();
        AppDbContext.SyncCoordinatorService = syncCoordinator;

        // Set shared localizer for use in non-injectable contexts
        StaticLocalizationHelper.Localizer = host.Services.GetRequiredService<IStringLocalizer<Shared.Localization.SharedResource>>();
        
        // Initialize database, connectivity, sync and culture before the app is returned
        Task.Run(async () =>
        {
            await databaseOrchestrator.EnsureInitializedAsync();
            await connectivityService.InitializeAsync("Health",TimeSpan.FromSeconds(30));
            await syncCoordinator.InitializeAsync();
            // As the last step, this sets the process-wide default culture, used by threads that
            // haven't set their own.
            await host.SetDefaultUICulture();
        }).GetAwaiter().GetResult();

        return host;
    }
}
