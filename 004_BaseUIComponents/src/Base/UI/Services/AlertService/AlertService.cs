using System.Text.Json;
using Microsoft.JSInterop;

namespace Base.UI.Services.AlertService;

/// <summary>
/// Alerts and prompts in the page through SweetAlert2 (the global Swal, loaded by the host page).
/// An AlertType's name in lower case is a SweetAlert2 icon. Messages are HTML.
/// </summary>
public class AlertService(IJSRuntime jsRuntime) : IAlertService
{
    private record SwalResult(bool IsConfirmed, bool IsDenied, JsonElement? Value);

    private static string ToIcon(AlertType alertType) => alertType.ToString().ToLowerInvariant();

    public async ValueTask ShowAlert(string title, string message, AlertType alertType = AlertType.Info)
    {
        await jsRuntime.InvokeVoidAsync("Swal.fire", new { title, html = message, icon = ToIcon(alertType) });
    }

    public async ValueTask<bool> ShowPrompt(string title, string message, string acceptText = "Yes", string cancelText = "No",
        AlertType alertType = AlertType.Info)
    {
        var result = await jsRuntime.InvokeAsync<SwalResult>("Swal.fire", new
        {
            title, html = message, icon = ToIcon(alertType),
            showCancelButton = true, confirmButtonText = acceptText, cancelButtonText = cancelText
        });
        return result.IsConfirmed;
    }

    /// <summary>
    /// Returns the chosen option, destroyText when that button is pressed, else cancelText.
    /// </summary>
    public async ValueTask<string> ShowActionSheet(string title, string cancelText, string destroyText, params string[] options)
    {
        var result = await jsRuntime.InvokeAsync<SwalResult>("Swal.fire", new
        {
            title, input = "select", inputOptions = options.ToDictionary(o => o),
            showCancelButton = true, cancelButtonText = cancelText,
            showDenyButton = destroyText is not null, denyButtonText = destroyText
        });
        return result.IsConfirmed ? result.Value?.GetString() ?? cancelText : result.IsDenied ? destroyText : cancelText;
    }
}
