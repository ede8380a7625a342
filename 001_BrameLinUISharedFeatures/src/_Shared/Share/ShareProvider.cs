/*
 * Passes share requests to the JavaScript function jsinterop.share.shareText through the injected
 * runtime, sending title, text, subject and uri in that order.
 */
using Microsoft.JSInterop;

namespace BrameLin.UI.Shared.Features._Shared.Share;

public class ShareProvider : IShareProvider
{
	private readonly IJSRuntime _jsRuntime;

	public ShareProvider(IJSRuntime jsRuntime)
	{
		_jsRuntime = jsRuntime;
	}

	/// <summary>
	/// Every argument defaults to null and is forwarded unchanged.
	/// </summary>
	public async Task ShareText(string title = null, string text = null, string subject = null, string uri = null)
	{
		await _jsRuntime.InvokeVoidAsync("jsinterop.share.shareText",
			title,
			text,
			subject,
			uri);
	}
}
