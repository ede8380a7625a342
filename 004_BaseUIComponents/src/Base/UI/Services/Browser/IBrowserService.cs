/*
 * Declares one async call that opens a URI and returns a bool.
 */
namespace Base.UI.Services.Browser;

public interface IBrowserService
{
    Task<bool> OpenAsync(string uri);
}
