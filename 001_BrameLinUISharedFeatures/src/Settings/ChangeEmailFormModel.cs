/*
 * Holds the new email address typed into a settings form; validation rejects it when missing or
 * not shaped like an email address, with error messages taken from SharedResource.
 */
using System.ComponentModel.DataAnnotations;
using BrameLin.UI.Shared.Localization;

namespace BrameLin.UI.Shared.Features.Settings;

public class ChangeEmailFormModel
{
    [Required(ErrorMessageResourceType = typeof(SharedResource), ErrorMessageResourceName = nameof(SharedResource.An_email_address_is_required_))]
    [EmailAddress(ErrorMessageResourceType = typeof(SharedResource), ErrorMessageResourceName = nameof(SharedResource.The_email_address_is_not_valid_))]
    public string? EmailAddress { get; set; }
}
