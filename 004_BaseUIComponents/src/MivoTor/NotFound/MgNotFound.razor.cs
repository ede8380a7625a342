/*
 * Renders a centered not-found page with a large Title, a Message tagged with MessageTestId, and a
 * button that sends the browser to HomePath. Every text, the test id and the target path are
 * parameters with defaults. Unlike the other components in this set, it does not wrap its content
 * in an error boundary.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Base.UI.Components.MivoTor.NotFound;

public class MgNotFound: MgBaseComponent
{
    [Parameter]
    public string Title { get; set; } = "Not Found";

    [Parameter]
    public string Message { get; set; } = "It looks like something went wrong and the page you requested does not exist.";

    [Parameter]
    public string MessageTestId { get; set; } = "SomethingWrong_Message";

    [Parameter]
    public string BackToHomeText { get; set; } = "Back to Home";

    [Parameter]
    public string HomePath { get; set; } = "/";

    [Inject]
    NavigationManager NavigationManager { get; set; }

    void NavigateHome()
    {
        // forceLoad makes the browser request HomePath from the server as a full page load instead
        // of routing on the client, so the application restarts from a fresh state.
        NavigationManager.NavigateTo(HomePath, forceLoad: true);
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "text-center");

        __builder.OpenElement(2, "h1");
        __builder.AddAttribute(3, "class", "display-1");
        __builder.AddContent(4, Title);
        __builder.CloseElement();

        // These whitespace nodes only separate the elements in the markup and have no behavior.
        __builder.AddMarkupContent(5, "\r\n    ");

        __builder.OpenElement(6, "p");
        __builder.AddAttribute(7, "data-testid", MessageTestId);
        __builder.AddContent(8, Message);
        __builder.CloseElement();

        __builder.AddMarkupContent(9, "\r\n\r\n    ");

        __builder.OpenElement(10, "div");
        __builder.AddAttribute(11, "class", "btn-group");

        __builder.OpenElement(12, "button");
        // Creating the callback with this as receiver makes the component re-render after the
        // click is handled.
        __builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateHome));
        __builder.AddAttribute(14, "class", "btn btn-primary");
        __builder.AddContent(15, BackToHomeText);
        __builder.CloseElement();

        __builder.CloseElement();

        __builder.CloseElement();
    }
}
