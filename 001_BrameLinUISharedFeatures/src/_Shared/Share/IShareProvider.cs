/*
 * Contract for sharing text, where every argument is optional and defaults to null.
 */
namespace BrameLin.UI.Shared.Features._Shared.Share;

public interface IShareProvider
{
    Task ShareText(string? title = null, string? text = null, string? subject = null, string? uri = null);
}
