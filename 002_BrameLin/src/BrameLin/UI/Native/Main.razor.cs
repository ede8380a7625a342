/*
 * Builds the app's root UI: an error boundary wraps the cascading authentication state, which
 * wraps a router that looks for routable components in two assemblies. A matched route is rendered
 * through an authorization-aware view that falls back to a sign-in redirect component, and an
 * unmatched one shows a not-found panel. Any exception that escapes the child content is shown by
 * the boundary's error fragment, which picks one of three panels by matching text in the exception
 * message. The buttons in those panels use the injected navigation manager and auth facade to sign
 * out, reload or go back home.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace BrameLin.UI.Native;

/// <summary>
/// Root component whose whole tree is built in BuildRenderTree. The two injected services are set
/// before rendering and are used only inside click handlers.
/// </summary>
public class Main : ComponentBase
{
    /// <summary>
    /// Used for every navigation in the panels. Each call passes forceLoad true, so the browser
    /// does a full page load and the app starts again instead of routing inside the running
    /// instance.
    /// </summary>
    [Inject]
    private NavigationManager _navigationManager { get; set; } = default!;

    /// <summary>
    /// Only SignOutUser is called, from the two sign-in buttons, and it is always awaited before
    /// the page reloads.
    /// </summary>
    [Inject]
    private BrameLin.UI.Shared.Features.Auth._Shared.AuthFacade _authFacade { get; set; } = default!;

    /// <summary>
    /// Sequence numbers must stay fixed for each position in this code and rise through it, because
    /// the renderer uses them to match old and new frames when it diffs. Branches that never render
    /// together still take distinct numbers, as the error panels do here.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // The boundary sits outermost, so an exception thrown while rendering anything below it,
        // including the router and the pages, is caught and replaced with ErrorContent instead of
        // stopping the app.
        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Web.ErrorBoundary>(sequence: 0);
        __builder.AddAttribute(sequence: 1, name: "ChildContent", value: (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
        {
            // Makes the current authentication state available to every descendant.
            // AuthorizeRouteView needs that state to decide whether a page may be shown.
            __builder2.OpenComponent<global::Microsoft.AspNetCore.Components.Authorization.CascadingAuthenticationState>(sequence: 2);
            __builder2.AddAttribute(sequence: 3, name: "ChildContent", value: (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
            {
                __builder3.OpenComponent<global::Microsoft.AspNetCore.Components.Routing.Router>(sequence: 4);
                __builder3.AddComponentParameter(sequence: 5, name: "AppAssembly", value: global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Reflection.Assembly>(typeof(global::BrameLin.UI.Native.App).Assembly));
                // Pages defined in the assembly that holds MainLayout are routable too. Without
                // this entry the router would only find components in the App assembly, and those
                // URLs would fall through to NotFound.
                __builder3.AddComponentParameter(sequence: 6, name: "AdditionalAssemblies", value: global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Collections.Generic.IEnumerable<global::System.Reflection.Assembly>>(new global::System.Reflection.Assembly[] {
                            typeof(global::BrameLin.UI.Shared.Layouts.MainLayout).Assembly
                        }));
                __builder3.AddAttribute(sequence: 7, name: "Found", value: (global::Microsoft.AspNetCore.Components.RenderFragment<global::Microsoft.AspNetCore.Components.RouteData>)((routeData) => (__builder4) =>
                    {
                        // Renders the matched page if the user meets its authorization
                        // requirements; otherwise it renders the NotAuthorized fragment below.
                        __builder4.OpenComponent<global::Microsoft.AspNetCore.Components.Authorization.AuthorizeRouteView>(sequence: 8);
                        __builder4.AddComponentParameter(sequence: 9, name: "RouteData", value: global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.RouteData>(routeData));
                        __builder4.AddAttribute(sequence: 10, name: "NotAuthorized", value: (global::Microsoft.AspNetCore.Components.RenderFragment<global::Microsoft.AspNetCore.Components.Authorization.AuthenticationState>)((context) => (__builder5) =>
                        {
                            // Shown in place of a page the user may not view. The authentication
                            // state in context is not passed on.
                            __builder5.OpenComponent<global::BrameLin.UI.Shared.Features.Auth._Shared.RedirectToSignIn>(sequence: 11);
                            __builder5.AddComponentParameter(sequence: 12, name: "Parent", value: global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Base.UI.Components.MivoTor.MgBaseComponent>(null));
                            __builder5.CloseComponent();
                        }));
                        __builder4.CloseComponent();
                    }));
                // Used when no component in the scanned assemblies matches the URL.
                __builder3.AddAttribute(sequence: 13, name: "NotFound", value: (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                {
                    __builder4.OpenElement(sequence: 14, elementName: "div");
                    __builder4.AddAttribute(sequence: 15, name: "class", value: "text-center");
                    __builder4.AddMarkupContent(sequence: 16, markupContent: "<h1 class=\"display-1\">Not Found</h1>\r\n                        ");
                    __builder4.AddMarkupContent(sequence: 17, markupContent: "<p>It looks like something went wrong and the page you requested does not exist.</p>\r\n\r\n                        ");
                    __builder4.OpenElement(sequence: 18, elementName: "div");
                    __builder4.AddAttribute(sequence: 19, name: "class", value: "btn-group");
                    __builder4.OpenElement(sequence: 20, elementName: "button");
                    __builder4.AddAttribute(sequence: 21, name: "onclick", value: EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    {
                        // Goes to the root with a full reload rather than client-side routing.
                        _navigationManager.NavigateTo("/", true);
                    }));
                    __builder4.AddAttribute(sequence: 22, name: "class", value: "btn btn-primary");
                    __builder4.AddContent(sequence: 23, "Back to Home");
                    __builder4.CloseElement();
                    __builder4.CloseElement();
                    __builder4.CloseElement();
                }));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
        }));
        // Receives the caught exception. The checks run in order and the first match wins: a
        // message containing the unauthorized status text gets the unauthorized panel even if it
        // also mentions the refresh token, then comes the refresh-token text, and only after that
        // the generic panel. The first two checks match a substring, while the fetch-failure check
        // further down needs the whole message to be equal.
        __builder.AddAttribute(sequence: 24, name: "ErrorContent", value: (global::Microsoft.AspNetCore.Components.RenderFragment<global::System.Exception>)((ex) => (__builder2) =>
            {
                if (ex.Message.Contains("Status Code: Unauthorized"))
                {
                    __builder2.OpenElement(sequence: 25, elementName: "div");
                    __builder2.AddAttribute(sequence: 26, name: "class", value: "text-center");
                    __builder2.AddMarkupContent(sequence: 27, markupContent: "<h1 class=\"display-1\">Unauthorized</h1>\r\n                ");
                    __builder2.AddMarkupContent(sequence: 28, markupContent: "<p>Your browser attempted a request that was not authorized. Please sign in with an account that is authorized to do what you were trying to do, or go back to the home page.</p>\r\n                ");
                    __builder2.AddMarkupContent(sequence: 29, markupContent: "<p>If you believe this is an error, please contact us, and tell us what you were trying to do.</p>\r\n                ");
                    __builder2.OpenElement(sequence: 30, elementName: "div");
                    __builder2.AddAttribute(sequence: 31, name: "class", value: "btn-group");
                    __builder2.OpenElement(sequence: 32, elementName: "button");
                    __builder2.AddAttribute(sequence: 33, name: "onclick", value: EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
                    {
                        // Signing out first and then force-reloading the same URL starts the app
                        // again with no user, so the user can sign in with another account on the
                        // page they were on. The await keeps the reload from running before
                        // sign-out finishes.
                        await _authFacade.SignOutUser();
                        _navigationManager.NavigateTo(_navigationManager.Uri, true);
                    }));
                    __builder2.AddAttribute(sequence: 34, name: "class", value: "btn btn-primary");
                    __builder2.AddContent(sequence: 35, "Sign in with another account and try again");
                    __builder2.CloseElement();
                    __builder2.OpenElement(sequence: 36, elementName: "button");
                    __builder2.AddAttribute(sequence: 37, name: "onclick", value: EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    {
                        _navigationManager.NavigateTo("/", true);
                    }));
                    __builder2.AddAttribute(sequence: 38, name: "class", value: "btn btn-secondary");
                    __builder2.AddContent(sequence: 39, "Back to Home");
                    __builder2.CloseElement();
                    // Subject and body are fixed strings here, built into a mailto link to the
                    // support mailbox.
                    var mailTo = $"mailto:support@app-support.example?subject={System.Web.HttpUtility.HtmlEncode("Unauthorized Request")}&body={System.Web.HttpUtility.HtmlEncode("Please explain what you were doing when the error occurred.")}";
                    __builder2.OpenElement(sequence: 40, elementName: "a");
                    __builder2.AddAttribute(sequence: 41, name: "href", value: mailTo);
                    __builder2.AddAttribute(sequence: 42, name: "class", value: "btn btn-secondary");
                    __builder2.AddContent(sequence: 43, "Contact Us");
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    // Returning ends the fragment here, so the generic error panel below is not
                    // added as well.
                    return;
                }
                if (ex.Message.Contains("The refresh token is not valid."))
                {
                    __builder2.OpenElement(sequence: 44, elementName: "div");
                    __builder2.AddAttribute(sequence: 45, name: "class", value: "text-center");
                    __builder2.AddMarkupContent(sequence: 46, markupContent: "<h1 class=\"display-1\">Session Invalid</h1>\r\n                ");
                    __builder2.AddMarkupContent(sequence: 47, markupContent: "<p>Your session is not valid. This usually occurs when you are signing into the same account on multiple devices at once which is not supported.</p>\r\n                ");
                    __builder2.AddMarkupContent(sequence: 48, markupContent: "<p>You can sign in again here, but this will invalidate the other session.</p>\r\n                ");
                    __builder2.AddMarkupContent(sequence: 49, markupContent: "<p>If you believe this is an error, please contact us.</p>\r\n                ");
                    __builder2.OpenElement(sequence: 50, elementName: "div");
                    __builder2.AddAttribute(sequence: 51, name: "class", value: "btn-group");
                    __builder2.OpenElement(sequence: 52, elementName: "button");
                    __builder2.AddAttribute(sequence: 53, name: "onclick", value: EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
                    {
                        // Same sign-out-then-reload sequence as in the unauthorized panel; here it
                        // lets the user start a new session.
                        await _authFacade.SignOutUser();
                        _navigationManager.NavigateTo(_navigationManager.Uri, true);
                    }));
                    __builder2.AddAttribute(sequence: 54, name: "class", value: "btn btn-primary");
                    __builder2.AddContent(sequence: 55, "Sign in");
                    __builder2.CloseElement();
                    // This link carries only a subject and no body.
                    var mailTo = $"mailto:support@app-support.example?subject={System.Web.HttpUtility.HtmlEncode("Session Invalid")}";
                    __builder2.OpenElement(sequence: 56, elementName: "a");
                    __builder2.AddAttribute(sequence: 57, name: "href", value: mailTo);
                    __builder2.AddAttribute(sequence: 58, name: "class", value: "btn btn-secondary");
                    __builder2.AddContent(sequence: 59, "Contact Us");
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    return;
                }
                // The error-box and error-body divs wrap both the fetch-failure message and the
                // generic details.
                __builder2.OpenElement(sequence: 60, elementName: "div");
                __builder2.AddAttribute(sequence: 61, name: "class", value: "error-box");
                __builder2.OpenElement(sequence: 62, elementName: "div");
                __builder2.AddAttribute(sequence: 63, name: "class", value: "error-body text-center");
                // Exact match on the message the browser's fetch gives when no connection can be
                // made. That case shows only advice about the connection, with no details and no
                // buttons.
                if (ex.Message == "TypeError: Failed to fetch")
                {
                    __builder2.AddMarkupContent(sequence: 64, markupContent: "<p>The application was unable to connect to the server. Please ensure that you have a working Internet connection before trying again.</p>");
                }
                else
                {
                    __builder2.OpenElement(sequence: 65, elementName: "p");
                    __builder2.AddContent(sequence: 66, "It looks like something went wrong: ");
                    // AddContent writes the message and stack trace as text, so any markup they
                    // contain is shown rather than interpreted.
                    __builder2.AddContent(sequence: 67, ex.Message);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(sequence: 68, markupContent: "\r\n                        ");
                    __builder2.OpenElement(sequence: 69, elementName: "p");
                    __builder2.AddContent(sequence: 70, "Stacktrace: ");
                    __builder2.AddContent(sequence: 71, ex.StackTrace);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(sequence: 72, markupContent: "\r\n                        ");
                    __builder2.AddMarkupContent(sequence: 73, markupContent: "<p>If this keeps occurring, please let us know so that we can look into it. Please copy and paste the stacktrace above to help us replicate the issue.</p>");
                    // The message is cut to its first 200 characters before escaping: a
                    // 250-character message keeps characters 0 to 199, and a 50-character one is
                    // kept whole.
                    var subject = ex.Message;
                    if (subject.Length > 200)
                    {
                        subject = subject.Substring(0, 200);
                    }
                    // EscapeDataString percent-encodes the message, so characters such as & or ?
                    // in it cannot split the query. The %0d%0a%0d%0a pair puts a blank line
                    // between the report and the request for details. Escaping can make the text
                    // several times longer than its 200 characters, which is why the length check
                    // follows.
                    var mailTo = $"mailto:support@app-support.example?subject=Error report&body=Error report: {System.Uri.EscapeDataString(subject)}%0d%0a%0d%0a{System.Web.HttpUtility.HtmlEncode("Please explain what you were doing when the error occurred.")}";

                    // Email has links, which can only be 2,000 chars
                    if (mailTo.Length > 2000)
                    {
                        // Keeps the first 2000 characters of the finished link, cutting into the
                        // body or the escaped message as needed.
                        mailTo = mailTo.Substring(0, 2000);
                    }
                    __builder2.OpenElement(sequence: 74, elementName: "div");
                    __builder2.AddAttribute(sequence: 75, name: "class", value: "btn-group");
                    // Unlike the other panels, here Contact Us is the primary button and Back to
                    // Home is the secondary one.
                    __builder2.OpenElement(sequence: 76, elementName: "a");
                    __builder2.AddAttribute(sequence: 77, name: "href", value: mailTo);
                    __builder2.AddAttribute(sequence: 78, name: "class", value: "btn btn-primary");
                    __builder2.AddContent(sequence: 79, "Contact Us");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(sequence: 80, markupContent: "\r\n\r\n                            ");
                    __builder2.OpenElement(sequence: 81, elementName: "button");
                    __builder2.AddAttribute(sequence: 82, name: "class", value: "btn btn-secondary");
                    __builder2.AddAttribute(sequence: 83, name: "onclick", value: EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    {
                        _navigationManager.NavigateTo("/", true);
                    }));
                    __builder2.AddContent(sequence: 84, "Back to Home");
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
                // These two closes end the error-body and error-box divs and run in both the
                // fetch-failure and the generic case.
                __builder2.CloseElement();
                __builder2.CloseElement();
            }));
        // Closes the ErrorBoundary opened at sequence 0; both ChildContent and ErrorContent must
        // be added before this call.
        __builder.CloseComponent();
    }
}
