/*
 * Declares awaitable dialogs: a plain alert, a two-button prompt that yields a bool, and an action
 * sheet that yields a string.
 */
namespace Base.UI.Services.AlertService;

public interface IAlertService
{
    ValueTask ShowAlert(string title, string message, AlertType alertType = AlertType.Info);
    ValueTask<bool> ShowPrompt(string title, string message, string acceptText = "Yes", string cancelText = "No",
        AlertType alertType = AlertType.Info);

    ValueTask<string> ShowActionSheet(string title, string cancelText, string destroyText, params string[] options);
}
