/*
 * Form model for user search; the Required check rejects null, empty and whitespace-only
 * SearchTerm, using a localized message.
 */
using System.ComponentModel.DataAnnotations;
using BrameLin.UI.Shared.Localization;

namespace BrameLin.UI.Shared.Features.Following;

internal class SearchUsersFormModel
{
    [Required(ErrorMessageResourceName = nameof(SharedResource.The_search_term_is_required_), ErrorMessageResourceType = typeof(SharedResource))]
    public string SearchTerm { get; set; } = default!;
}
