/*
 * Serves as the layout for public pages. Until the auth token service has reported whether a valid
 * access token exists, it shows only a loading indicator. After that it renders the page body in a
 * main wrapper, followed by a footer of localized text. The footer carries a sign-up/sign-in
 * prompt for visitors without a valid token, then links to the terms and privacy policy, then
 * contact and social icon links. Two static helpers add each NavLink inside its own region. After
 * the first render, the layout calls a JavaScript interop function once.
 */
using Base.UI.Components.MivoTor.LoadingIndicator;
using Base.UI.Services.AuthTokenService;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using BrameLin.UI.Shared.Features._Shared;
using BrameLin.UI.Shared.Localization;

namespace BrameLin.UI.Shared.Layouts;

public class PublicLayout : LayoutComponentBase
{
    [Inject]
    private IJSRuntime _jsRuntime { get; set; }
    [Inject]
    private IAuthTokenService _authTokenService { get; set; }
    [Inject]
    private IStringLocalizer<SharedResource> _l { get; set; }
    /// <summary>
    /// Starts true so that BuildRenderTree returns right after the indicator until the
    /// authentication check has finished.
    /// </summary>
    private bool IsLoading { get; set; } = true;
    private bool IsLoggedIn { get; set; }

    protected override async Task OnInitializedAsync()
    {
        // The guard stops the token check from running again once IsLoading has been cleared.
        if(IsLoading)
        {
            await SetupAuthentication();

            // Cleared only after the token check has been awaited, so the next render swaps the
            // indicator for the body and footer.
            IsLoading = false;
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Guarded by firstRender, so the lightbox initialisation runs at most once per layout
            // instance.
            await _jsRuntime.InvokeVoidAsync("jsinterop.ekkoLightbox.initialise");
        }
    }

    private async Task SetupAuthentication()
    {
        // True only when the service reports a valid access token, and it decides whether the
        // footer shows the sign-up/sign-in paragraph.
        IsLoggedIn = await _authTokenService.HasValidAccessToken();

        StateHasChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // While loading, this branch uses sequence numbers 0 and 1 and returns before any body or
        // footer is emitted.
        if (IsLoading)
        {
            builder.OpenComponent<MgLoadingIndicator>(0);
            builder.AddComponentParameter(1, "Parent", null);
            builder.CloseComponent();
            return;
        }

        // Sequence numbers are fixed literals that rise through the method, and each helper call
        // uses a single number for its region. For example, the link at 11 is followed by 17. This
        // keeps every number unique across both branches.
        builder.OpenElement(2, "main");
        builder.AddAttribute(3, "class", "wrapper");
        builder.AddContent(4, Body);
        builder.CloseElement();

        builder.OpenElement(6, "footer");
        builder.AddAttribute(7, "class", "text-center");

        // Shown only when IsLoggedIn is false.
        if (!IsLoggedIn)
        {
            builder.OpenElement(8, "p");
            builder.AddContent(9, _l["If you would also like to have your own list of items,"].Value);
            builder.AddContent(10, " ");
            // AddTextLink always sets target to _blank, so this internal link also opens in a new
            // tab.
            AddTextLink(builder, 11, null, "/SignUp", _l["Sign Up"].Value);
            builder.AddContent(17, " ");
            builder.AddContent(18, _l["with us,"].Value);
            builder.AddContent(19, " ");
            builder.AddContent(20, _l["or if you already have an account and would like to manage your items, please "].Value);
            AddTextLink(builder, 21, null, "/SignIn", _l["Sign In"].Value);
            builder.AddContent(26, " ");
            builder.AddContent(27, _l["instead."].Value);
            builder.CloseElement();
        }

        builder.OpenElement(28, "p");
        builder.AddContent(29, _l["Use of this application is subject to you accepting our"].Value);
        builder.AddContent(30, " ");
        AddTextLink(builder, 31, "termsOfUseLink", "https://www.company.example/terms-of-use", _l["Terms of Use"].Value);
        builder.AddContent(37, " ");
        builder.AddContent(38, _l["and"].Value);
        builder.AddContent(39, " ");
        AddTextLink(builder, 40, "privacyPolicyLink", "https://www.company.example/privacy-policy", _l["Privacy Policy"].Value);
        builder.CloseElement();

        builder.AddContent(46, " ");

        builder.OpenElement(47, "p");
        // A null target skips the target parameter, so only the contact link opens in the same
        // tab, unlike the three social links.
        AddIconLink(builder, 48, "mailto:support@app.example", null, "fas fa-at", _l["Contact us"].Value);
        builder.AddContent(56, " | ");
        AddIconLink(builder, 57, "https://www.facebook.com/exampleapp", "_blank", "fab fa-facebook-f", _l["Like us on Facebook"].Value);
        builder.AddContent(66, " | ");
        AddIconLink(builder, 67, "https://twitter.com/exampleapp", "_blank", "fab fa-x-twitter", _l["Follow us on Twitter"].Value);
        builder.AddContent(76, " | ");
        AddIconLink(builder, 77, "https://www.instagram.com/exampleapp/", "_blank", "fab fa-instagram", _l["Follow us on Instagram"].Value);
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Opens a region at the caller's sequence number so that the inner numbers 0–4 restart there
    /// and cannot clash with the layout's numbers. The id is added only when it is non-null, the
    /// target is always _blank, and the text becomes the link's child content.
    /// </summary>
    private static void AddTextLink(RenderTreeBuilder builder, int sequence, string id, string href, string text)
    {
        RenderFragment childContent = content => content.AddContent(0, text);

        builder.OpenRegion(sequence);
        builder.OpenComponent<NavLink>(0);
        if (id != null)
        {
            builder.AddComponentParameter(1, "id", id);
        }
        builder.AddComponentParameter(2, "href", href);
        builder.AddComponentParameter(3, "target", "_blank");
        builder.AddAttribute(4, "ChildContent", childContent);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private static void AddIconLink(RenderTreeBuilder builder, int sequence, string href, string target, string iconClass, string title)
    {
        // The child content is an i element whose class is the icon class, with tooltip data
        // attributes, and whose title is the localized label.
        RenderFragment childContent = content =>
        {
            content.OpenElement(0, "i");
            content.AddAttribute(1, "class", iconClass);
            content.AddAttribute(2, "data-toggle", "tooltip");
            content.AddAttribute(3, "data-placement", "top");
            content.AddAttribute(4, "title", title);
            content.CloseElement();
        };

        builder.OpenRegion(sequence);
        builder.OpenComponent<NavLink>(0);
        builder.AddComponentParameter(1, "href", href);
        // Added only when a target is given; the href is passed on as it is, including mailto
        // links.
        if (target != null)
        {
            builder.AddComponentParameter(2, "target", target);
        }
        builder.AddAttribute(3, "ChildContent", childContent);
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
