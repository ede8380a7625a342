// Stand-in for MAUI's BlazorWebView package: a component that the BlazorWebView renders into the
// element of its host page that the selector names.
namespace Microsoft.AspNetCore.Components.WebView.Maui;

public class RootComponent
{
    public string? Selector { get; set; }

    public Type? ComponentType { get; set; }
}
