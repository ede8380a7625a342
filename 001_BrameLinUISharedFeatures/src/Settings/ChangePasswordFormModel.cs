/*
 * Carries the three fields of a change-password form for data-annotation validation: each field is
 * required, the confirmation must equal NewPassword, and every error message comes from
 * SharedResource by resource name.
 */
using System.ComponentModel.DataAnnotations;
using BrameLin.UI.Shared.Localization;

namespace BrameLin.UI.Shared.Features.Settings;

public class ChangePasswordFormModel
{
    [Required(ErrorMessageResourceType = typeof(SharedResource), ErrorMessageResourceName = nameof(SharedResource.Current_password_is_required_))]
    public string? CurrentPassword { get; set; }

    [Required(ErrorMessageResourceType = typeof(SharedResource), ErrorMessageResourceName = nameof(SharedResource.New_password_is_required_))]
    public string? NewPassword { get; set; }

    /// <summary>
    /// Compare reads NewPassword from the same instance at validation time and fails when the two
    /// values differ; Display gives this field its label.
    /// </summary>
    [Required(ErrorMessageResourceType = typeof(SharedResource), ErrorMessageResourceName = nameof(SharedResource.Password_confirmation_is_required_))]
    [Compare(nameof(NewPassword), ErrorMessageResourceType = typeof(SharedResource), ErrorMessageResourceName = nameof(SharedResource.The_passwords_do_not_match_))]
    [Display(Name = "Confirm New Password")]
    public string? NewPasswordConfirmation { get; set; }
}
