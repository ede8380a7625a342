// Stand-in for MAUI's BlazorWebView package: like it, maps the MAUI XAML namespace onto the
// BlazorWebView types, so that pages write <BlazorWebView> and <RootComponent> without a prefix.
[assembly: Microsoft.Maui.Controls.XmlnsDefinition("http://schemas.microsoft.com/dotnet/2021/maui", "Microsoft.AspNetCore.Components.WebView.Maui")]
