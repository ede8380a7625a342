/*
 * Renders each page using this layout inside the shared authorization layout with fixed branding
 * values, and, only in the browser, adds an update-available detector after the page body.
 */
using Base.UI.Components.AdminLTE.Layouts.Authorization;
using Base.UI.Components.MivoTor.UpdateAvailableDetector;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace BrameLin.UI.Shared.Layouts;

public class AuthLayout : LayoutComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// Fixed sequence numbers let the renderer match these frames between renders, so they must
		// stay the same on every render.
		builder.OpenComponent<BuiAuthLayout>(0);
		builder.AddComponentParameter(1, "BackgroundColor", "#065471");
		builder.AddComponentParameter(2, "BackgroundImage", "_content/BrameLin.UI.Shared/custom/images/branding/auth_bg.jpg");
		builder.AddComponentParameter(3, "MinimumHeight", 1080);
		builder.AddComponentParameter(4, "Parent", null);
		builder.AddAttribute(5, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder2)
		{
			__builder2.AddContent(6, this.Body);
			// This is true only under WebAssembly, so server-side rendering shows the body without
			// the detector.
			if (OperatingSystem.IsBrowser())
			{
				__builder2.OpenComponent<BuiUpdateAvailableDetector>(7);
				__builder2.CloseComponent();
			}
		});
		builder.CloseComponent();
	}
}
