// Stand-in for MAUI's BlazorWebView package: registers the services that Blazor components need
// when a BlazorWebView renders them (those of the real Microsoft.AspNetCore.Components.WebView).
namespace Microsoft.Extensions.DependencyInjection;

public static class BlazorWebViewServiceCollectionExtensions
{
    public static IServiceCollection AddMauiBlazorWebView(this IServiceCollection services) =>
        services.AddBlazorWebView();
}
